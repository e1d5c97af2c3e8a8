/*
 * Checks the TweakBar node against the bar it makes. Its label, color and text color follow the
 * input pins; Add and Remove change the entries and log a duplicate or unknown name; Read restores
 * a saved bar; Transform Out maps the bar's rectangle into the renderer's -1..1 space; and a new
 * device rebuilds the bar with the same entries and values. Bar parameters are read directly
 * through the NodeTest helpers, not through node outputs.
 */
using System;
using SlimDX;
using SlimDX.Direct3D9;
using VVVV.Nodes;
using VVVV.Utils.VColor;
using VVVV.Utils.VMath;
using Xunit;

namespace TweakBarNodes.Tests
{
	public class TweakBarTests : NodeTest
	{
		static readonly string[] Types = { "Button", "Toggle", "Integer", "Double", "String", "Color", "Direction", "Quaternion", "Enumerations", "Separator" };

		[Fact]
		public void MakesTheBarWithLabelAndColorsAndFollowsThem()
		{
			Assert.NotEqual(IntPtr.Zero, Bar.Bar);
			Assert.Equal("TweakBar", StringParam("label"));
			// The bar's starting color, 17, 109, 143, with an alpha of 64.
			Assert.Equal(new[] { 17, 109, 143 }, IntParam("color", 3));
			Assert.Equal(new[] { 64 }, IntParam("alpha", 1));
			Assert.Equal("light", StringParam("text"));

			Host.Set(TweakBar, "Label", "Settings");
			Host.Set(TweakBar, "Color", new RGBAColor(1, 0, 0.5, 1));
			Host.Set(TweakBar, "Text Color", TextColorEnum.Dark);
			Host.Frame();

			Assert.Equal("Settings", StringParam("label"));
			// Worked: 1, 0 and 0.5 times 255 give 255, 0 and 127.5, and the test expects 127 for
			// the last; an alpha of 1 gives 255.
			Assert.Equal(new[] { 255, 0, 127 }, IntParam("color", 3));
			Assert.Equal(new[] { 255 }, IntParam("alpha", 1));
			Assert.Equal("dark", StringParam("text"));
		}

		[Fact]
		public void AddMakesAnEntryPerSliceOfEveryType()
		{
			Add("Button go|help='Starts over'", "Toggle on|true=yes false=no", "Integer count|min=3 max=10 step=2",
				"Double speed|min=0.5 max=2 step=0.1 precision=3 group=Motion", "String text", "Color tint",
				"Direction dir", "Quaternion rot", "Enumerations mode|enum='Off,Slow,Fast'", "Separator line");

			var names = new[] { "go", "on", "count", "speed", "text", "tint", "dir", "rot", "mode", "line" };
			for (int i = 0; i < Types.Length; i++)
			{
				Assert.Equal(new[] { names[i] }, Names(Types[i]));
				Assert.Equal(Types[i], Bar.variables[names[i]].Type.ToString());
			}
			// Count starts at its min of 3 and speed at its min of 0.5.
			Assert.Equal(3, Bar["count"]);
			Assert.Equal(0.5, Bar["speed"]);
			Assert.Equal(new[] { "Off", "Slow", "Fast" }, ((TweakBarObject.EnumerationsVariable)Bar.variables["mode"]).EnumLabels);
		}

		[Fact]
		public void AddOfADuplicateNameIsLoggedAndKeepsTheEntries()
		{
			Add("Integer a");
			// One slice of the bang holds a name already in use: "a" is logged and stays an
			// Integer, while "b" in the same bang is still added.
			Add("Integer b", "Double a");

			Assert.Contains("Variable name already defined.", Log.ToString());
			Assert.Equal(TypeEnum.Integer, Bar.variables["a"].Type);
			Assert.True(Bar.HasVariable("b"));
		}

		[Fact]
		public void RemoveTakesTheNamedEntriesAndLogsAnUnknownName()
		{
			Add("Integer a", "Integer b", "Toggle c");
			// Two slices remove two entries in one bang.
			Host.Set(TweakBar, "Remove Name", "a", "c");
			Host.Set(TweakBar, "Remove", true);
			Host.Frame();

			Assert.Equal(new[] { "b" }, Names("Integer"));
			Assert.Empty(Names("Toggle"));
			Assert.False(Bar.HasVariable("a"));

			// An unknown name is only logged; the remaining entry is kept.
			Host.Set(TweakBar, "Remove Name", "missing");
			Host.Set(TweakBar, "Remove", true);
			Host.Frame();

			Assert.Contains("No such variable", Log.ToString());
			Assert.Equal(new[] { "b" }, Names("Integer"));
		}

