/*
 * A vvvv DirectX 9 layer node that owns one AntTweakBar bar through a TweakBarObject and exposes
 * it as an output. The bar is not made in the constructor: CreateDeviceData initialises the
 * library and a shared StateBlock, then UpdateDeviceData creates the bar, and only after that does
 * Evaluate apply label and color changes, add or remove variables from the bang pins, or read a
 * text file. Several nodes share static state on AntTweakBar: the created and connected bar
 * counts, RenderCounter, GStateBlock and the initialized flag. Each node keeps its own flags so
 * that every increment it makes is undone once by clean or DestroyDeviceData. When the device
 * changes, the bar is serialised with WriterNode, torn down, and replayed into the new bar through
 * DoRead.
 */
using System;
using System.ComponentModel.Composition;
using System.Runtime.InteropServices;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using System.IO;

using VVVV.Core.Logging;
using VVVV.PluginInterfaces.V1;
using VVVV.PluginInterfaces.V2;
using VVVV.Utils.VColor;
using VVVV.Utils.VMath;

using SlimDX;
using SlimDX.Direct3D9;

using VVVV.PluginInterfaces.V2.EX9;

namespace VVVV.Nodes
{
	[PluginInfo(Name = "TweakBar", Category = "AntTweakBar", Author = "Jane Example")]
	public class TweakBarNode : DXLayerOutPluginBase<DeviceData>, IPluginEvaluate, IDisposable
	{
		#region Pin Declarations
		// Values
		[Input("Label", IsSingle = true, DefaultString = "TweakBar")]
		protected IDiffSpread<string> FInLabel;
		
		/// <summary>
		/// Components are fractions; SetColor multiplies them by 255 before passing them to the
		/// bar.
		/// </summary>
		[Input("Color", IsSingle = true, DefaultColor = new double[] { 0.06666666666666667, 0.42745098039215684, 0.5607843137254902, 0.25098039215686274 })]
		protected IDiffSpread<RGBAColor> FInColor;
		
		[Input("Text Color", IsSingle = true, DefaultEnumEntry = "Light")]
		protected IDiffSpread<TextColorEnum> FInTextColor;
		
		/// <summary>
		/// Add Type, Add Name and Add Parameters are read together by slice index, and the loop
		/// count comes from Add Type.
		/// </summary>
		[Input("Add Type", DefaultEnumEntry = "Double")]
		private ISpread<TypeEnum> FInAddType;
		
		[Input("Add Name")]
		private ISpread<string> FInAddName;
		
		[Input("Add Parameters")]
		private ISpread<string> FInAddParameters;
		
		[Input("Add", IsSingle = true, IsBang = true)]
		private ISpread<bool> FInAdd;
		
		[Input("Remove Name")]
		private ISpread<string> FInRemoveName;
		
		[Input("Remove", IsSingle = true, IsBang = true)]
		private ISpread<bool> FInRemove;
		
		[Input("Filename", IsSingle = true, StringType = StringType.Filename, FileMask = "Text File (*.txt)|*.txt")]
		private ISpread<string> FInFileName;
		
		[Input("Read", IsSingle = true, IsBang = true)]
		private ISpread<bool> FInRead;
		
		/// <summary>
		/// Used only for debug messages when library initialisation or bar creation fails.
		/// </summary>
		[Import()]
		public ILogger FLogger;

		
		/// <summary>
		/// Gates Render only; Evaluate still processes the pins while this is off.
		/// </summary>
		[Input("Enabled", DefaultValue = 1, IsSingle = true, Order = 100000)]
		protected IDiffSpread<bool> FEnabled;
		#endregion Pin Declarations
		
		#region Pin Instantiates
		// output
		[Output("Transform Out", Order = 2)]
		protected ISpread<Matrix4x4> FOutTransform;
		
		/// <summary>
		/// Hands the node's single TweakBarObject to downstream nodes; Evaluate sets it once when
		/// the slot is empty.
		/// </summary>
		[Output("Tweakbar Object", IsSingle = true, Order = 3)]
		private ISpread<TweakBarObject> FOutTweakBarObject;
		
		/// <summary>
		/// This pin and the other name pins are rebuilt together by UpdateAllNameList, one pin per
		/// TypeEnum value.
		/// </summary>
		[Output("Button Name", Order = 100)]
		private ISpread<string> FOutButtonName;
		
		[Output("Toggle Name", Order = 101)]
		private ISpread<string> FOutToggleName;
		
		[Output("Integer Name", Order = 102)]
		private ISpread<string> FOutIntegerName;
		
		[Output("Double Name", Order = 103)]
		private ISpread<string> FOutDoubleName;
		
		[Output("String Name", Order = 104)]
		private ISpread<string> FOutStringName;
		
		[Output("Color Name", Order = 105)]
		private ISpread<string> FOutColorName;
		
