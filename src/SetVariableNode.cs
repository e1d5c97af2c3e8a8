/*
 * Writes values from vvvv input pins into named variables of a tweak bar object, then refreshes
 * that bar. Evaluate caches the bar object from its single-slice input. It then walks seven
 * name/value pin pairs, one per variable type, and assigns each value only to a variable that
 * exists in the bar with that same type. One flag records whether any assignment happened, so the
 * bar is refreshed at most once per evaluation.
 */
using System;
using VVVV.PluginInterfaces.V2;
using VVVV.Utils.VColor;
using VVVV.Utils.VMath;
using VVVV.Core.Logging;
using System.ComponentModel.Composition;


namespace VVVV.Nodes
{
	#region PluginInfo
	// AutoEvaluate makes vvvv call Evaluate every frame even though the node has no output pins to
	// pull it.
	[PluginInfo(Name = "SetVariable",
	            Category = "AntTweakBar",
	            Author = "tweakdev",
	            AutoEvaluate = true
	            )]
	#endregion PluginInfo
	public class SetVariableNode : IPluginEvaluate
	{
		#region fields & pins
		
		//Input
		[Input("Tweakbar Object", IsSingle = true)]
		IDiffSpread<TweakBarObject> FInTweakBarObject;
		
		/// <summary>
		/// Each type has a Name pin and an Input pin that are read as a pair: slice i of the names
		/// selects the variable that slice i of the inputs is written to.
		/// </summary>
		[Input("Toggle Name")]
		IDiffSpread<string> FInToggleName;
		
		[Input("Toggle Input")]
		IDiffSpread<bool> FInToggleInput;
		
		[Input("Integer Name")]
		IDiffSpread<string> FInIntegerName;
		
		[Input("Integer Input")]
		IDiffSpread<int> FInIntegerInput;

		[Input("Double Name")]
		IDiffSpread<string> FInDoubleName;
		
		[Input("Double Input")]
		IDiffSpread<double> FInDoubleInput;
		
		[Input("String Name")]
		IDiffSpread<string> FInStringName;
		
		[Input("String Input")]
		IDiffSpread<string> FInStringInput;
		
		[Input("Color Name")]
		IDiffSpread<string> FInColorName;
		
		[Input("Color Input")]
		IDiffSpread<RGBAColor> FInColorInput;
		
		[Input("Direction Name")]
		IDiffSpread<string> FInDirectionName;
		
		[Input("Direction Input")]
		IDiffSpread<Vector3D> FInDirectionInput;

		[Input("Quaternion Name")]
		IDiffSpread<string> FInQuaternionName;
		
		[Input("Quaternion Input")]
		IDiffSpread<Vector4D> FInQuaternionInput;


		//logger
		[Import()]
		public ILogger FLogger;

		#endregion fields & pins

		/// <summary>
		/// Holds the bar taken from the object pin when it last changed, and stays in use on later
		/// frames while that pin is unchanged; null disables all writes.
		/// </summary>
		TweakBarObject tweakBarObject;
		
