/*
 * Exposes the native AntTweakBar C API to managed code through P/Invoke declarations, along with
 * the enums and callback delegate types those calls take, and a little process-wide static state
 * shared by the plugin nodes. init must succeed before the other Tw calls are useful, and it
 * records the outcome in initialized. Terminate checks that flag, so shutting down twice, or
 * without a successful start, does not reach the native library. The counters, window size and
 * state block are plain static fields that any caller may read or write.
 */
using System;
using System.Runtime.InteropServices;

namespace VVVV.Nodes
{
    public static class AntTweakBar
    {
        /// <summary>
        /// Set only from the return of TwInit inside init and cleared by Terminate; calling the raw
        /// TwInit or TwTerminate directly does not update it, which leaves it out of step with the
        /// native library.
        /// </summary>
        public static bool initialized;
        /// <summary>
        /// Shared Direct3D9 state block for whichever code draws the bars; nothing in this class
        /// creates or releases it.
        /// </summary>
        public static SlimDX.Direct3D9.StateBlock GStateBlock;


        //AntTweakBar Functions
        [DllImport("AntTweakBar.dll")] public extern static bool TwInit(TwGraphAPI graphAPI, IntPtr device);
        [DllImport("AntTweakBar.dll")] public extern static bool TwTerminate();
        [DllImport("AntTweakBar.dll")] public extern static bool TwDraw();
        [DllImport("AntTweakBar.dll")] public extern static bool TwWindowSize(int width, int height);
        [DllImport("AntTweakBar.dll")] public extern static bool TwSetCurrentWindow(int windowID);
        [DllImport("AntTweakBar.dll")] public extern static int TwGetCurrentWindow();
        [DllImport("AntTweakBar.dll")] public extern static bool TwWindowExists(int windowID);
        /// <summary>
        /// Bar handles are opaque native pointers that every bar-level call below takes; a zero
        /// pointer signals that the native library could not create the bar.
        /// </summary>
        [DllImport("AntTweakBar.dll")] public extern static IntPtr TwNewBar(string name);
        [DllImport("AntTweakBar.dll")] public extern static bool TwDeleteBar(IntPtr bar);
        [DllImport("AntTweakBar.dll")] public extern static bool TwDeleteAllBars();
        [DllImport("AntTweakBar.dll")] public extern static bool TwSetTopBar(IntPtr bar);
        [DllImport("AntTweakBar.dll")] public extern static IntPtr TwGetTopBar();
        [DllImport("AntTweakBar.dll")] public extern static bool TwSetBottomBar(IntPtr bar);
        [DllImport("AntTweakBar.dll")] public extern static IntPtr TwGetBottomBar();
        [DllImport("AntTweakBar.dll")] public extern static IntPtr TwGetBarName(IntPtr bar);
        [DllImport("AntTweakBar.dll")] public extern static int TwGetBarCount();
        [DllImport("AntTweakBar.dll")] public extern static IntPtr TwGetBarByIndex(int barIndex);
        [DllImport("AntTweakBar.dll")] public extern static IntPtr TwGetBarByName(string barName);
        [DllImport("AntTweakBar.dll")] public extern static IntPtr TwRefreshBar(IntPtr bar);
        [DllImport("AntTweakBar.dll")] public extern static bool TwKeyPressed(int key, TwKeyModifier modifiers);
        [DllImport("AntTweakBar.dll")] public extern static bool TwKeyTest(int key, TwKeyModifier modifiers);
        [DllImport("AntTweakBar.dll")] public extern static bool TwMouseButton(TwMouseAction action, TwMouseButtonID button);
        [DllImport("AntTweakBar.dll")] public extern static bool TwMouseMotion(int mouseX, int mouseY);
        [DllImport("AntTweakBar.dll")] public extern static bool TwMouseWheel(int pos);
        /// <summary>
        /// outValueMaxCount is how many values of paramValueType the caller-allocated unmanaged
        /// buffer at outValues can hold; TwSetParam takes the same pairing for its input buffer.
        /// </summary>
        [DllImport("AntTweakBar.dll")] public extern static int TwGetParam(IntPtr bar, string varName, string paramName, TwParamValueType paramValueType, uint outValueMaxCount, IntPtr outValues);
        [DllImport("AntTweakBar.dll")] public extern static int TwSetParam(IntPtr bar, string varName, string paramName, TwParamValueType paramValueType, uint inValueMaxCount, IntPtr inValues);
        /// <summary>
        /// The native library reads var, and for RW also writes it, whenever the bar is drawn or
        /// edited. It must therefore point at memory that stays fixed and alive until the variable
        /// is removed, such as pinned or Marshal-allocated memory.
        /// </summary>
        [DllImport("AntTweakBar.dll")] public extern static bool TwAddVarRW(IntPtr bar, string name, TwType type, IntPtr var, string def);
        [DllImport("AntTweakBar.dll")] public extern static bool TwAddVarRO(IntPtr bar, string name, TwType type, IntPtr var, string def);
        /// <summary>
        /// Callbacks arrive as raw function pointers, typically from
        /// Marshal.GetFunctionPointerForDelegate on the delegate types declared below. The delegate
        /// instance must stay referenced for as long as the variable exists, or the garbage
        /// collector may free the thunk the native side still calls.
        /// </summary>
        [DllImport("AntTweakBar.dll")] public extern static bool TwAddVarCB(IntPtr bar, string name, TwType type, IntPtr setCallback, IntPtr getCallback, IntPtr clientData, string def);
        [DllImport("AntTweakBar.dll")] public extern static bool TwAddButton(IntPtr bar, string name, IntPtr callback, IntPtr clientData, string def);
        [DllImport("AntTweakBar.dll")] public extern static bool TwAddSeparator(IntPtr bar, string name, string def);
        [DllImport("AntTweakBar.dll")] public extern static bool TwRemoveVar(IntPtr bar, string name);
        [DllImport("AntTweakBar.dll")] public extern static bool TwRemoveAllVars(IntPtr bar);
        [DllImport("AntTweakBar.dll")] public extern static int TwDefine(string def);
        /// <summary>
        /// The returned TwType is a newly defined type id that lies outside the named members of
        /// TwType below; it is meant to be passed as the type argument of the TwAddVar calls.
        /// </summary>
        [DllImport("AntTweakBar.dll")] public extern static TwType TwDefineEnum(string name, IntPtr enumValues, uint nbValues);
        [DllImport("AntTweakBar.dll")] public extern static TwType TwDefineEnumFromString(string name, string enumString);
        [DllImport("AntTweakBar.dll")] public extern static IntPtr TwGetLastError();
        [DllImport("AntTweakBar.dll")] public extern static IntPtr TwHandleErrors(IntPtr errorHandler);
        [DllImport("AntTweakBar.dll")] public extern static IntPtr TwCopyCDStringToLibrary(IntPtr destPtr, IntPtr src);
        [DllImport("AntTweakBar.dll")] public extern static bool TwEventWin(IntPtr wnd, int msg, IntPtr wParam, IntPtr lParam);