		[Output("Direction Name", Order = 106)]
		private ISpread<string> FOutDirectionName;
		
		[Output("Quaternion Name", Order = 107)]
		private ISpread<string> FOutQuaternionName;
		
		[Output("Enumerations Name", Order = 108)]
		private ISpread<string> FOutEnumerationsName;
		
		[Output("Separator Name", Order = 109, Visibility = PinVisibility.OnlyInspector)]
		private ISpread<string> FOutSeparatorName;
		#endregion Pin Instantiates
		
		#region Fields
		/// <summary>
		/// Its ID is used to give each native bar a distinct name.
		/// </summary>
		IPluginHost2 FHost;
		
		/// <summary>
		/// Created once in the constructor and kept for the node's lifetime; clean empties its
		/// variables but keeps the instance.
		/// </summary>
		TweakBarObject tweakBarObject;
		
		/// <summary>
		/// The device last seen in CreateDeviceData, kept so that a switch to a different device
		/// can be detected.
		/// </summary>
		Device myDevice;
		/// <summary>
		/// Serialised bar contents captured by storeData before a device switch and replayed by
		/// DoRead(false, myData).
		/// </summary>
		string myData;
		/// <summary>
		/// True while this node is counted in AntTweakBar.CreatedBarCount, so that clean decrements
		/// the count at most once.
		/// </summary>
		bool isCreated = false;
		/// <summary>
		/// True while this node is counted in AntTweakBar.ConnectedBarCount.
		/// </summary>
		bool isConnected = false;
		bool disposed = false;
		/// <summary>
		/// Set by CreateDeviceData on a device switch and cleared by UpdateDeviceData after the
		/// stored data is replayed.
		/// </summary>
		bool isDeviceChanged = false;
		#endregion Fields
		
		#region Constructor
		[ImportingConstructor]
		public TweakBarNode(IPluginHost2 host)
			: base(host, false, false)
		{
			// No native bar exists yet; it is created in UpdateDeviceData once AntTweakBar has
			// been initialised with a device.
			FHost = host;
			
			tweakBarObject = new TweakBarObject();
		}
		#endregion Constructor
		
		#region Destructor
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
		
		/// <summary>
		/// The disposing branch is empty, so clean runs on the first call either way, and later
		/// calls do nothing because of the disposed flag.
		/// </summary>
		void Dispose(bool disposing)
		{
			if (!disposed)
			{
				if (disposing)
				{
				}
				
				clean();
			}
			disposed = true;
		}
		#endregion Destructor
		
		#region Clean
		/// <summary>
		/// Removes this node's variables, empties every name pin and returns its share of the
		/// global counters. Once no created bars remain, it shuts the library down and disposes the
		/// shared state block. Clamping both counts at zero keeps them non-negative. Example: with
		/// two nodes, the first clean leaves CreatedBarCount at 1 and the library running; the
		/// second brings it to 0 and calls Terminate.
		/// </summary>
		void clean()
		{
			tweakBarObject.clean();
			UpdateAllNameList(true);
			
			if (isCreated)
			{
				AntTweakBar.CreatedBarCount--;
				isCreated = false;
			}
			if (isConnected)
			{
				AntTweakBar.ConnectedBarCount--;
				isConnected = false;
			}
			
			if (AntTweakBar.CreatedBarCount <= 0)
			{
				AntTweakBar.CreatedBarCount = 0;
				AntTweakBar.Terminate();
				
				if (AntTweakBar.GStateBlock != null)
				{
					AntTweakBar.GStateBlock.Dispose();
					AntTweakBar.GStateBlock = null;
				}
			}
			if (AntTweakBar.ConnectedBarCount <= 0)
			{
				AntTweakBar.ConnectedBarCount = 0;
			}
		}
		#endregion Clean
		
		#region Evaluate
		public void Evaluate(int SpreadMax)
		{
			// The output slot is filled only once, so every evaluation passes on the same object
			// reference.
			if (FOutTweakBarObject[0] == null)
				FOutTweakBarObject[0] = tweakBarObject;
			
			// Changes and bangs that arrive before the bar exists are ignored. UpdateDeviceData
			// applies the current label and colors itself when it creates the bar.
			if (isCreated)
			{
				if (FInLabel.IsChanged)
					SetLabel(FInLabel[0]);
				if (FInColor.IsChanged)
					SetColor(FInColor[0]);
				if (FInTextColor.IsChanged)
					SetTextColor(FInTextColor[0]);
				if (FInAdd[0])
				{
					// Each slice adds one variable. Example: types {Double, Toggle} with names {a,
					// b} add a Double "a" and a Toggle "b".
					for (var i = 0; i < FInAddType.SliceCount; i++)
					{
						AddVariable(
							FInAddType[i],
							FInAddName[i],
							FInAddParameters[i]
						);
					}
					// The name pins are rebuilt after each batch so they match the variables now
					// on the bar.
					UpdateAllNameList();
				}
				if (FInRemove[0])
				{
					for (var i = 0; i < FInRemoveName.SliceCount; i++)
					{
						RemoveVariable(FInRemoveName[i]);
					}
					UpdateAllNameList();
				}
				if (FInRead[0])
				{
					DoRead();
					UpdateAllNameList();
				}
			}
			
			// Read every frame while connected, so moving or resizing the bar by hand updates
			// Transform Out.
			if (isConnected)
			{
				GetBarTransform();
			}
		}
		#endregion Evaluate
		
