/*
 * Saves a tweak bar's state to a text file when the Write bang fires. Evaluate caches the object
 * from its pin whenever that pin changes. It writes only while a bar is cached, the filename ends
 * in ".txt" and Write is true on that frame. SetData rebuilds the whole text in the data field:
 * the bar's label, then its colour, alpha, position and size read back through TwGetParam, then
 * one line per variable. DoWrite then replaces the file with that text, and GetData runs the same
 * SetData and returns the text without writing it.
 */
#region usings
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.ComponentModel.Composition;
using VVVV.PluginInterfaces.V1;
using VVVV.PluginInterfaces.V2;
using VVVV.PluginInterfaces.V2.NonAutomatic;
using VVVV.Core.Logging;
using VVVV.Utils.VMath;
using VVVV.Utils.VColor;

using SlimDX;
using System.Runtime.InteropServices;

#endregion usings

namespace VVVV.Nodes
{
        #region PluginInfo

        [PluginInfo(Name = "Writer",
                    Category = "AntTweakBar",
                    Author = "tweakdev",
                    AutoEvaluate = true)]
        #endregion PluginInfo

        //class definition
        public class WriterNode : IPluginEvaluate
        {
                #region fields & pins

                [Input("Tweakbar Object", IsSingle = true)]
                private IDiffSpread<TweakBarObject> FInTweakBarObject;

                [Input("Filename", IsSingle = true, StringType = StringType.Filename, FileMask = "Text File (*.txt)|*.txt")]
                private ISpread<string> FInFileName;

                [Input("Write", IsSingle = true, IsBang = true)]
                private ISpread<Boolean> FInWrite;

                [Import()]
                public ILogger FLogger;

                private TweakBarObject tweakBarObject;
                /// <summary>
                /// Holds the text built by the latest SetData; each call overwrites it rather than
                /// appending.
                /// </summary>
                private String data;

                #endregion fields & pins

                public TweakBarObject TweakBarObject
                {
                        set { this.tweakBarObject = value; }
                        get { return this.tweakBarObject; }
                }

                /// <summary>
                /// Rebuilds the text before returning it, so it matches the bar as it is now. With
                /// no cached object, SetData dereferences null and throws.
                /// </summary>
                public string GetData()
                {
                        this.SetData();

                        return data;
                }

                public void Evaluate(int SpreadMax)
                {
                        if (this.FInTweakBarObject.IsChanged)
                        {
                                // A null object clears the cache and also skips this frame's write
                                // check.
                                if (this.FInTweakBarObject[0] == null)
                                {
                                        this.tweakBarObject = null;
                                        return;
                                }
                                else
                                {
                                        this.tweakBarObject = this.FInTweakBarObject[0];
                                }
                        }

                        if (this.tweakBarObject != null)
                        {
                                // The extension test is case-sensitive, so a name ending in ".TXT"
                                // is never written.
                                if (this.FInFileName[0].EndsWith(".txt") && this.FInWrite[0] == true)
                                {
                                        this.SetData();
                                        this.DoWrite();
                                }
                        }
                }

                private void SetData()
                {
                        int[] intValues;
                        int varCount;

                        this.data = "";

                        //bar label
                        this.data += "bar,label," + this.tweakBarObject.Label + System.Environment.NewLine;

                        //bar color
                        IntPtr intPntr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(Int32)) * 4);
                        // Colour is read as three ints into intValues[0..2]. Alpha comes from a
                        // separate call into intValues[3], so the colour line reads r,g,b,alpha.
                        AntTweakBar.TwGetParam(this.tweakBarObject.Bar, null, "color", AntTweakBar.TwParamValueType.TW_PARAM_INT32, 3, intPntr);
                        intValues = new int[4];
                        Marshal.Copy(intPntr, intValues, 0, 3);
                        Marshal.FreeHGlobal(intPntr);