        /// <summary>
        /// Returns the native result and also stores it, so a failed start leaves initialized false
        /// and makes Terminate a no-op.
        /// </summary>
        public static bool init(TwGraphAPI graphAPI, IntPtr device)
        {
            initialized = TwInit(graphAPI, device);
            return initialized;
        }

        /// <summary>
        /// Guarded by initialized, so repeated calls do nothing; resetting the flag lets init be
        /// called again later.
        /// </summary>
        public static void Terminate()
        {
            if(initialized)
            {
                TwTerminate();
                initialized = false;
            }
        }



        #region AntTweakBar Enums

        /// <summary>
        /// Members after TW_OPENGL count up from 1: TW_DIRECT3D9 is 2, TW_DIRECT3D10 3,
        /// TW_DIRECT3D11 4 and TW_OPENGL_CORE 5. These numbers go straight to TwInit, so reordering
        /// the members would select a different API.
        /// </summary>
        public enum TwGraphAPI
        {
            TW_OPENGL = 1,
            TW_DIRECT3D9,
            TW_DIRECT3D10,
            TW_DIRECT3D11,
            TW_OPENGL_CORE
        };

        /// <summary>
        /// The values occupy separate bits (0x3, 0xC0, 0x100, 0xC00). Combinations can therefore be
        /// built by casting and OR-ing: shift with ctrl gives 0xC3. The enum has no Flags
        /// attribute, so such combined values print as numbers.
        /// </summary>
        public enum TwKeyModifier
        {
            TW_KMOD_NONE = 0x0000,
            TW_KMOD_SHIFT = 0x0003,
            TW_KMOD_CTRL = 0x00c0,
            TW_KMOD_ALT = 0x0100,
            TW_KMOD_META = 0x0c00,
        }