		#region Method SetLabel
		void SetLabel(string label)
		{
			// The ANSI copy is unmanaged and is freed right after the call. Label is also stored
			// on the TweakBarObject alongside the native parameter.
			IntPtr text_ptr = Marshal.StringToHGlobalAnsi(label);
			
			AntTweakBar.TwSetParam(
				tweakBarObject.Bar,
				null,
				"label",
				AntTweakBar.TwParamValueType.TW_PARAM_CSTRING,
				1,
				text_ptr
			);
			
			Marshal.FreeHGlobal(text_ptr);
			
			tweakBarObject.Label = label;
		}
		#endregion Method SetLabel
		
		#region Method SetColor
		void SetColor(RGBAColor color)
		{
			IntPtr ptr;
			// Channels go from 0..1 to 0..255 by truncation, with no clamping; for example R = 0.5
			// gives 127. RGB goes as three INT32 values, then alpha as a separate "alpha"
			// parameter.
			int[] c = {
				(int)(color.R * 255),
				(int)(color.G * 255),
				(int)(color.B * 255)
			};
			ptr = Marshal.AllocHGlobal(Marshal.SizeOf(c[0]) * c.Length);
			Marshal.Copy(c, 0, ptr, c.Length);
			AntTweakBar.TwSetParam(
				tweakBarObject.Bar,
				null,
				"color",
				AntTweakBar.TwParamValueType.TW_PARAM_INT32,
				3,
				ptr
			);
			Marshal.FreeHGlobal(ptr);
			
			var a = (int)(color.A * 255);
			ptr = Marshal.AllocHGlobal(Marshal.SizeOf(a));
			Marshal.WriteInt32(ptr, a);
			AntTweakBar.TwSetParam(
				tweakBarObject.Bar,
				null,
				"alpha",
				AntTweakBar.TwParamValueType.TW_PARAM_INT32,
				1,
				ptr
			);
			Marshal.FreeHGlobal(ptr);
		}
		#endregion Method SetColor
		
		#region Method SetTextColor
		void SetTextColor(TextColorEnum color)
		{
			IntPtr text_ptr;
			// Light sends "light"; every other enum value sends "dark".
			if (color == TextColorEnum.Light)
			{
				text_ptr = Marshal.StringToHGlobalAnsi("light");
			}
			else
			{
				text_ptr = Marshal.StringToHGlobalAnsi("dark");
			}
			
			AntTweakBar.TwSetParam(
				tweakBarObject.Bar,
				null,
				"text",
				AntTweakBar.TwParamValueType.TW_PARAM_CSTRING,
				1,
				text_ptr
			);
			
			Marshal.FreeHGlobal(text_ptr);
		}
		#endregion Method SetTextColor
		
		#region Method SetVisible
		/// <summary>
		/// Sends the bar's "visible" parameter as the C string "true" or "false".
		/// </summary>
		void SetVisible(bool visible)
		{
			IntPtr text_ptr;
			if (visible)
			{
				text_ptr = Marshal.StringToHGlobalAnsi("true");
			}
			else
			{
				text_ptr = Marshal.StringToHGlobalAnsi("false");
			}
			
			AntTweakBar.TwSetParam(
				tweakBarObject.Bar,
				null,
				"visible",
				AntTweakBar.TwParamValueType.TW_PARAM_CSTRING,
				1,
				text_ptr
			);
			
			Marshal.FreeHGlobal(text_ptr);
		}
		#endregion Method SetVisible
		
