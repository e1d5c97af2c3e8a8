/*
 * Feeds pointer and keyboard input from the patch into the AntTweakBar panel on each frame.
 * Evaluate does nothing while AntTweakBar.ConnectedBarCount is zero. Otherwise it first pushes any
 * change in window size, then runs the mouse and keyboard checks for whichever of those pins are
 * connected. Both checks keep the previous frame's state in fields and forward only changes: a new
 * cursor pixel, a left-button press or release, a new wheel value, or keys and characters that
 * were not held last time. Only slice 0 of every input is read.
 */
#region usings
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.Composition;
using VVVV.PluginInterfaces.V1;
using VVVV.PluginInterfaces.V2;
using VVVV.Utils.IO;
using VVVV.Core.Logging;

using SlimDX;
using SlimDX.Direct3D9;
using System.Windows.Forms;
using VVVV.PluginInterfaces.V2.NonAutomatic;
#endregion usings

namespace VVVV.Nodes{
	#region PluginInfo

	// AutoEvaluate makes the host call Evaluate on every frame, even though this node has no
	// outputs to pull on it.
	[PluginInfo(Name = "Event",  
                Category = "AntTweakBar", 
	            Author = "tweakdev", 
	            AutoEvaluate = true)]
	#endregion PluginInfo
	
	//class definition
	public class EventNode : IPluginEvaluate{
        #region fields & pins

		[Input("Mouse State")]
		protected Pin< MouseState > FInMouseState;
				
		[Input("Keyboard State")]
		protected Pin< KeyboardState > FInKeyState;

        /// <summary>
        /// This is the render size in pixels. It sets the panel's window size and also scales the
        /// -1..1 mouse coordinates.
        /// </summary>
        [Input("Window Size")]
        protected IDiffSpread< Vector2 > FInWindowSize;
		
		[Import]
		public ILogger FLogger;
		
		

        /// <summary>
        /// These hold the last cursor position sent to TwMouseMotion, in pixels. A motion event is
        /// sent only when the converted position differs from them.
        /// </summary>
        int mouseX = 0;
        int mouseY = 0;
        /// <summary>
        /// Starts at 9999 so that the first check forwards the wheel value, unless that value
        /// happens to be 9999.
        /// </summary>
        int mouseWheel = 9999;
        /// <summary>
        /// True once a left-button press has been forwarded and its release has not, so each press
        /// and each release is sent exactly once.
        /// </summary>
        bool isMousePressed = false;

        /// <summary>
        /// These hold the characters and key codes from the previous keyboard check; a key counts
        /// as new only if it is absent here. A character sent in this check is added at once, so
        /// that no other new key sends it again. Both lists are rebuilt at the end of
        /// CheckKeyboardState, after the sends, because the send loop must compare against the old
        /// contents.
        /// </summary>
        List<char> pressedChars = new List<char>();
        List<Keys> pressedKeys = new List<Keys>();
        #endregion fields & pins
        
        //called when data for any output pin is requested

        public void Evaluate(int SpreadMax){
            // While no bar is connected, no input is tracked. The fields keep their old values,
            // and later changes are compared against that stale state.
            if (AntTweakBar.ConnectedBarCount > 0) {
                // The stored size is compared as floats but passed to TwWindowSize truncated to
                // int. This node only ever sets IsSizeChanged to true and never clears it.
                if (AntTweakBar.WindowSizeX != FInWindowSize[0].X || AntTweakBar.WindowSizeY != FInWindowSize[0].Y) {
                    AntTweakBar.IsSizeChanged = true;
                    AntTweakBar.TwWindowSize((int)FInWindowSize[0].X, (int)FInWindowSize[0].Y);
                    AntTweakBar.WindowSizeX = FInWindowSize[0].X;
                    AntTweakBar.WindowSizeY = FInWindowSize[0].Y;
                }

                if (FInMouseState.PluginIO.IsConnected) { CheckMouseState(); }
                if (FInKeyState.PluginIO.IsConnected) { CheckKeyboardState(); }
            }
        }

