/*
 * Drives the bar through an Event node's mouse and keyboard pins in a 400x300 window and reads the
 * results back through a GetVariable node linked to the TweakBar's object output and to its name
 * output for each of five types. Each helper sets one Event input and runs one frame, so every
 * press, move or key reaches the bar in a frame of its own. The bar's five entries fill rows 0 to
 * 4 in the order they are added.
 */
using System.Windows.Forms;
using SlimDX;
using VVVV.Nodes;
using VVVV.Utils.IO;
using Xunit;

namespace TweakBarNodes.Tests
{
	public class EventTests : NodeTest
	{
		readonly EventNode events;
		readonly GetVariableNode get;

		public EventTests()
		{
			events = Host.Create<EventNode>();
			Host.Set(events, "Window Size", new Vector2(400, 300));
			get = Host.Create<GetVariableNode>();
			Host.Connect(TweakBar, "Tweakbar Object", get, "Tweakbar Object");
			foreach (var type in new[] { "Button", "Toggle", "Integer", "Double", "String" })
				Host.Connect(TweakBar, type + " Name", get, type + " Name");
			Add("Button go", "Toggle on", "Integer count|step=2", "Double speed|step=0.5", "String text");
		}

		// The mouse over a row of the bar (at 16,16 under a 20-pixel title, 16 pixels a row), in the
		// renderer's -1..1 space of a 400x300 window.
		void Mouse(int row, bool left = false, int wheel = 0)
		{
			// Worked for row 2: y = 16 + 20 + 32 + 8.5 = 76.5 pixels, which maps to 1 - 76.5/150 =
			// 0.49, and x = 30.5 maps to 30.5/200 - 1 = -0.8475.
			double x = 30.5, y = 16 + 20 + 16 * row + 8.5;
			// The y term is flipped because pixel rows grow downward while the renderer's y grows
			// upward.
			Host.Set(events, "Mouse State", new MouseState(x / 200 - 1, 1 - y / 150, left, wheel));
			Host.Frame();
		}

		void Key(Keys key, string chars)
		{
			Host.Set(events, "Keyboard State", new KeyboardState(new[] { key }, chars));
			Host.Frame();
		}

		[Fact]
		public void MouseAndKeyboardReachTheBar()
		{
			Mouse(0, left: true);
			Assert.Equal(new[] { true }, Host.Get<bool>(get, "Button"));

			Mouse(1);
			Mouse(1, left: true);
			Assert.Equal(new[] { true }, Host.Get<bool>(get, "Toggle"));

			TweakBarObject.Variable changed = null;
			Bar.variables["count"].VariableChange += (sender, variable) => changed = variable;
			// The test expects three wheel notches of step 2 from the count's start to give 6, and
			// the change event to hand over the same variable object the bar holds.
			Mouse(2, wheel: 3);
			Assert.Equal(new[] { 6 }, Host.Get<int>(get, "Integer"));
			Assert.Same(Bar.variables["count"], changed);
			// The wheel total goes from 3 to 4 here, and the expected 0.5 is one step of 0.5, so
			// only the change since the last frame counts.
			Mouse(3, wheel: 4);
			Assert.Equal(new[] { 0.5 }, Host.Get<double>(get, "Double"));

			// The pointer moves onto the String row in a frame of its own before any key is sent.
			Mouse(4);
			Key(Keys.H, "h");
			Key(Keys.I, "i");
			Assert.Equal(new[] { "hi" }, Host.Get<string>(get, "String"));
			// Back with no characters is expected to remove the last character.
			Key(Keys.Back, "");
			Assert.Equal(new[] { "h" }, Host.Get<string>(get, "String"));
		}

		[Fact]
		public void DottedLimitsAndStepHoldUnderACommaLocale()
		{
			// Under de-DE a comma is the decimal separator, yet the dotted min and step must still
			// be read as 0.5 and 0.25.
			InCommaLocale(() => {
				Add("Double rate|min=0.5 step=0.25");
				Mouse(5);
				Mouse(5, wheel: 2);
			});
			// Worked: rate starts at its min of 0.5, and two wheel notches of 0.25 give 0.5 + 0.5
			// = 1.0.
			Assert.Equal(1.0, Bar["rate"]);
		}

		[Fact]
		public void AHeldKeyOrButtonIsSentOnce()
		{
			Mouse(1, left: true);
			// A left button held across two frames counts as one click, so the toggle flips once
			// and stays true.
			Mouse(1, left: true);
			Assert.Equal(new[] { true }, Host.Get<bool>(get, "Toggle"));

			Mouse(4);
			Key(Keys.H, "h");
			Key(Keys.H, "h");
			Key(Keys.I, "i");
			Key(Keys.Back, "");
			Key(Keys.Back, "");
			Assert.Equal(new[] { "h" }, Host.Get<string>(get, "String"));

			// Two keys new in one check send one character each.
			Host.Set(events, "Keyboard State", new KeyboardState(new[] { Keys.O, Keys.K }, "ok"));
			Host.Frame();
			Assert.Equal(new[] { "hok" }, Host.Get<string>(get, "String"));
		}
	}
}