		#region Method AddVariable
		/// <summary>
		/// Pulls key=value tokens out of the free-form parameter string with case-insensitive
		/// regexes, then calls the TweakBarObject add method for the type. The full parameter
		/// string is passed along as well. defaultValue is used only when its runtime type matches
		/// the variable type exactly; otherwise the hard-coded default applies.
		/// </summary>
		void AddVariable(TypeEnum type, string name, string param, object defaultValue = null)
		{
			String group_str = "";
			String help_str = "";
			
			// Unquoted values are matched lazily up to the next whitespace character, so the
			// appended space ends the last token. Example: "min=0 max=10" becomes "min=0 max=10 ",
			// and max then matches "10".
			param += " ";
			
			Regex regex;
			Match match;
			RegexOptions options = RegexOptions.IgnoreCase;
			
			// group
			regex = new Regex(@"group=(?<group>.*?)\s", options);
			match = regex.Match(param);
			if (match.Success)
				group_str = match.Groups["group"].Value;
			
			// help
			regex = new Regex(@"help='(?<help>.*?)'", options);
			match = regex.Match(param);
			if (match.Success)
				help_str = match.Groups["help"].Value;
			
			if (type == TypeEnum.Toggle)
			{
				// true
				String true_str = "ON";
				regex = new Regex(@"true=(?<true>.*?)\s", options);
				match = regex.Match(param);
				if (match.Success)
					true_str = match.Groups["true"].Value;
				
				// false
				String false_str = "OFF";
				regex = new Regex(@"false=(?<false>.*?)\s", options);
				match = regex.Match(param);
				if (match.Success)
					false_str = match.Groups["false"].Value;
				
				bool boolval = false;
				if (defaultValue != null && defaultValue.GetType() == typeof(bool))
				{
					boolval = (bool)defaultValue;
				}
				
				tweakBarObject.AddBoolean(
					name,
					name,
					group_str,
					true_str,
					false_str,
					boolval,
					help_str,
					param
				);
			}
			else if (type == TypeEnum.Integer)
			{
				// Defaults to the range 0..255 with step 1. int.Parse throws on a non-integer
				// value, and that exception leaves AddVariable.
				int min = 0;
				int max = 255;
				int intval = 0;
				int step = 1;
				
				// min
				regex = new Regex(@"min=(?<min>.*?)\s", options);
				match = regex.Match(param);
				if (match.Success)
					min = int.Parse(match.Groups["min"].Value);
				
				// max
				regex = new Regex(@"max=(?<max>.*?)\s", options);
				match = regex.Match(param);
				if (match.Success)
					max = int.Parse(match.Groups["max"].Value);
				
				// step
				regex = new Regex(@"step=(?<step>.*?)\s", options);
				match = regex.Match(param);
				if (match.Success)
					step = int.Parse(match.Groups["step"].Value);
				
				// With no integer default, the variable starts at min; for example "min=5" starts
				// it at 5.
				if (defaultValue != null && defaultValue.GetType() == typeof(int))
					intval = (int)defaultValue;
				else
					intval = min;
				
				tweakBarObject.AddInteger(
					name,
					name,
					group_str,
					min,
					max,
					intval,
					step,
					help_str,
					param
				);
			}
			else if (type == TypeEnum.Double)
			{
				// Parsing uses the invariant culture, so "step=0.5" reads the same under any
				// system locale. precision is an integer count.
				double min = 0;
				double max = 255;
				double doubleval = 0;
				double step = 0.1;
				int precision = 2;
				
				// min
				regex = new Regex(@"min=(?<min>.*?)\s", options);
				match = regex.Match(param);
				if (match.Success)
					min = double.Parse(match.Groups["min"].Value, CultureInfo.InvariantCulture);
				
				// max
				regex = new Regex(@"max=(?<max>.*?)\s", options);
				match = regex.Match(param);
				if (match.Success)
					max = double.Parse(match.Groups["max"].Value, CultureInfo.InvariantCulture);
				
				// step
				regex = new Regex(@"step=(?<step>.*?)\s", options);
				match = regex.Match(param);
				if (match.Success)
					step = double.Parse(match.Groups["step"].Value, CultureInfo.InvariantCulture);
				
				// precision
				regex = new Regex(@"precision=(?<precision>.*?)\s", options);
				match = regex.Match(param);
				if (match.Success)
					precision = int.Parse(match.Groups["precision"].Value);
				
				if (defaultValue != null && defaultValue.GetType() == typeof(double))
					doubleval = (double)defaultValue;
				else
					doubleval = min;
				
				tweakBarObject.AddDouble(
					name,
					name,
					group_str,
					min,
					max,
					doubleval,
					step,
					precision,
					help_str,
					param
				);
			}
			else if (type == TypeEnum.String)
			{
				string val = "";
				if (defaultValue != null && defaultValue.GetType() == typeof(string))
					val = (string)defaultValue;
				
				tweakBarObject.AddString(
					name,
					name,
					group_str,
					val,
					help_str,
					param
				);
			}
			else if (type == TypeEnum.Color)
			{
				RGBAColor val = new RGBAColor(0, 1, 0, 1);
				if (defaultValue != null && defaultValue.GetType() == typeof(RGBAColor))
					val = (RGBAColor)defaultValue;
				tweakBarObject.AddColor(
					name,
					name,
					group_str,
					val,
					help_str,
					param
				);
			}
			else if (type == TypeEnum.Direction)
			{
				Vector3D val = new Vector3D(0, 1, 0);
				if (defaultValue != null && defaultValue.GetType() == typeof(Vector3D))
					val = (Vector3D)defaultValue;
				tweakBarObject.AddDirection(
					name,
					name,
					group_str,
					val,
					help_str,
					param
				);
			}
			else if (type == TypeEnum.Quaternion)
			{
				Vector4D val = new Vector4D(0, 0, 0, 1);
				if (defaultValue != null && defaultValue.GetType() == typeof(Vector4D))
					val = (Vector4D)defaultValue;
				tweakBarObject.AddQuaternion(
					name,
					name,
					group_str,
					val,
					help_str,
					param
				);
			}
			else if (type == TypeEnum.Separator)
			{
				// Separators get their name only once, with no separate label.
				tweakBarObject.AddSeparator(
					name,
					group_str,
					help_str,
					param
				);
			}
			else if (type == TypeEnum.Button)
			{
				// Every button gets this node's ButtonCallback.
				tweakBarObject.AddButton(
					name,
					name,
					group_str,
					this.ButtonCallback,
					help_str,
					param
				);
			}
			else if (type == TypeEnum.Enumerations)
			{
				String enum_str = "";
				// The enum list is quoted, so it may contain spaces and commas.
				regex = new Regex(@"enum='(?<enum>.*?)'", options);
				match = regex.Match(param);
				if (match.Success)
					enum_str = match.Groups["enum"].Value;
				
				int enumval = 0;
				if (defaultValue != null && defaultValue.GetType() == typeof(int))
					enumval = (int)defaultValue;
				tweakBarObject.AddEnumerations(
					name,
					name,
					group_str,
					enum_str,
					enumval,
					help_str,
					param
				);
			}
		}
		#endregion Method AddVariable
		