                        //bar alpha
                        intPntr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(Int32)));
                        AntTweakBar.TwGetParam(this.tweakBarObject.Bar, null, "alpha", AntTweakBar.TwParamValueType.TW_PARAM_INT32, 1, intPntr);
                        Marshal.Copy(intPntr, intValues, 3, 1);

                        // Example: colour 17,109,143 with alpha 64 gives
                        // "bar,color,17,109,143,64".
                        this.data += "bar,color," + intValues[0] + "," + intValues[1] + "," + intValues[2] + "," + intValues[3] + System.Environment.NewLine;
                        Marshal.FreeHGlobal(intPntr);

                        //bar position
                        intPntr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(Int32)) * 2);
                        // Position and size each come back as two ints and are written as x,y and
                        // width,height.
                        AntTweakBar.TwGetParam(this.tweakBarObject.Bar, null, "position", AntTweakBar.TwParamValueType.TW_PARAM_INT32, 2, intPntr);
                        intValues = new int[2];
                        Marshal.Copy(intPntr, intValues, 0, 2);
                        this.data += "bar,position," + intValues[0] + "," + intValues[1] + System.Environment.NewLine;
                        Marshal.FreeHGlobal(intPntr);

                        //bar size
                        intPntr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(Int32)) * 2);
                        AntTweakBar.TwGetParam(this.tweakBarObject.Bar, null, "size", AntTweakBar.TwParamValueType.TW_PARAM_INT32, 2, intPntr);
                        intValues = new int[2];
                        Marshal.Copy(intPntr, intValues, 0, 2);
                        this.data += "bar,size," + intValues[0] + "," + intValues[1] + System.Environment.NewLine;
                        Marshal.FreeHGlobal(intPntr);

                        //amount of vars
                        varCount = this.tweakBarObject.variables.Count;
                        // This count line comes before the var lines and equals their number.
                        this.data += "bar,var count," + varCount + System.Environment.NewLine;

                        //var data
                        if(varCount > 0)
                        {
                                TweakBarObject.Variable variable;
                                String param, value;

                                foreach (KeyValuePair<String, TweakBarObject.Variable> variablePair in this.tweakBarObject.variables)
                                {
                                        variable = variablePair.Value;

                                        // A param of exactly one space is written as an empty last
                                        // field.
                                        param = (variable.Param == " ") ? "" : variable.Param;
                                        
                                        // Vector-like values are written as their components
                                        // joined by commas. The value is later wrapped in single
                                        // quotes, so those commas stay inside one field. Each cast
                                        // needs Value to hold exactly that type. Numbers are
                                        // written with a dot as decimal separator, whatever the
                                        // machine's locale, as TweakBar's Read expects.
                                        if (variable.Type == TypeEnum.Color)
                                        {
                                                RGBAColor color = (RGBAColor)variable.Value;
                                                value = string.Format(CultureInfo.InvariantCulture, "{0},{1},{2},{3}", color.R, color.G, color.B, color.A);
                                        }
                                        else if (variable.Type == TypeEnum.Direction)
                                        {
                                                Vector3D direction = (Vector3D)variable.Value;
                                                value = string.Format(CultureInfo.InvariantCulture, "{0},{1},{2}", direction.x, direction.y, direction.z);
                                        }
                                        else if (variable.Type == TypeEnum.Quaternion)
                                        {
                                                Vector4D quaternion = (Vector4D)variable.Value;
                                                value = string.Format(CultureInfo.InvariantCulture, "{0},{1},{2},{3}", quaternion.x, quaternion.y, quaternion.z, quaternion.w);
                                        }
                                        else if (variable.Type == TypeEnum.Separator)
                                        {
                                                // A separator has no value and is written with empty
                                                // quotes.
                                                value = "";
                                        }
                                        else
                                        {
                                                value = Convert.ToString(variable.Value, CultureInfo.InvariantCulture);
                                        }

                                        // The enum member's name is written as the type. For
                                        // example, a Toggle named on with value True and param " "
                                        // gives "var,Toggle,on,'True',".
                                        this.data += "var," +  variable.Type + "," + variable.Name + ",'" + value + "'," + param + System.Environment.NewLine;

                                }
                        }        
                }

                private void DoWrite()
                {
                        // Passing false makes StreamWriter create or overwrite the file instead of
                        // appending to it.
                        StreamWriter writer = new StreamWriter(this.FInFileName[0], false);
                        writer.Write(this.data);
                        writer.Close();
                }
        }
}