		//called when data for any output pin is requested
		public void Evaluate(int SpreadMax)
		{
			if (FInTweakBarObject.IsChanged) 
			{
				if (FInTweakBarObject[0] != null)
				{
					tweakBarObject = FInTweakBarObject[0];
				}
				else
				{
					// Clearing the cache and returning means a null bar gets no writes until a new
					// object arrives on the pin.
					tweakBarObject = null;
					return;
				}
			}					
			
			if (tweakBarObject != null)
			{
				int spreadMax;
				string name;
				bool needs_update = false;

				//First step: check which variables are to be updated
				//determine the highest slicecount of both inputs
				spreadMax =
					(FInToggleName.SliceCount > FInToggleInput.SliceCount) ? FInToggleName.SliceCount : FInToggleInput.SliceCount;

				// Writes happen only when the names, values or bar changed, so an unchanged graph
				// costs no lookups; a new bar counts as a change so the current inputs are pushed
				// into it. spreadMax is the larger slice count and spread indexing wraps, so three
				// names with one toggle value give spreadMax 3, and all three receive that one
				// value.
				if ( (FInToggleInput.IsChanged || FInToggleName.IsChanged || FInTweakBarObject.IsChanged) && FInToggleName.SliceCount > 0)
				{
					for (int i = 0; i < spreadMax; i++)
					{
						name = FInToggleName[i];
						// Names missing from the bar or bound to a different type are skipped
						// silently, so a misspelled name or a value on the wrong pin type just has
						// no effect.
						if (tweakBarObject.HasVariable(name) && tweakBarObject.variables[name].Type == TypeEnum.Toggle)					
						{
							tweakBarObject[name] = FInToggleInput[i];
							needs_update = true;
						}
					}
				}

				// Each remaining type repeats the toggle pattern and checks only its own pins, so
				// changing a double leaves the other types untouched unless the bar also changed.
				spreadMax =
					(FInIntegerName.SliceCount > FInIntegerInput.SliceCount) ? FInIntegerName.SliceCount : FInIntegerInput.SliceCount;

				if ( (FInIntegerInput.IsChanged || FInIntegerName.IsChanged || FInTweakBarObject.IsChanged) && FInIntegerName.SliceCount > 0)
				{
					for (int i = 0; i < spreadMax; i++)
					{
						name = FInIntegerName[i];
						if (tweakBarObject.HasVariable(name) && tweakBarObject.variables[name].Type == TypeEnum.Integer)					
						{
							tweakBarObject[name] = FInIntegerInput[i];
							needs_update = true;
						}
					}
				}

				
				spreadMax =
					(FInDoubleName.SliceCount > FInDoubleInput.SliceCount) ? FInDoubleName.SliceCount : FInDoubleInput.SliceCount;
				
				if ( (FInDoubleInput.IsChanged || FInDoubleName.IsChanged || FInTweakBarObject.IsChanged) && FInDoubleName.SliceCount > 0)
				{
					for (int i = 0; i < spreadMax; i++)
					{
						name = FInDoubleName[i];
						if (tweakBarObject.HasVariable(name) && tweakBarObject.variables[name].Type == TypeEnum.Double)					
						{
							tweakBarObject[name] = FInDoubleInput[i];
							needs_update = true;
						}
					}
				}

				spreadMax =
					(FInStringName.SliceCount > FInStringInput.SliceCount) ? FInStringName.SliceCount : FInStringInput.SliceCount;
				
				if ( (FInStringInput.IsChanged || FInStringName.IsChanged || FInTweakBarObject.IsChanged) && FInStringName.SliceCount > 0)
				{
					for (int i = 0; i < spreadMax; i++)
					{
						name = FInStringName[i];
						if (tweakBarObject.HasVariable(name) && tweakBarObject.variables[name].Type == TypeEnum.String)					
						{
							tweakBarObject[name] = FInStringInput[i];
							needs_update = true;
						}
					}
				}


				spreadMax =
					(FInColorName.SliceCount > FInColorInput.SliceCount) ? FInColorName.SliceCount : FInColorInput.SliceCount;
				
				if ( (FInColorInput.IsChanged || FInColorName.IsChanged || FInTweakBarObject.IsChanged) && FInColorName.SliceCount > 0)
				{
					for (int i = 0; i < spreadMax; i++)
					{
						name = FInColorName[i];
						if (tweakBarObject.HasVariable(name) && tweakBarObject.variables[name].Type == TypeEnum.Color)					
						{
							tweakBarObject[name] = FInColorInput[i];
							needs_update = true;
						}
					}
				}
				
				spreadMax =
					(FInDirectionName.SliceCount > FInDirectionInput.SliceCount) ? FInDirectionName.SliceCount : FInDirectionInput.SliceCount;
				
				if ( (FInDirectionInput.IsChanged || FInDirectionName.IsChanged || FInTweakBarObject.IsChanged) && FInDirectionName.SliceCount > 0)
				{
					for (int i = 0; i < spreadMax; i++)
					{
						name = FInDirectionName[i];
						if (tweakBarObject.HasVariable(name) && tweakBarObject.variables[name].Type == TypeEnum.Direction)					
						{
							tweakBarObject[name] = FInDirectionInput[i];
							needs_update = true;
						}
					}
				}

				spreadMax =
					(FInQuaternionName.SliceCount > FInQuaternionInput.SliceCount) ? FInQuaternionName.SliceCount : FInQuaternionInput.SliceCount;
				
				if ( (FInQuaternionInput.IsChanged || FInQuaternionName.IsChanged || FInTweakBarObject.IsChanged) && FInQuaternionName.SliceCount > 0)
				{
					for (int i = 0; i < spreadMax; i++)
					{
						name = FInQuaternionName[i];
						if (tweakBarObject.HasVariable(name) && tweakBarObject.variables[name].Type == TypeEnum.Quaternion)					
						{
							tweakBarObject[name] = FInQuaternionInput[i];
							needs_update = true;
						}
					}
				}

				// The refresh runs once after all seven blocks, and only if at least one variable
				// was assigned.
				if (needs_update)
					AntTweakBar.TwRefreshBar(tweakBarObject.Bar);
			} //end tweakBarObject != null
		} 
	}
}