		void ButtonCallback(TweakBarObject.ButtonVariable button)
		{
		}
		
		#region Method RemoveVariable
		void RemoveVariable(string name)
		{
			// Removal is by name only; the type does not matter.
			tweakBarObject.RemoveVariable(name);
		}
		#endregion Method RemoveVariable
		
		#region Method GetBarTransform
		/// <summary>
		/// Returns the bar rectangle as a matrix that scales and translates a unit quad. While the
		/// bar is iconified, the matrix stays at its default value. Example: in an 800x600 window,
		/// a 200x300 bar at (0,0) gives scale 0.5 by 1 and centre (-0.75, 0.5).
		/// </summary>
		void GetBarTransform()
		{
			IntPtr ptr;
			Matrix4x4 m = new Matrix4x4();
			
			// minimized
			int minimized = 0;
			ptr = Marshal.AllocHGlobal(Marshal.SizeOf(minimized));
			AntTweakBar.TwGetParam(
				tweakBarObject.Bar,
				null,
				"iconified",
				AntTweakBar.TwParamValueType.TW_PARAM_INT32,
				1,
				ptr
			);
			minimized = Marshal.ReadInt32(ptr);
			Marshal.FreeHGlobal(ptr);
			
			if (minimized == 0)
			{
				// size
				int[] sz = {0, 0};
				// This two-int buffer is reused for the position read and freed after both reads.
				ptr = Marshal.AllocHGlobal(Marshal.SizeOf(sz[0]) * 2);
				AntTweakBar.TwGetParam(
					tweakBarObject.Bar,
					null,
					"size",
					AntTweakBar.TwParamValueType.TW_PARAM_INT32,
					2,
					ptr
				);
				Marshal.Copy(ptr, sz, 0, 2);
				double szx = (double)sz[0];
				double szy = (double)sz[1];
				// Size maps from pixels to 0..2, the full width or height of the -1..1 view space.
				szx = VMath.Map(szx, 0, AntTweakBar.WindowSizeX, 0, 2, TMapMode.Float);
				szy = VMath.Map(szy, 0, AntTweakBar.WindowSizeY, 0, 2, TMapMode.Float);
				m = VMath.Scale(szx, szy, 0);
				
				// position
				int[] pos = {0, 0};
				AntTweakBar.TwGetParam(
					tweakBarObject.Bar,
					null,
					"position",
					AntTweakBar.TwParamValueType.TW_PARAM_INT32,
					2,
					ptr
				);
				Marshal.Copy(ptr, pos, 0, 2);
				double posx = (double)pos[0];
				double posy = (double)pos[1];
				posx = VMath.Map(posx, 0, AntTweakBar.WindowSizeX, -1, 1, TMapMode.Float);
				// Screen y grows downward, so pixel 0 maps to +1.
				posy = VMath.Map(posy, 0, AntTweakBar.WindowSizeY, 1, -1, TMapMode.Float);
				// The position is the top-left corner; adding half the size moves it to the
				// centre, as the unit quad is scaled about the origin.
				posx += szx * 0.5;
				posy -= szy * 0.5;
				m *= VMath.Translate(posx, posy, 0);
				
				Marshal.FreeHGlobal(ptr);
			}
			
			FOutTransform[0] = m;
		}
		#endregion Method GetBarTransform
		
