/*
 * Declares the kinds of variable a tweak bar entry can hold, plus a dark or light text colour
 * choice. The writer prints a TypeEnum member's name into each saved var line, so renaming a
 * member changes the file's format.
 */
using System;
using System.ComponentModel.Composition;
using VVVV.PluginInterfaces.V1;
using VVVV.PluginInterfaces.V2;
using SlimDX;
using VVVV.Utils.IO;
using VVVV.Core.Logging;

using VVVV.Nodes;
using System.Windows.Forms;
using VVVV.PluginInterfaces.V2.NonAutomatic;

namespace VVVV.Nodes
{
        public enum TypeEnum
        {
                Button,
                Toggle,
                Integer,
                Double,
                String,
                Color,
                Direction,
                Quaternion,
                Enumerations,
                Separator,
        }

        public enum TextColorEnum
        {
                Dark,
                Light,
        }
}