        private void CheckMouseState() {
            // This maps -1..1 to 0..size and flips Y, so that Y = 1 is the top row. For an 800x600
            // window, X = 0 gives (0 + 1) * 400 = 400 and Y = 1 gives (1 - 1) * 300 = 0. The
            // window size is truncated to int before it is halved.
            int newMouseX = (int)(((double)FInMouseState[0].X + 1.0) * ((int)FInWindowSize[0].X * 0.5));
            int newMouseY = (int)((1.0 - (double)FInMouseState[0].Y) * ((int)FInWindowSize[0].Y * 0.5));

            if (this.mouseX != newMouseX || this.mouseY != newMouseY) {
                // TwMouseMotion runs between GStateBlock.Capture and Apply; keep these three calls
                // together and in this order.
                AntTweakBar.GStateBlock.Capture();
                AntTweakBar.TwMouseMotion(newMouseX, newMouseY);
                AntTweakBar.GStateBlock.Apply();
                this.mouseX = newMouseX;
                this.mouseY = newMouseY;
            }

            // Only edges are forwarded: a press when IsLeft turns true and a release when it turns
            // false. No other mouse button is passed on.
            if (!this.isMousePressed && FInMouseState[0].IsLeft) {
                this.isMousePressed = true;
                AntTweakBar.TwMouseButton(AntTweakBar.TwMouseAction.TW_MOUSE_PRESSED, AntTweakBar.TwMouseButtonID.TW_MOUSE_LEFT);
            } else if (this.isMousePressed == true && FInMouseState[0].IsLeft == false) {
                this.isMousePressed = false;
                AntTweakBar.TwMouseButton(AntTweakBar.TwMouseAction.TW_MOUSE_RELEASED, AntTweakBar.TwMouseButtonID.TW_MOUSE_LEFT);
            }

            // The raw wheel value is sent whenever it differs from the last value sent; the
            // difference between them is not sent.
            if (this.mouseWheel != FInMouseState[0].MouseWheel) {
                AntTweakBar.TwMouseWheel(FInMouseState[0].MouseWheel);
                this.mouseWheel = FInMouseState[0].MouseWheel;
            }
        }