		#region Method UpdateAllNameList
		void UpdateAllNameList(bool clear = false)
		{
			// Every name pin is emptied first, so clear = true leaves all of them empty, as clean
			// requires.
			FOutButtonName.SliceCount = 0;
			FOutToggleName.SliceCount = 0;
			FOutIntegerName.SliceCount = 0;
			FOutDoubleName.SliceCount = 0;
			FOutStringName.SliceCount = 0;
			FOutColorName.SliceCount = 0;
			FOutDirectionName.SliceCount = 0;
			FOutQuaternionName.SliceCount = 0;
			FOutEnumerationsName.SliceCount = 0;
			FOutSeparatorName.SliceCount = 0;
			
			if (clear)
				return;
			
			int num = tweakBarObject.variables.Count;
			if (num > 0)
			{
				TypeEnum t;
				// Names are sorted into the pin for their Type in the order of variables.Keys, and
				// each pin grows by one slice per match.
				foreach (string name in tweakBarObject.variables.Keys)
				{
					t = tweakBarObject.variables[name].Type;
					if (t == TypeEnum.Button)
					{
						FOutButtonName.SliceCount += 1;
						FOutButtonName[FOutButtonName.SliceCount - 1] = name;
					}
					else if (t == TypeEnum.Toggle)
					{
						FOutToggleName.SliceCount += 1;
						FOutToggleName[FOutToggleName.SliceCount - 1] = name;
					}
					else if (t == TypeEnum.Integer)
					{
						FOutIntegerName.SliceCount += 1;
						FOutIntegerName[FOutIntegerName.SliceCount - 1] = name;
					}
					else if (t == TypeEnum.Double)
					{
						FOutDoubleName.SliceCount += 1;
						FOutDoubleName[FOutDoubleName.SliceCount - 1] = name;
					}
					else if (t == TypeEnum.String)
					{
						FOutStringName.SliceCount += 1;
						FOutStringName[FOutStringName.SliceCount - 1] = name;
					}
					else if (t == TypeEnum.Color)
					{
						FOutColorName.SliceCount += 1;
						FOutColorName[FOutColorName.SliceCount - 1] = name;
					}
					else if (t == TypeEnum.Direction)
					{
						FOutDirectionName.SliceCount += 1;
						FOutDirectionName[FOutDirectionName.SliceCount - 1] = name;
					}
					else if (t == TypeEnum.Quaternion)
					{
						FOutQuaternionName.SliceCount += 1;
						FOutQuaternionName[FOutQuaternionName.SliceCount - 1] = name;
					}
					else if (t == TypeEnum.Enumerations)
					{
						FOutEnumerationsName.SliceCount += 1;
						FOutEnumerationsName[FOutEnumerationsName.SliceCount - 1] = name;
					}
					else if (t == TypeEnum.Separator)
					{
						FOutSeparatorName.SliceCount += 1;
						FOutSeparatorName[FOutSeparatorName.SliceCount - 1] = name;
					}
				}
			}
		}
		#endregion Method UpdateAllNameList
		
		#region Method DoRead
		/// <summary>
		/// Reads line-based bar and variable descriptions either from the Filename pin or from an
		/// in-memory string. A null string does nothing. Lines starting with "bar" set bar
		/// parameters, lines starting with "var" add variables, and all other lines are skipped.
		/// Parse exceptions propagate, but the finally block always closes the reader.
		/// </summary>
		void DoRead(bool fromFile = true, string data = null)
		{
			StreamReader stream_reader;
			if (fromFile)
			{
				FileInfo fileInfo = new FileInfo(FInFileName[0]);
				stream_reader = fileInfo.OpenText();
			}
			else
			{
				if (data != null)
				{
					// The string is encoded as UTF-8 and read back through StreamReader, so each
					// line reaches the same parsers as a file would.
					stream_reader = new StreamReader
					(
						new MemoryStream(
							Encoding.UTF8.GetBytes(data)
						)
					);
				}
				else
				{
					return;
				}
			}
			
			String line;
			try
			{
				do
				{
					line = stream_reader.ReadLine();
					
					if (line != null)
					{
						if (line.StartsWith("bar"))
							ReadBarParam(line);
						else if (line.StartsWith("var"))
							ReadVarParam(line);
					}
				} while (line != null);
			}
			finally
			{
				stream_reader.Close();
			}
		}
		#endregion Method DoRead
		
