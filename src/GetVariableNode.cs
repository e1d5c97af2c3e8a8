/*
 * Reads tweak bar variables by name and sends their current values to one output per kind: button,
 * toggle, integer, double, string, color, direction and quaternion. Evaluate caches the object
 * from the single object pin whenever it changes. While an object is held, Evaluate calls
 * UpdateOutPin on every evaluation. UpdateOutPin handles each kind with the same pattern: it sizes
 * the output to that kind's name list and copies each named variable whose type matches. Reading a
 * button also clears it, so this node consumes button presses.
 */
#region usings
using System;
using System.ComponentModel.Composition;
using SlimDX.Direct3D9;

using VVVV.Core.Logging;
using VVVV.PluginInterfaces.V1;
using VVVV.PluginInterfaces.V2;
using VVVV.Utils.VMath;
using VVVV.Utils.VColor;

using VVVV.Nodes;
#endregion usings

namespace VVVV.Nodes
{
	#region PluginInfo
	[PluginInfo(Name = "GetVariable", Category = "AntTweakBar", Author = "plugin-author")]
	#endregion PluginInfo
	public class GetVariableNode : IPluginEvaluate
	{
        #region fields & pins
       
        /// <summary>
        /// IsSingle makes the node use only slice 0 of this pin. Each name pin below is independent
        /// and selects variables of a single kind.
        /// </summary>
        [Input("Tweakbar Object", IsSingle = true)]
        IDiffSpread<TweakBarObject> FInTweakBarObject;
        [Input("Button Name")]
        IDiffSpread<string> FInButtonName;
        [Input("Toggle Name")]
        IDiffSpread<string> FInToggleName;
        [Input("Integer Name")]
        IDiffSpread<string> FInIntegerName;
        [Input("Double Name")]
        IDiffSpread<string> FInDoubleName;
        [Input("String Name")]
        IDiffSpread<string> FInStringName;
        [Input("Color Name")]
        IDiffSpread<string> FInColorName;
        [Input("Direction Name")]
        IDiffSpread<string> FInDirectionName;
        [Input("Quaternion Name")]
        IDiffSpread<string> FInQuaternionName;
		
        /// <summary>
        /// IsBang marks this output as a one-evaluation pulse, which fits the reset that
        /// UpdateOutPin performs after reading a button.
        /// </summary>
        [Output("Button", IsBang=true)]
        ISpread<bool> FButtonOutput;
        [Output("Toggle")]
        ISpread<bool> FToggleOutput;
        [Output("Integer")]
        ISpread<int> FIntegerOutput;
        [Output("Double")]
        ISpread<double> FDoubleOutput;
        [Output("String")]
        ISpread<string> FStringOutput;
        [Output("Color")]
        ISpread<RGBAColor> FColorOutput;
        [Output("Direction")]
        ISpread<Vector3D> FDirectionOutput;
        [Output("Quaternion")]
        ISpread<Vector4D> FQuaternionOutput;
		
		[Import()]
		public ILogger FLogger;

        TweakBarObject tweakBarObject;

        #endregion fields & pins

        //called when data for any output pin is requested
        public void Evaluate(int SpreadMax)
        {
            // The cache changes only when the object pin changes. When the object becomes null,
            // all eight outputs are emptied once and UpdateOutPin is skipped until a non-null
            // object arrives. A new non-null object keeps the old output slices until the next
            // update overwrites them.
            if (FInTweakBarObject.IsChanged)
            {
                    if (FInTweakBarObject[0] != null)
                    {
                        tweakBarObject = FInTweakBarObject[0];
                    }
                    else
                    {
                        tweakBarObject = null;

                        //update slicecount of output
                        FButtonOutput.SliceCount = 0;
                        FToggleOutput.SliceCount = 0;
                        FIntegerOutput.SliceCount = 0;
                        FDoubleOutput.SliceCount = 0;
                        FStringOutput.SliceCount = 0;
                        FColorOutput.SliceCount = 0;
                        FDirectionOutput.SliceCount = 0;
                        FQuaternionOutput.SliceCount = 0;
                    }
            }

            if (tweakBarObject != null)
            {
                UpdateOutPin();
            }
        }

