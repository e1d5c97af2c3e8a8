/*
 * Builds one TweakBar with an entry of each type plus an enumeration, then links GetVariable and
 * GetEnum nodes to its object output and to its name outputs. Tests write values through the bar's
 * indexer or a SetVariable node and read the getters after a frame. The getters are created after
 * the TweakBar, and the host evaluates nodes in the order they were created, so each frame they
 * copy outputs the bar has just updated. A SetVariable node made in a test runs after the getters,
 * which is why its tests run a second frame.
 */
using VVVV.Nodes;
using VVVV.Utils.VColor;
using VVVV.Utils.VMath;
using Xunit;

namespace TweakBarNodes.Tests
{
	// GetVariable, GetEnum and SetVariable on a bar with an entry of each type.
	public class VariableTests : NodeTest
	{
		/// <summary>
		/// Enumerations is left out because GetEnum reads that type, not GetVariable.
		/// </summary>
		static readonly string[] Types = { "Button", "Toggle", "Integer", "Double", "String", "Color", "Direction", "Quaternion" };
		readonly GetVariableNode get;
		readonly GetEnumNode getEnum;

		public VariableTests()
		{
			Add("Button go", "Toggle on", "Integer count", "Double speed", "String text", "Color tint",
				"Direction dir", "Quaternion rot", "Enumerations mode|enum='Off,Slow,Fast'");
			get = Host.Create<GetVariableNode>();
			getEnum = Host.Create<GetEnumNode>();
			Host.Connect(TweakBar, "Tweakbar Object", get, "Tweakbar Object");
			Host.Connect(TweakBar, "Tweakbar Object", getEnum, "Tweakbar Object");
			foreach (var type in Types)
				Host.Connect(TweakBar, type + " Name", get, type + " Name");
			Host.Connect(TweakBar, "Enumerations Name", getEnum, "Enumerations Name");
		}

		[Fact]
		public void GetVariableGivesEachTypeByNameAndTheButtonOnce()
		{
			Bar["go"] = true;
			Bar["on"] = true;
			Bar["count"] = 4;
			Bar["speed"] = 1.5;
			Bar["text"] = "hi";
			Bar["tint"] = new RGBAColor(1, 0, 0, 1);
			Bar["dir"] = new Vector3D(1, 0, 0);
			Bar["rot"] = new Vector4D(0, 1, 0, 0);
			Host.Frame();

			Assert.Equal(new[] { true }, Host.Get<bool>(get, "Button"));
			AssertGetVariableGivesTheSetValues();

			// A button reads true for a single frame and false on the next.
			Host.Frame();
			Assert.Equal(new[] { false }, Host.Get<bool>(get, "Button"));
		}

		[Fact]
		public void GetEnumGivesTheChosenLabelAndIndex()
		{
			Bar["mode"] = 2;
			Host.Frame();
			Assert.Equal(new[] { "Fast" }, Host.Get<string>(getEnum, "Name"));
			Assert.Equal(new[] { 2 }, Host.Get<int>(getEnum, "Index"));

			// Index 3 is past the three labels, so the name is empty while the index is passed on
			// as it is.
			Bar["mode"] = 3;
			Host.Frame();
			Assert.Equal(new[] { "" }, Host.Get<string>(getEnum, "Name"));
			Assert.Equal(new[] { 3 }, Host.Get<int>(getEnum, "Index"));
		}

		[Fact]
		public void AnEmptyNameGivesNoSlices()
		{
			// These nodes get no name links, so each name pin keeps the one empty-string slice the
			// host gave it, and no outputs are expected.
			var lone = Host.Create<GetVariableNode>();
			var loneEnum = Host.Create<GetEnumNode>();
			Host.Connect(TweakBar, "Tweakbar Object", lone, "Tweakbar Object");
			Host.Connect(TweakBar, "Tweakbar Object", loneEnum, "Tweakbar Object");
			Host.Frame();

			foreach (var type in Types)
				Assert.Empty(Host.Get<object>(lone, type));
			Assert.Empty(Host.Get<string>(loneEnum, "Name"));
			Assert.Empty(Host.Get<int>(loneEnum, "Index"));
		}

		[Fact]
		public void SetVariableSetsEachTypeByName()
		{
			var set = Host.Create<SetVariableNode>();
			Host.Connect(TweakBar, "Tweakbar Object", set, "Tweakbar Object");
			Set(set, "Toggle", "on", true);
			Set(set, "Integer", "count", 4);
			Set(set, "Double", "speed", 1.5);
			Set(set, "String", "text", "hi");
			Set(set, "Color", "tint", new RGBAColor(1, 0, 0, 1));
			Set(set, "Direction", "dir", new Vector3D(1, 0, 0));
			Set(set, "Quaternion", "rot", new Vector4D(0, 1, 0, 0));
			Host.Frame();
			// The first frame ran GetVariable before SetVariable wrote to the bar; the second
			// frame reads the written values.
			Host.Frame();

			AssertGetVariableGivesTheSetValues();
		}

		[Fact]
		public void SetVariableActsOnlyOnAChangeOfValueOrNameAndOnTheMatchingType()
		{
			var set = Host.Create<SetVariableNode>();
			Host.Connect(TweakBar, "Tweakbar Object", set, "Tweakbar Object");
			// Two names with one input slice, so 7 is used for both; "speed" is a Double and is
			// left at 0.0.
			Host.Set(set, "Integer Name", "speed", "count");
			Host.Set(set, "Integer Input", 7);
			Host.Frame();
			Assert.Equal(7, Bar["count"]);
			Assert.Equal(0.0, Bar["speed"]);

			Bar["count"] = 1;
			// Neither name nor value changed, so SetVariable writes nothing and the bar keeps 1.
			Host.Frame();
			Assert.Equal(1, Bar["count"]);

			// A new name takes the unchanged value too.
			Add("Integer total");
			Host.Set(set, "Integer Name", "total");
			Host.Frame();
			Assert.Equal(7, Bar["total"]);
		}

		void AssertGetVariableGivesTheSetValues()
		{
			Assert.Equal(new[] { true }, Host.Get<bool>(get, "Toggle"));
			Assert.Equal(new[] { 4 }, Host.Get<int>(get, "Integer"));
			Assert.Equal(new[] { 1.5 }, Host.Get<double>(get, "Double"));
			Assert.Equal(new[] { "hi" }, Host.Get<string>(get, "String"));
			Assert.Equal(new[] { new RGBAColor(1, 0, 0, 1) }, Host.Get<RGBAColor>(get, "Color"));
			Assert.Equal(new[] { new Vector3D(1, 0, 0) }, Host.Get<Vector3D>(get, "Direction"));
			Assert.Equal(new[] { new Vector4D(0, 1, 0, 0) }, Host.Get<Vector4D>(get, "Quaternion"));
		}

		void Set(SetVariableNode set, string type, string name, object value)
		{
			// Host.Set marks each pin connected and flags it changed when its slices differ, so
			// SetVariable acts on the next frame.
			Host.Set(set, type + " Name", name);
			Host.Set(set, type + " Input", value);
		}
	}
}