		#region Method ReadBarParam
		/// <summary>
		/// Expects the form bar,key,value[,value...], for example "bar,size,200,300", and ignores
		/// lines with fewer than three fields. Because the split is on every comma, a label only
		/// keeps the text before its first comma.
		/// </summary>
		void ReadBarParam(string text)
		{
			String[] s = text.Split(',');
			if (s.Length < 3)
				return;
			
			switch (s[1])
			{
				case "label":
					SetLabel(s[2]);
					break;
				case "color":
					// Color needs exactly four 0..255 values, which are converted back to
					// fractions for SetColor. These parse with the current culture, unlike
					// ReadVarParam.
					if (s.Length == 6)
					{
						RGBAColor c = new RGBAColor();
						c.R = double.Parse(s[2]) / 255.0;
						c.G = double.Parse(s[3]) / 255.0;
						c.B = double.Parse(s[4]) / 255.0;
						c.A = double.Parse(s[5]) / 255.0;
						SetColor(c);
					}
					break;
				case "position":
					// Position and size are written straight to the bar as two INT32 values each.
					if (s.Length == 4)
					{
						int[] pos = {int.Parse(s[2]), int.Parse(s[3])};
						IntPtr ptr = Marshal.AllocHGlobal(Marshal.SizeOf(pos[0]) * 2);
						Marshal.Copy(pos, 0, ptr, 2);
						AntTweakBar.TwSetParam(
							tweakBarObject.Bar,
							null,
							"position",
							AntTweakBar.TwParamValueType.TW_PARAM_INT32,
							2,
							ptr
						);
						Marshal.FreeHGlobal(ptr);
					}
					break;
				case "size":
					if (s.Length == 4)
					{
						int[] sz = {int.Parse(s[2]), int.Parse(s[3])};
						IntPtr ptr = Marshal.AllocHGlobal(Marshal.SizeOf(sz[0]) * 2);
						Marshal.Copy(sz, 0, ptr, 2);
						AntTweakBar.TwSetParam(
							tweakBarObject.Bar,
							null,
							"size",
							AntTweakBar.TwParamValueType.TW_PARAM_INT32,
							2,
							ptr
						);
						Marshal.FreeHGlobal(ptr);
					}
					break;
			}
		}
		#endregion Method ReadBarParam
		
		#region Method ReadVarParam
		/// <summary>
		/// Parses var,Type,Name,'value',params. Example: "var,Integer,count,'5',min=0 max=10" gives
		/// type Integer, name count, value 5 and params "min=0 max=10". The value is quoted so it
		/// can hold commas, as color and vector components need.
		/// </summary>
		void ReadVarParam(string text)
		{
			String type = "";
			String name = "";
			string val = "";
			String param = "";
			
			Regex regex = new Regex(
				@"^var,(.*?),(.*?),'(.*?)',(.*?)$",
				RegexOptions.IgnoreCase
			);
			Match match = regex.Match(text);
			
			// On no match, type stays empty, no case below applies, and the line adds nothing.
			if (match.Success && match.Groups.Count == 5)
			{
				type = match.Groups[1].Value;
				name = match.Groups[2].Value;
				val = match.Groups[3].Value;
				param = match.Groups[4].Value;
			}
			
			// Type names are compared case-sensitively here, even though the regex ignores case.
			switch (type)
			{
				case "Button":
					AddVariable(TypeEnum.Button, name, param);
					break;
				case "Toggle":
					// Only the exact text "True" gives a true toggle.
					AddVariable(TypeEnum.Toggle, name, param, val == "True");
					break;
				case "Integer":
					AddVariable(TypeEnum.Integer, name, param, int.Parse(val));
					break;
				case "Double":
					AddVariable(TypeEnum.Double, name, param, double.Parse(val, CultureInfo.InvariantCulture));
					break;
				case "String":
					AddVariable(TypeEnum.String, name, param, val);
					break;
				case "Color":
				{
					string[] c = val.Split(',');
					// A vector with the wrong number of components skips the variable rather than
					// adding it with defaults.
					if (c.Length != 4)
						break;
					RGBAColor v = new RGBAColor(
						double.Parse(c[0], CultureInfo.InvariantCulture),
						double.Parse(c[1], CultureInfo.InvariantCulture),
						double.Parse(c[2], CultureInfo.InvariantCulture),
						double.Parse(c[3], CultureInfo.InvariantCulture)
					);
					AddVariable(TypeEnum.Color, name, param, v);
					break;
				}
				case "Direction":
				{
					string[] d = val.Split(',');
					if (d.Length != 3)
						break;
					Vector3D v = new Vector3D(
						double.Parse(d[0], CultureInfo.InvariantCulture),
						double.Parse(d[1], CultureInfo.InvariantCulture),
						double.Parse(d[2], CultureInfo.InvariantCulture)
					);
					AddVariable(TypeEnum.Direction, name, param, v);
					break;
				}
				case "Quaternion":
				{
					string[] q = val.Split(',');
					if (q.Length != 4)
						break;
					Vector4D v = new Vector4D(
						double.Parse(q[0], CultureInfo.InvariantCulture),
						double.Parse(q[1], CultureInfo.InvariantCulture),
						double.Parse(q[2], CultureInfo.InvariantCulture),
						double.Parse(q[3], CultureInfo.InvariantCulture)
					);
					AddVariable(TypeEnum.Quaternion, name, param, v);
					break;
				}
				case "Enumerations":
					AddVariable(TypeEnum.Enumerations, name, param, int.Parse(val));
					break;
				case "Separator":
					AddVariable(TypeEnum.Separator, name, param);
					break;
			}
		}
		#endregion Method ReadVarParam
		