        /// <summary>
        /// Only the first name of each list is tested for emptiness. Names {"", "speed"} therefore
        /// empty that output entirely, while {"speed", ""} give two slices, the second left
        /// unchanged. A name that is missing, or that refers to another kind, leaves its slice
        /// holding the value it had before.
        /// </summary>
        private void UpdateOutPin()
        {
            //Button type
            if (FInButtonName.SliceCount == 0 || FInButtonName[0] == "")
            {
                FButtonOutput.SliceCount = 0;
            }
            else
            {
                // The output is resized before the loop, so slice i always corresponds to name i,
                // even for names that do not match.
                FButtonOutput.SliceCount = FInButtonName.SliceCount;
                for (int i = 0; i < FInButtonName.SliceCount; i++)
                {
                    string name = FInButtonName[i];
                    if (tweakBarObject.HasVariable(name))
                    {
                        if (tweakBarObject.variables[name].Type == TypeEnum.Button)
                        {
                            FButtonOutput[i] = (bool)tweakBarObject.variables[name].Value;
                            // Writing false back right after reading means a single press shows up
                            // as true on only one evaluation of this node.
                            tweakBarObject.variables[name].Value = false;
                        }
                    }
                }
            }

            //Toggle type
            if (FInToggleName.SliceCount == 0 || FInToggleName[0] == "")
            {
                FToggleOutput.SliceCount = 0;
            }
            else
            {
                FToggleOutput.SliceCount = FInToggleName.SliceCount;

                for (int i = 0; i < FInToggleName.SliceCount; i++)
                {
                    string name = FInToggleName[i];
                    if (tweakBarObject.HasVariable(name))
                    {
                        if (tweakBarObject.variables[name].Type == TypeEnum.Toggle)
                        {
                            // Unlike buttons, toggles are not reset, so the output holds the state
                            // until it is changed in the bar.
                            FToggleOutput[i] = (bool)tweakBarObject.variables[name].Value;
                        }
                    }
                }
            }

            //Integer type
            if (FInIntegerName.SliceCount == 0 || FInIntegerName[0] == "")
            {
                FIntegerOutput.SliceCount = 0;
            }
            else
            {
                FIntegerOutput.SliceCount = FInIntegerName.SliceCount;
                for (int i = 0; i < FInIntegerName.SliceCount; i++)
                {
                    string name = FInIntegerName[i];
                    if (tweakBarObject.HasVariable(name))
                    {
                        if (tweakBarObject.variables[name].Type == TypeEnum.Integer)
                        {
                            // Value is converted with a plain cast to the output's element type;
                            // the Type check just above selects which variables reach this cast.
                            FIntegerOutput[i] = (int)tweakBarObject.variables[name].Value;
                        }
                    }
                }
            }

            //Double type
            if (FInDoubleName.SliceCount == 0 || FInDoubleName[0] == "")
            {
                FDoubleOutput.SliceCount = 0;
            }
            else
            {
                FDoubleOutput.SliceCount = FInDoubleName.SliceCount;
                for (int i = 0; i < FInDoubleName.SliceCount; i++)
                {
                    string name = FInDoubleName[i];
                    if (tweakBarObject.HasVariable(name))
                    {
                        if (tweakBarObject.variables[name].Type == TypeEnum.Double)
                        {
                            // Same pattern as the integer block, with the Type check on Double
                            // guarding the cast to double.
                            FDoubleOutput[i] = (double)tweakBarObject.variables[name].Value;
                        }
                    }
                }
            }
            
            //String type
            if (FInStringName.SliceCount == 0 || FInStringName[0] == "")
            {
                FStringOutput.SliceCount = 0;
            }
            else
            {
                FStringOutput.SliceCount = FInStringName.SliceCount;
                for (int i = 0; i < FInStringName.SliceCount; i++)
                {
                    string name = FInStringName[i];
                    if (tweakBarObject.HasVariable(name))
                    {
                        if (tweakBarObject.variables[name].Type == TypeEnum.String)
                        {
                            // The string is passed through as stored, so a variable holding null
                            // yields a null slice.
                            FStringOutput[i] = (string)tweakBarObject.variables[name].Value;
                        }
                    }
                }
            }

            //Color type
            if (FInColorName.SliceCount == 0 || FInColorName[0] == "")
            {
                FColorOutput.SliceCount = 0;
            }
            else
            {
                FColorOutput.SliceCount = FInColorName.SliceCount;
                for (int i = 0; i < FInColorName.SliceCount; i++)
                {
                    string name = FInColorName[i];
                    if (tweakBarObject.HasVariable(name))
                    {
                        if (tweakBarObject.variables[name].Type == TypeEnum.Color)
                        {
                            // Color, direction and quaternion values are copied into RGBAColor,
                            // Vector3D and Vector4D slices; a quaternion travels as a
                            // four-component vector.
                            FColorOutput[i] = (RGBAColor)tweakBarObject.variables[name].Value;
                        }
                    }
                }
            }
            
            //Direction type
            if (FInDirectionName.SliceCount == 0 || FInDirectionName[0] == "")
            {
                FDirectionOutput.SliceCount = 0;
            }
            else
            {
                FDirectionOutput.SliceCount = FInDirectionName.SliceCount;
                for (int i = 0; i < FInDirectionName.SliceCount; i++)
                {
                    string name = FInDirectionName[i];
                    if (tweakBarObject.HasVariable(name))
                    {
                        if (tweakBarObject.variables[name].Type == TypeEnum.Direction)
                        {
                            // Direction variables are output as stored, and this block does not
                            // normalize the Vector3D.
                            FDirectionOutput[i] = (Vector3D)tweakBarObject.variables[name].Value;
                        }
                    }
                }
            }
            
            //Quaternion type
            if (FInQuaternionName.SliceCount == 0 || FInQuaternionName[0] == "")
            {
                FQuaternionOutput.SliceCount = 0;
            }
            else
            {
                FQuaternionOutput.SliceCount = FInQuaternionName.SliceCount;
                for (int i = 0; i < FInQuaternionName.SliceCount; i++)
                {
                    string name = FInQuaternionName[i];
                    if (tweakBarObject.HasVariable(name))
                    {
                        if (tweakBarObject.variables[name].Type == TypeEnum.Quaternion)
                        {
                            // Last block of the same pattern. Every kind is refreshed on every
                            // evaluation, whether or not any name pin changed.
                            FQuaternionOutput[i] = (Vector4D)tweakBarObject.variables[name].Value;
                        }
                    }
                }
            }
            
        }
    }
}
