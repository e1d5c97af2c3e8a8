/*
 * Reads enumeration variables from a tweak bar object and outputs, for each requested name, the
 * selected label and its index. Evaluate caches the object from the single object pin whenever
 * that pin changes. While an object is held, Evaluate calls UpdateOutPin on every evaluation,
 * which sizes both outputs to the list of names.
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
	[PluginInfo(Name = "GetEnum", Category = "AntTweakBar", Author = "plugin-author")]
	#endregion PluginInfo
	public class GetEnumNode : IPluginEvaluate
	{
        #region fields & pins
       
        [Input("Tweakbar Object", IsSingle = true)]
        IDiffSpread<TweakBarObject> FInTweakBarObject;
        [Input("Enumerations Name")]
        IDiffSpread<string> FInEnumerationsName;
		
        [Output("Name")]
        ISpread<string> FStringOutput;
        [Output("Index")]
        ISpread<int> FIndexOutput;
		
		[Import()]
		public ILogger FLogger;

        TweakBarObject tweakBarObject;

        #endregion fields & pins

        //called when data for any output pin is requested
        public void Evaluate(int SpreadMax)
        {
            // Only a change on the object pin updates the cache. A null object empties both
            // outputs once and stops further updates until a non-null object arrives.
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
                        FStringOutput.SliceCount = 0;
                        FIndexOutput.SliceCount = 0;
                    }
            }

            if (tweakBarObject != null)
            {
                UpdateOutPin();
            }
        }

        private void UpdateOutPin()
        {
            //Enumeration type
            if (FInEnumerationsName.SliceCount == 0 || FInEnumerationsName[0] == "")
            {
                // An empty name list, or an empty first name, empties both outputs even when later
                // names are set.
                FStringOutput.SliceCount = 0;
                FIndexOutput.SliceCount = 0;
            }
            else
            {
                FStringOutput.SliceCount = FInEnumerationsName.SliceCount;
                FIndexOutput.SliceCount = FInEnumerationsName.SliceCount;

                // A name that is missing, or that refers to a variable of another type, leaves its
                // slices holding whatever values they had before.
                for (int i = 0; i < FInEnumerationsName.SliceCount; i++)
                {
                    string name = FInEnumerationsName[i];
                    if (tweakBarObject.HasVariable(name))
                    {
                        if (tweakBarObject.variables[name].Type == TypeEnum.Enumerations)
                        {
                            TweakBarObject.EnumerationsVariable curentvariable = tweakBarObject.variables[name] as TweakBarObject.EnumerationsVariable;
                            int index = (int)curentvariable.Value;
                            string msg = "";
                            // An out-of-range index yields an empty label but still outputs the
                            // index. With labels {"Low","High"}, a value of 1 gives "High" and 1,
                            // while a value of 5 gives "" and 5.
                            if (index < curentvariable.EnumLabels.Length) 
                                msg = curentvariable.EnumLabels[index];
                            FStringOutput[i] = msg;
                            FIndexOutput[i] = index;
                        }
                    }
                }
            }           
        }
    }
}