		#region Device Manage
		/// <summary>
		/// On a switch to a different device, the bar is first serialised and then torn down,
		/// releasing its counts and possibly terminating the library. After that, initialisation
		/// runs again against the new device. The library and the shared state block are created
		/// only when the global flags show they are missing.
		/// </summary>
		protected override DeviceData CreateDeviceData(Device device)
		{
			if (myDevice != null && myDevice != device)
			{
				isDeviceChanged = true;
				storeData();
				clean();
			}
			myDevice = device;
			
			// init AntTweakBar
			if (!AntTweakBar.initialized)
			{
				bool b = AntTweakBar.init(
					AntTweakBar.TwGraphAPI.TW_DIRECT3D9,
					device.ComPointer
				);
				if (!b)
				{
					FLogger.Log(LogType.Debug, "cannot initialize AntTweakBar");
				}
			}
			
			// create state block
			if (AntTweakBar.GStateBlock == null)
			{
				AntTweakBar.GStateBlock = new StateBlock(device, StateBlockType.All);
			}
			
			return new DeviceData();
		}
		
		/// <summary>
		/// Creates the native bar once the library is ready, then pushes the current label and
		/// colors directly, because their IsChanged flags may not fire again.
		/// </summary>
		protected override void UpdateDeviceData(DeviceData deviceData)
		{
			// create TweakBar
			if (AntTweakBar.initialized && tweakBarObject.Bar == IntPtr.Zero)
			{
				// Host IDs make bar names distinct between nodes.
				tweakBarObject.NewBar("bar" + FHost.GetID().ToString());
				if (tweakBarObject.Bar == IntPtr.Zero)
				{
					FLogger.Log(LogType.Debug, "cannot create TweakBar");
				}
				else
				{
					isCreated = true;
					AntTweakBar.CreatedBarCount++;
					
					SetLabel(FInLabel[0]);
					SetColor(FInColor[0]);
					SetTextColor(FInTextColor[0]);
					
					GetBarTransform();
				}
			}
			// Replay has to come after bar creation so that the stored variables go onto the new
			// bar.
			if (isDeviceChanged)
			{
				DoRead(false, myData);
				UpdateAllNameList();
				isDeviceChanged = false;
			}
			
			// Counts this node once as a connected renderer; RenderCounter cycles against this
			// count.
			if (!isConnected)
			{
				AntTweakBar.ConnectedBarCount++;
				isConnected = true;
			}
		}
		
		/// <summary>
		/// Decrements the count unconditionally. When it reaches zero, the shared state block is
		/// disposed and set to null, and CreateDeviceData recreates it.
		/// </summary>
		protected override void DestroyDeviceData(DeviceData deviceData, bool OnlyUnManaged)
		{
			isConnected = false;
			AntTweakBar.ConnectedBarCount--;
			if (AntTweakBar.ConnectedBarCount <= 0)
			{
				AntTweakBar.ConnectedBarCount = 0;
				AntTweakBar.GStateBlock.Dispose();
				AntTweakBar.GStateBlock = null;
			}
		}
		#endregion Device Manage
		
		#region Render
		/// <summary>
		/// The draw call is library-wide, so only one render per cycle of ConnectedBarCount layers
		/// calls it. Example: with three connected nodes the counter goes 0 (draw), 1, 2, then
		/// wraps back to 0. The state block is applied after drawing to restore the device state.
		/// It is recaptured when the count is 0 or the window size has changed.
		/// </summary>
		protected override void Render(Device device, DeviceData deviceData)
		{
			if (FEnabled[0])
			{
				if (
					AntTweakBar.ConnectedBarCount == 0 ||
					AntTweakBar.IsSizeChanged)
				{
					AntTweakBar.GStateBlock.Capture();
					AntTweakBar.IsSizeChanged = false;
				}
				if (AntTweakBar.RenderCounter == 0)
				{
					AntTweakBar.TwDraw();
					AntTweakBar.GStateBlock.Apply();
				}
				
				if (++AntTweakBar.RenderCounter >= AntTweakBar.ConnectedBarCount)
					AntTweakBar.RenderCounter = 0;
			}
		}
		#endregion Render
		
		#region write data
		/// <summary>
		/// WriterNode serialises the current bar contents into myData, which UpdateDeviceData
		/// replays after a device switch.
		/// </summary>
		void storeData()
		{
			var w = new WriterNode();
			w.TweakBarObject = this.tweakBarObject;
			myData = w.GetData();
		}
		#endregion write data
	}
}