        /// <summary>
        /// The first values match the ASCII control and space codes. From TW_KEY_UP = 273 each
        /// member counts up by one, so TW_KEY_PAGE_DOWN is 281, TW_KEY_F1 282, TW_KEY_F15 296 and
        /// TW_KEY_LAST 297. Inserting a member inside this run shifts every later value away from
        /// what TwKeyPressed receives today.
        /// </summary>
        public enum TwKeySpecial
        {
            TW_KEY_BACKSPACE = 0x08,
            TW_KEY_TAB = 0x09,
            TW_KEY_CLEAR = 0x0C,
            TW_KEY_RETURN = 0x0D,
            TW_KEY_PAUSE = 0x13,
            TW_KEY_ESCAPE = 0x1B,
            TW_KEY_SPACE = 0x20,
            TW_KEY_DELETE = 0x7F,
            TW_KEY_UP = 273, //VK_UP,
            TW_KEY_DOWN, //VK_DOWN,
            TW_KEY_RIGHT, //VK_RIGHT,
            TW_KEY_LEFT, //VK_LEFT,
            TW_KEY_INSERT, //VK_INSERT,
            TW_KEY_HOME, //VK_HOME,
            TW_KEY_END, //VK_END,
            TW_KEY_PAGE_UP, //VK_PRIOR,
            TW_KEY_PAGE_DOWN, //VK_NEXT,
            TW_KEY_F1, TW_KEY_F2, TW_KEY_F3, TW_KEY_F4, TW_KEY_F5, TW_KEY_F6,  //VK_F1, VK_F2, VK_F3, VK_F4, VK_F5, VK_F6,
            TW_KEY_F7, TW_KEY_F8, TW_KEY_F9, TW_KEY_F10, TW_KEY_F11, TW_KEY_F12,  //VK_F7, VK_F8, VK_F9, VK_F10, VK_F11, VK_F12,
            TW_KEY_F13, TW_KEY_F14, TW_KEY_F15,  //VK_F13, VK_F14, VK_F15,
            TW_KEY_LAST,
        }

        public enum TwMouseAction
        {
            TW_MOUSE_RELEASED = 0,
            TW_MOUSE_PRESSED
        }

        /// <summary>
        /// Numbering starts at 1: left is 1, middle 2, right 3.
        /// </summary>
        public enum TwMouseButtonID
        {
            TW_MOUSE_LEFT = 1,  // Mouse left button
            TW_MOUSE_MIDDLE,    // Mouse middle button
            TW_MOUSE_RIGHT  // Mouse right button
        }

        /// <summary>
        /// Tells TwGetParam and TwSetParam how to interpret the value buffer; numbering is implicit
        /// from 0, so INT32 is 0 and CSTRING is 3.
        /// </summary>
        public enum TwParamValueType
        {
            TW_PARAM_INT32,     // Parameters are 32bits integers
            TW_PARAM_FLOAT,     // Parameters are floats
            TW_PARAM_DOUBLE,    // Parameters are double floats
            TW_PARAM_CSTRING    // Parameters are null-terminated strings
        }

        // default value types supported by Tweak Bar
        public enum TwType
        {
            TW_TYPE_UNDEF = 0,
            /// <summary>
            /// Value 1 is skipped, so BOOL8 is 2 and the members after it count up: INT32 is 10,
            /// FLOAT 12, DOUBLE 13, COLOR4F 16 and CDSTRING 17.
            /// </summary>
            TW_TYPE_BOOL8 = 2,
            TW_TYPE_BOOL16,
            TW_TYPE_BOOL32,
            TW_TYPE_CHAR,
            TW_TYPE_INT8,
            TW_TYPE_UINT8,
            TW_TYPE_INT16,
            TW_TYPE_UINT16,
            TW_TYPE_INT32,
            TW_TYPE_UINT32,
            TW_TYPE_FLOAT,
            TW_TYPE_DOUBLE,
            TW_TYPE_COLOR32,  // 32 bits color value
            TW_TYPE_COLOR3F,  // 3 floats RGB color
            TW_TYPE_COLOR4F,  // 4 floats RGBA color
            TW_TYPE_CDSTRING, // Zero terminated C dynamic string (null pointer supported)

            // direction/axis (handled like a 3D vector)
            TW_TYPE_QUAT4F = 19,  // 4 floats w,x,y,z quaternion
            /// <summary>
            /// After the explicit QUAT4F = 19 (18 is skipped), QUAT4D is 20, DIR3F 21 and DIR3D 22;
            /// these ids are passed to the native library as they stand.
            /// </summary>
            TW_TYPE_QUAT4D,   // 4 doubles w,x,y,z quaternion
            TW_TYPE_DIR3F,    // 3 floats x,y,z direction vector, normalized
            TW_TYPE_DIR3D     // 3 doubles x,y,z direction vector, normalized
        }
        #endregion AntTweakBar Enums
        #region AntTweakBar Callbacks

        /// <summary>
        /// StdCall matches how the native library invokes callbacks. value points at the variable's
        /// data in the layout of its TwType, and clientData is the pointer that was given to
        /// TwAddVarCB or TwAddButton.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate void TwGetCallback(IntPtr value, IntPtr clientData);
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate void TwSetCallback(IntPtr value, IntPtr clientData);
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate void TwButtonCallback(IntPtr clientData);

        #endregion AntTweakBar Callbacks


        /// <summary>
        /// Shared counters, window size and a resize flag that nodes exchange through this static
        /// class; the window size defaults to 400 by 300. None of the methods above touch these
        /// fields, and nothing here synchronizes access to them.
        /// </summary>
        public static int CreatedBarCount = 0;
        public static int ConnectedBarCount = 0;
        public static int RenderCounter = 0;
        public static double WindowSizeX = 400.0;
        public static double WindowSizeY = 300.0;
        public static bool IsSizeChanged = false;
    }
}