        private void CheckKeyboardState() {
            ReadOnlyCollection<Keys> keyCodes = FInKeyState[0].KeyCodes;
            var keyChars = FInKeyState[0].KeyChars;

            // Only one modifier is passed. If several are held, the last matching code in keyCodes
            // wins, so Shift plus Control sends whichever of the two comes later.
            AntTweakBar.TwKeyModifier modifier = AntTweakBar.TwKeyModifier.TW_KMOD_NONE;

            // check if any modifier is pressed
            foreach (Keys key in keyCodes) {
                if (key == Keys.ShiftKey || key == Keys.Shift) {
                    modifier = AntTweakBar.TwKeyModifier.TW_KMOD_SHIFT;
                } else if (key == Keys.ControlKey || key == Keys.Control) {
                    modifier = AntTweakBar.TwKeyModifier.TW_KMOD_CTRL;
                } else if (key == Keys.Alt || key == Keys.Menu) {
                    modifier = AntTweakBar.TwKeyModifier.TW_KMOD_ALT;
                }
            }

            // add pressed keys
            foreach (Keys key in keyCodes) {
                // Only keys not held in the previous check are handled, so holding a key sends it
                // once rather than on every frame. Keys.None is ignored.
                if (key != Keys.None && !pressedKeys.Contains(key)) {

                    int specialKey = -1;
                    // Named keys are mapped by looking up a member name in
                    // AntTweakBar.TwKeySpecial. Each name must exist in that enum, or Enum.Parse
                    // throws.
                    if (key == Keys.Back) specialKey = (int)Enum.Parse(typeof(AntTweakBar.TwKeySpecial), "TW_KEY_BACKSPACE");
                    else if (key == Keys.Tab) specialKey = (int)Enum.Parse(typeof(AntTweakBar.TwKeySpecial), "TW_KEY_TAB");
                    else if (key == Keys.Clear) specialKey = (int)Enum.Parse(typeof(AntTweakBar.TwKeySpecial), "TW_KEY_CLEAR");
                    else if (key == Keys.Return) specialKey = (int)Enum.Parse(typeof(AntTweakBar.TwKeySpecial), "TW_KEY_RETURN");
                    else if (key == Keys.Escape) specialKey = (int)Enum.Parse(typeof(AntTweakBar.TwKeySpecial), "TW_KEY_ESCAPE");
                    else if (key == Keys.Space) specialKey = (int)Enum.Parse(typeof(AntTweakBar.TwKeySpecial), "TW_KEY_SPACE");
                    else if (key == Keys.Delete) specialKey = (int)Enum.Parse(typeof(AntTweakBar.TwKeySpecial), "TW_KEY_DELETE");
                    else if (key == Keys.Up) specialKey = (int)Enum.Parse(typeof(AntTweakBar.TwKeySpecial), "TW_KEY_UP");
                    else if (key == Keys.Down) specialKey = (int)Enum.Parse(typeof(AntTweakBar.TwKeySpecial), "TW_KEY_DOWN");
                    else if (key == Keys.Right) specialKey = (int)Enum.Parse(typeof(AntTweakBar.TwKeySpecial), "TW_KEY_RIGHT");
                    else if (key == Keys.Left) specialKey = (int)Enum.Parse(typeof(AntTweakBar.TwKeySpecial), "TW_KEY_LEFT");
                    else if (key == Keys.Insert) specialKey = (int)Enum.Parse(typeof(AntTweakBar.TwKeySpecial), "TW_KEY_INSERT");
                    else if (key == Keys.Home) specialKey = (int)Enum.Parse(typeof(AntTweakBar.TwKeySpecial), "TW_KEY_HOME");
                    else if (key == Keys.End) specialKey = (int)Enum.Parse(typeof(AntTweakBar.TwKeySpecial), "TW_KEY_END");
                    else if (key == Keys.Prior) specialKey = (int)Enum.Parse(typeof(AntTweakBar.TwKeySpecial), "TW_KEY_PAGE_UP");
                    else if (key == Keys.Next) specialKey = (int)Enum.Parse(typeof(AntTweakBar.TwKeySpecial), "TW_KEY_PAGE_DOWN");
                    else if (key == Keys.F1) specialKey = (int)Enum.Parse(typeof(AntTweakBar.TwKeySpecial), "TW_KEY_F1");
                    else if (key == Keys.F2) specialKey = (int)Enum.Parse(typeof(AntTweakBar.TwKeySpecial), "TW_KEY_F2");
                    else if (key == Keys.F3) specialKey = (int)Enum.Parse(typeof(AntTweakBar.TwKeySpecial), "TW_KEY_F3");
                    else if (key == Keys.F4) specialKey = (int)Enum.Parse(typeof(AntTweakBar.TwKeySpecial), "TW_KEY_F4");
                    else if (key == Keys.F5) specialKey = (int)Enum.Parse(typeof(AntTweakBar.TwKeySpecial), "TW_KEY_F5");
                    else if (key == Keys.F6) specialKey = (int)Enum.Parse(typeof(AntTweakBar.TwKeySpecial), "TW_KEY_F6");
                    else if (key == Keys.F7) specialKey = (int)Enum.Parse(typeof(AntTweakBar.TwKeySpecial), "TW_KEY_F7");
                    else if (key == Keys.F8) specialKey = (int)Enum.Parse(typeof(AntTweakBar.TwKeySpecial), "TW_KEY_F8");
                    else if (key == Keys.F9) specialKey = (int)Enum.Parse(typeof(AntTweakBar.TwKeySpecial), "TW_KEY_F9");
                    else if (key == Keys.F10) specialKey = (int)Enum.Parse(typeof(AntTweakBar.TwKeySpecial), "TW_KEY_F10");
                    else if (key == Keys.F11) specialKey = (int)Enum.Parse(typeof(AntTweakBar.TwKeySpecial), "TW_KEY_F11");
                    else if (key == Keys.F12) specialKey = (int)Enum.Parse(typeof(AntTweakBar.TwKeySpecial), "TW_KEY_F12");
                    else if (key == Keys.F13) specialKey = (int)Enum.Parse(typeof(AntTweakBar.TwKeySpecial), "TW_KEY_F13");
                    else if (key == Keys.F14) specialKey = (int)Enum.Parse(typeof(AntTweakBar.TwKeySpecial), "TW_KEY_F14");
                    else if (key == Keys.F15) specialKey = (int)Enum.Parse(typeof(AntTweakBar.TwKeySpecial), "TW_KEY_F15");

                    // special key check
                    if (specialKey == -1) {
                        // Any other new key sends a character instead: the first entry of keyChars
                        // that was not held in the previous check nor sent for another key in this
                        // one. If there is no such character, as with a lone Shift press, nothing
                        // is sent.
                        foreach (char ch in keyChars) {
                            if (!pressedChars.Contains(ch)) { specialKey = Convert.ToInt32(ch); pressedChars.Add(ch); break; }
                        }
                    }

                    if (specialKey != -1) AntTweakBar.TwKeyPressed(specialKey, modifier);
                }
            }

            // update pressedChars
            pressedChars.Clear();
            foreach (char ch in keyChars) {
                pressedChars.Add(ch);
            }

            // update pressedKeys
            pressedKeys.Clear();
            foreach (Keys key in keyCodes) {
                if (key != Keys.None) pressedKeys.Add(key);
            }
        }
	}
}