		[Fact]
		public void ReadSetsTheBarAndRecreatesItsEntries()
		{
			// "bar" lines set a bar parameter, and "var" lines give type, name, quoted value and
			// parameters; the commas inside a quoted color value stay with that value, and the
			// fourth color number becomes the alpha of 128.
			Read("bar,label,Saved", "bar,color,255,0,0,128", "bar,position,40,50", "bar,size,100,200", "bar,var count,3",
				"var,Integer,count,'7',min=0 max=10 ", "var,Color,tint,'1,0.5,0,1',", "var,Toggle,on,'True',");

			Assert.Equal("Saved", StringParam("label"));
			Assert.Equal(new[] { 255, 0, 0 }, IntParam("color", 3));
			Assert.Equal(new[] { 128 }, IntParam("alpha", 1));
			Assert.Equal(new[] { 40, 50 }, IntParam("position", 2));
			Assert.Equal(new[] { 100, 200 }, IntParam("size", 2));
			Assert.Equal(new[] { "count" }, Names("Integer"));
			Assert.Equal(7, Bar["count"]);
			Assert.Equal(new RGBAColor(1, 0.5, 0, 1), Bar["tint"]);
			Assert.Equal(true, Bar["on"]);
		}

		[Fact]
		public void ReadSkipsUnknownTypesAndWrongComponentCounts()
		{
			// Color and Quaternion need four components and Direction three; each line here gives
			// one too few, and Bogus is no type, so only count is made.
			Read("var,Bogus,x,'1',", "var,Color,tint,'1,0,0',", "var,Direction,dir,'1,0',", "var,Quaternion,rot,'1,0,0',", "var,Integer,count,'2',");

			Assert.Equal(new[] { "count" }, Bar.variables.Keys);
		}

		void Read(params string[] lines)
		{
			// The lines are joined with "\n" into a temp file, which Read then loads.
			Host.Set(TweakBar, "Filename", TempFile(string.Join("\n", lines)));
			Host.Set(TweakBar, "Read", true);
			Host.Frame();
		}

		[Fact]
		public void TransformOutMapsTheBarIntoTheRenderersSpace()
		{
			var events = Host.Create<EventNode>();
			Host.Set(events, "Window Size", new Vector2(800, 600));
			SetIntParam("position", 100, 60);
			SetIntParam("size", 200, 120);
			// The Event node was created after the TweakBar and so evaluates after it in each
			// frame; the second frame lets the TweakBar see the new window size.
			Host.Frame();
			Host.Frame();

			var m = Host.Get<Matrix4x4>(TweakBar, "Transform Out")[0];
			// Worked for 800x600: scale x = 200/800 × 2 = 0.5 and y = 120/600 × 2 = 0.4; the bar's
			// center at 200, 120 pixels maps to 200/400 - 1 = -0.5 and 1 - 120/300 = 0.6.
			Assert.Equal(0.5, m[0, 0], 9);
			Assert.Equal(0.4, m[1, 1], 9);
			Assert.Equal(-0.5, m[3, 0], 9);
			Assert.Equal(0.6, m[3, 1], 9);

			Host.Set(events, "Window Size", new Vector2(400, 300));
			Host.Frame();
			Host.Frame();
			// At 400x300 the same 200-pixel width gives 200/400 × 2 = 1.
			Assert.Equal(1, Host.Get<Matrix4x4>(TweakBar, "Transform Out")[0][0, 0], 9);

			// An iconified bar gives an all-zero matrix.
			SetIntParam("iconified", 1);
			Host.Frame();
			m = Host.Get<Matrix4x4>(TweakBar, "Transform Out")[0];
			for (int i = 0; i < 16; i++)
				Assert.Equal(0, m[i / 4, i % 4]);
		}

		[Fact]
		public void RendersWhileEnabledAndRebuildsTheBarOnANewDevice()
		{
			Add("Toggle on", "Integer count");

			// The panel acts on the values it read when it last drew.
			Bar["on"] = true;
			// While disabled the frame does not draw, so the click finds no row and "on" stays
			// true.
			Host.Set(TweakBar, "Enabled", false);
			Host.Frame();
			ClickRow(0);
			Assert.Equal(true, Bar["on"]);
			Host.Set(TweakBar, "Enabled", true);
			Host.Frame();
			ClickRow(0);
			Assert.Equal(false, Bar["on"]);

			Bar["count"] = 5;
			// On the next frame the host destroys the layer's data for the old device and makes
			// new data for this one; entries, values and clicks must all survive.
			Host.Device = new Device();
			Host.Frame();

			Assert.Equal(false, Bar["on"]);
			Assert.Equal(5, Bar["count"]);
			Assert.Equal(new[] { "on" }, Names("Toggle"));
			Assert.Equal(new[] { "count" }, Names("Integer"));
			ClickRow(0);
			Assert.Equal(true, Bar["on"]);
		}

		static void ClickRow(int row)
		{
			// Unlike EventTests.Mouse, this goes straight to AntTweakBar in pixels, with no
			// mapping from the renderer's space.
			AntTweakBar.TwMouseMotion(30, 16 + 20 + 16 * row + 8);
			AntTweakBar.TwMouseButton(AntTweakBar.TwMouseAction.TW_MOUSE_PRESSED, AntTweakBar.TwMouseButtonID.TW_MOUSE_LEFT);
			AntTweakBar.TwMouseButton(AntTweakBar.TwMouseAction.TW_MOUSE_RELEASED, AntTweakBar.TwMouseButtonID.TW_MOUSE_LEFT);
		}
	}
}
