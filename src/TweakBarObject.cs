/*
 * Wraps one AntTweakBar bar and the variables, separators and buttons on it, keyed by name in a
 * single dictionary. NewBar must run before any Add method, because each entry captures the bar
 * handle current at its creation. Each Add method rejects a duplicate name, then builds a typed
 * Variable subclass whose constructor formats a definition string and registers native get/set
 * callbacks. The library then pulls values through the get callback and pushes user edits through
 * the set callback, which updates TypedValue and raises VariableChange. The indexer reads and
 * writes those managed values, and clean disposes every stored entry before deleting the bar.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

using VVVV.PluginInterfaces.V1;
using VVVV.PluginInterfaces.V2;
using VVVV.Utils.VColor;
using VVVV.Utils.VMath;

using System.Runtime.InteropServices;
using System.ComponentModel.Composition;

namespace VVVV.Nodes
{
    public class TweakBarObject
    {

        /// <summary>
        /// Holds every named entry on the bar; variables, buttons and named separators share this
        /// one key space, so a button and a variable cannot both use the same name.
        /// </summary>
        public Dictionary<string, Variable> variables = new Dictionary<string, Variable>();
        /// <summary>
        /// Native bar handle; IntPtr.Zero means no bar exists, either before NewBar or after clean.
        /// </summary>
        public IntPtr Bar { get; private set; }
        private string _Label;
        public string Label { get { return _Label; } set { _Label = value; } }

        public TweakBarObject()
        {

        }

        /// <summary>
        /// Calling clean twice is harmless: the second call finds an empty dictionary and a zero
        /// handle. Unnamed separators are never stored here, so they go away only with the bar
        /// itself.
        /// </summary>
        public void clean()
        {
            // Dispose variables and buttons while their bar still exists
            foreach (Variable variable in variables.Values) variable.Dispose();
            // Delete tweak bar
            if (Bar != IntPtr.Zero)
            {
                // Deleting the bar only after the loop matters because each Variable.Dispose calls
                // TwRemoveVar with this same handle, which must still be valid.
                AntTweakBar.TwDeleteBar(Bar);
                // Zeroing the handle lets a later clean skip the delete; it does not change the
                // handle already copied into any Variable.
                Bar = IntPtr.Zero;
            }
            // Clear variables and buttons
            variables.Clear();
        }

        /// <summary>
        /// Replaces the stored handle without deleting an existing bar; variables added earlier
        /// keep the handle they were built with, while later Add calls use the new one.
        /// </summary>
        public void NewBar(string name)
        {
            Bar = AntTweakBar.TwNewBar(name);
        }

        // --- Variable Creation ---

        public IntegerVariable AddInteger(
                                string name,
                                string label,
                                string group,
                                int minValue,
                                int maxValue,
                                int defaultValue,
                                int step = 1,
                                string help = "",
                                string param = ""
        )
        {
            // The name check runs before construction, so a duplicate throws before any native
            // registration or GCHandle allocation happens. A null name makes ContainsKey throw
            // ArgumentNullException instead.
            if (variables.ContainsKey(name)) throw new ArgumentException("Variable name already defined.");
            IntegerVariable newIntegerVariable = new IntegerVariable(
                                                        Bar,
                                                        name,
                                                        label,
                                                        group,
                                                        minValue,
                                                        maxValue,
                                                        defaultValue,
                                                        step,
                                                        help,
                                                        param
                                                    );
            // Storing the entry is what makes it reachable for clean, RemoveVariable and the
            // indexer; its delegates stay alive as long as this dictionary references it.
            variables.Add(name, newIntegerVariable);

            return newIntegerVariable;
        }

        /// <summary>
        /// Same flow as AddInteger; precision is passed to the definition string, and the step
        /// default of 0.1 is formatted with invariant culture by the DoubleVariable constructor.
        /// </summary>
        public DoubleVariable AddDouble(
                                string name,
                                string label,
                                string group,
                                double minValue,
                                double maxValue,
                                double defaultValue,
                                double step = 0.1,
                                int precision = 2,
                                string help = "",
                                string param = ""
        )
        {
            if (variables.ContainsKey(name)) throw new ArgumentException("Variable name already defined.");
            DoubleVariable newDoubleVariable = new DoubleVariable(
                                                    Bar,
                                                    name,
                                                    label,
                                                    group,
                                                    minValue,
                                                    maxValue,
                                                    defaultValue,
                                                    step,
                                                    precision,
                                                    help,
                                                    param
                                                );
            variables.Add(name, newDoubleVariable);

            return newDoubleVariable;
        }

        /// <summary>
        /// Unlike AddInteger and AddDouble, this and the following Add methods return nothing, so
        /// callers reach the created entry only through the indexer or the public dictionary.
        /// </summary>
        public void AddBoolean(   string name,
                                string label,
                                string group,
                                string trueLabel,
                                string falseLabel,
                                bool defaultValue,
                                string help = "",
                                string param = ""
        )
        {
            if (variables.ContainsKey(name)) throw new ArgumentException("Variable name already defined.");
            BooleanVariable newBooleanVariable = new BooleanVariable(
                                                        Bar,
                                                        name,
                                                        label,
                                                        group,
                                                        trueLabel,
                                                        falseLabel,
                                                        defaultValue,
                                                        help,
                                                        param
                                                    );
            variables.Add(name, newBooleanVariable);
        }

        /// <summary>
        /// The initial text becomes TypedValue; later edits from the bar replace it through the
        /// CDSTRING set callback.
        /// </summary>
        public void AddString(    string name,
                                string label,
                                string group,
                                string defaultValue,
                                string help = "",
                                string param = ""
        )
        {
            if (variables.ContainsKey(name)) throw new ArgumentException("Variable name already defined.");
            StringVariable newStringVariable = new StringVariable(
                                                        Bar,
                                                        name,
                                                        label,
                                                        group,
                                                        defaultValue,
                                                        help,
                                                        param
                                                    );
            variables.Add(name, newStringVariable);
        }

        /// <summary>
        /// The default Vector3D is exchanged with the bar as three doubles, x, y, z in that order.
        /// </summary>
        public void AddDirection(    string name,
                                string label,
                                string group,
                                Vector3D defaultValue,
                                string help = "",
                                string param = ""
        )
        {
            if (variables.ContainsKey(name)) throw new ArgumentException("Variable name already defined.");
            DirectionVariable newDirectionVariable = new DirectionVariable(
                                                        Bar,
                                                        name,
                                                        label,
                                                        group,
                                                        defaultValue,
                                                        help,
                                                        param
                                                    );
            variables.Add(name, newDirectionVariable);
        }

        /// <summary>
        /// The default Vector4D is exchanged with the bar as four doubles in x, y, z, w order.
        /// </summary>
        public void AddQuaternion(string name,
                                string label,
                                string group,
                                Vector4D defaultValue,
                                string help = "",
                                string param = ""
        )
        {
            if (variables.ContainsKey(name)) throw new ArgumentException("Variable name already defined.");
            QuaternionVariable newQuaternionVariable = new QuaternionVariable(
                                                        Bar,
                                                        name,
                                                        label,
                                                        group,
                                                        defaultValue,
                                                        help,
                                                        param
                                                    );
            variables.Add(name, newQuaternionVariable);
        }

        /// <summary>
        /// The default RGBAColor is exchanged with the bar as four floats, so its double channels
        /// are narrowed on every read by the bar.
        /// </summary>
        public void AddColor(string name,
                                string label,
                                string group,
                                RGBAColor defaultValue,
                                string help = "",
                                string param = ""
        )
        {
            if (variables.ContainsKey(name)) throw new ArgumentException("Variable name already defined.");
            ColorVariable newColorVariable = new ColorVariable(
                                                        Bar,
                                                        name,
                                                        label,
                                                        group,
                                                        defaultValue,
                                                        help,
                                                        param
                                                    );
            variables.Add(name, newColorVariable);
        }

        /// <summary>
        /// Separators carry no label and no value; only a group and optional help go into their
        /// definition.
        /// </summary>
        public void AddSeparator(string name, string group, string help = "", string param = "")
        {
            if (variables.ContainsKey(name)) throw new ArgumentException("Variable name already defined.");
            SeparatorVariable newSeparatorVariable = new SeparatorVariable(
                                                        Bar,
                                                        name,
                                                        group,
                                                        help,
                                                        param
                                                    );
            // A separator with an empty name is still added to the bar but not to the dictionary,
            // so several unnamed separators can coexist; such a separator cannot be removed by
            // name and is not disposed by clean.
            if (name != string.Empty)
                variables.Add(name, newSeparatorVariable);
        }

        /// <summary>
        /// The optional action is wired to the button's Clicked event; returning the button lets
        /// callers subscribe more handlers later.
        /// </summary>
        public ButtonVariable AddButton(   string name,
                                        string label,
                                        string group,
                                        Action<ButtonVariable> action = null,
                                        string help = "",
                                        string param = ""
        )
        {
            if (variables.ContainsKey(name)) throw new ArgumentException("Variable name already defined.");
            ButtonVariable newButton = new ButtonVariable(
                                                        Bar,
                                                        name,
                                                        label,
                                                        group,
                                                        action,
                                                        help,
                                                        param
                                                    );
            variables.Add(name, newButton);
            return newButton;
        }

        /// <summary>
        /// enumString is a comma-separated label list such as "Low,Mid,High", and defaultValue
        /// selects an entry by its integer value.
        /// </summary>
        public void AddEnumerations(  string name,
                                        string label,
                                        string group,
                                        string enumString,
                                        int defaultValue,
                                        string help = "",
                                        string param = ""
        )
        {
            if (variables.ContainsKey(name)) throw new ArgumentException("Variable name already defined.");
            EnumerationsVariable enumerationsVariable = new EnumerationsVariable(
                                                            Bar,
                                                            name,
                                                            label,
                                                            group,
                                                            enumString,
                                                            defaultValue,
                                                            help,
                                                            param
                                                        );
            variables.Add(name, enumerationsVariable);
        }

        /// <summary>
        /// True for any stored entry, whether it is a value variable, a button or a named
        /// separator.
        /// </summary>
        public bool HasVariable(string name)
        {
            return variables.ContainsKey(name);
        }

        /// <summary>
        /// Throws for unknown names, including empty-named separators, which are never stored.
        /// </summary>
        public void RemoveVariable(string name)
        {
            if (!variables.ContainsKey(name)) throw new ArgumentException("No such variable or button or separator.");
            // Dispose comes first because it removes the item from the native bar; the dictionary
            // entry is dropped only after that succeeds.
            variables[name].Dispose();
            variables.Remove(name);
        }


        /// <summary>
        /// Gives untyped access to an entry's managed value. Writing here changes only TypedValue
        /// and does not raise VariableChange; the bar picks up the new value the next time it calls
        /// the get callback.
        /// </summary>
        public object this[string name]
        {
            get
            {
                if (!variables.ContainsKey(name)) throw new ArgumentException("No such variable.");
                return variables[name].Value;
            }
            set
            {
                if (!variables.ContainsKey(name)) throw new ArgumentException("No such variable.");
                // The setter in Variable<T> casts with (T)value, so the boxed type must match
                // exactly: assigning a boxed double 1.0 to an integer variable throws
                // InvalidCastException, as does null for value types.
                variables[name].Value = value;
            }
        }

        // --- Variable Class ---

        public abstract class Variable : EventArgs, IDisposable
        {
            // Read-only access to the protected fields
            public string Name { get { return name; } }
            /// <summary>
            /// Category recorded at construction; each subclass passes its own fixed TypeEnum
            /// member to the base constructor.
            /// </summary>
            public TypeEnum Type { get { return type; } }
            public IntPtr BarHandle { get { return bar; } }
            public string Param { get { return param; } }

            // Protected fields
            protected readonly IntPtr bar;
            protected readonly TypeEnum type;
            protected readonly string name;
            protected readonly string param;

            // The callback functions and pointer-related variables
            protected AntTweakBar.TwGetCallback getCallback;
            /// <summary>
            /// Native-callable pointer for getCallback; subclasses pass it to TwAddVarCB, and it
            /// remains callable only while getCallback is reachable, which this field guarantees
            /// for the object's lifetime.
            /// </summary>
            protected IntPtr getCallbackPtr;
            /// <summary>
            /// Handle allocated around the pointer value and released in Dispose(true) when still
            /// allocated.
            /// </summary>
            GCHandle gchGetCallbackPtr;

            protected AntTweakBar.TwSetCallback setCallback;
            protected IntPtr setCallbackPtr;
            GCHandle gchSetCallbackPtr;

            // The actual implementation of the callback. These must be overridden in the actual variable types.
            protected abstract void SetCallbackInternal(IntPtr value, IntPtr clientData);
            /// <summary>
            /// Subclasses implement these two methods to copy between TypedValue and the native
            /// buffer at value, whose layout is fixed by the TwType they register.
            /// </summary>
            protected abstract void GetCallbackInternal(IntPtr value, IntPtr clientData);

            // A callback wrapper that monitors whether a change is made
            private void ShadowSetCallback(IntPtr value, IntPtr clientData)
            {
                // The value is stored first so that VariableChange handlers already see the
                // updated TypedValue.
                SetCallback(value, clientData);

                if (VariableChange != null)
                {
                    // The variable is both sender and event data, which is why Variable derives
                    // from EventArgs; this fires only for edits coming from the bar, never for
                    // writes through Value.
                    VariableChange(this, this);
                }
            }

            // A hook to the actual implementation of the callback
            protected void SetCallback(IntPtr value, IntPtr clientData)
            {
                SetCallbackInternal(value, clientData);
            }

            protected void GetCallback(IntPtr value, IntPtr clientData)
            {
                GetCallbackInternal(value, clientData);
            }

            /// <summary>
            /// Runs before the subclass constructor body, so setCallbackPtr and getCallbackPtr
            /// already exist when the subclass registers them with TwAddVarCB.
            /// </summary>
            public Variable(IntPtr bar, TypeEnum type, string name, string param)
            {
                this.bar = bar;
                this.type = type;
                this.name = name;
                this.param = param;

                // The library's set path is bound to ShadowSetCallback rather than SetCallback so
                // that every user edit also raises VariableChange.
                getCallback = new AntTweakBar.TwGetCallback(GetCallback);
                setCallback = new AntTweakBar.TwSetCallback(ShadowSetCallback);
                // These delegates are kept in fields because a pointer from
                // GetFunctionPointerForDelegate stays valid only while its delegate is not
                // collected.
                getCallbackPtr = Marshal.GetFunctionPointerForDelegate(getCallback);
                gchGetCallbackPtr = GCHandle.Alloc(getCallbackPtr);
                setCallbackPtr = Marshal.GetFunctionPointerForDelegate(setCallback);
                gchSetCallbackPtr = GCHandle.Alloc(setCallbackPtr);
            }

            /// <summary>
            /// Base default returns null and ignores writes; Variable&lt;T&gt; overrides both to
            /// use TypedValue.
            /// </summary>
            public virtual object Value
            {
                get { return null; }
                set { }
            }

            // onVariableChange event
            public event EventHandler<Variable> VariableChange;

            #region IDisposable Members
            /// <summary>
            /// Finalization calls Dispose(false), which does nothing, so the native item and
            /// handles are released only by an explicit Dispose, as clean and RemoveVariable do.
            /// </summary>
            ~Variable()
            {
                Dispose(false);
            }

            /// <summary>
            /// SuppressFinalize skips the finalizer once resources are released, since it would
            /// have no work left.
            /// </summary>
            public void Dispose()
            {
                Dispose(true);
                GC.SuppressFinalize(this);
            }

            protected virtual void Dispose(bool disposing)
            {
                if (disposing)
                {
                    // Removes the item by name from the bar it was created on; buttons and
                    // separators rely on this same call through the base implementation.
                    AntTweakBar.TwRemoveVar(bar, name);
                    // IsAllocated guards make repeated Dispose calls skip the Free on handles
                    // already released.
                    if (gchGetCallbackPtr.IsAllocated) gchGetCallbackPtr.Free();
                    if (gchSetCallbackPtr.IsAllocated) gchSetCallbackPtr.Free();
                }
            }
            #endregion
        }

        /// <summary>
        /// Adds a typed store so each subclass's callbacks work on a concrete T while users still
        /// get a boxed Value.
        /// </summary>
        public abstract class Variable<T> : Variable
        {
            public Variable(IntPtr bar, TypeEnum type, string name, string param) : base(bar, type, name, param)
            {

            }

            // Actual variable container
            public T TypedValue { get; set; }

            // The basic property interface for users
            public override object Value
            {
                get { return TypedValue; }
                // Unboxing cast; a mismatched boxed type throws InvalidCastException, and null
                // throws for value-type T.
                set { TypedValue = (T)value; }
            }
        }

        // --- Variable Types ---

        public class IntegerVariable : Variable<Int32>
        {
            /// <summary>
            /// Registers a 32-bit integer slider whose limits and step are written into the
            /// definition string.
            /// </summary>
            public IntegerVariable(
                                    IntPtr bar,
                                    string name,
                                    string label,
                                    string group,
                                    int minValue,
                                    int maxValue,
                                    int defaultValue,
                                    int step,
                                    string help,
                                    string param
                                )
                : base(bar, TypeEnum.Integer, name, param)
            {
                // Set container with default value
                TypedValue = defaultValue;

                // For minValue 0, maxValue 10, step 1, label "Count", group "Main" and no help,
                // this yields: min=0 max=10 step=1 label='Count' group='Main'. Empty or null help
                // omits the help field entirely.
                string definition;
                // Define TypeDef.
                if ((help == "") || (help == null))
                {
                    definition = string.Format("min={0} max={1} step={2} label='{3}' group='{4}'",
                                                minValue,
                                                maxValue,
                                                step,
                                                label,
                                                group);
                }
                else
                {
                    definition = string.Format("min={0} max={1} step={2} label='{3}' group='{4}' help='{5}'",
                                                minValue,
                                                maxValue,
                                                step,
                                                label,
                                                group,
                                                help);
                }

                // Add readwrite variable to TweakBar
                AntTweakBar.TwAddVarCB(
                                        bar,
                                        name,
                                        AntTweakBar.TwType.TW_TYPE_INT32,
                                        setCallbackPtr,
                                        getCallbackPtr,
                                        IntPtr.Zero,
                                        definition
                                    );
            }

            // Actual implementation of the callback
            protected override void SetCallbackInternal(IntPtr value, IntPtr clientData)
            {
                // The library passes a pointer to a 4-byte int holding the new value chosen by the
                // user.
                TypedValue = Marshal.ReadInt32(value);
            }

            // Actual implementation of the callback
            protected override void GetCallbackInternal(IntPtr value, IntPtr clientData)
            {
                // Writes the current value into the library's 4-byte buffer when the bar needs it
                // for display.
                Marshal.WriteInt32(value, TypedValue);
            }
        }

        public class DoubleVariable : Variable<Double>
        {
            /// <summary>
            /// Registers a double-precision slider; precision sets the number of decimals shown.
            /// </summary>
            public DoubleVariable(
                                    IntPtr bar,
                                    string name,
                                    string label,
                                    string group,
                                    double minValue,
                                    double maxValue,
                                    double defaultValue,
                                    double step,
                                    int precision,
                                    string help,
                                    string param
                                )
                : base(bar, TypeEnum.Double, name, param)
            {

                TypedValue = defaultValue;

                string definition;

                if ((help == "") || (help == null))
                {
                    // Invariant culture keeps a dot decimal separator: a step of 0.1 is always
                    // written as step=0.1, never step=0,1, which the definition parser would not
                    // read as intended.
                    definition = string.Format(CultureInfo.InvariantCulture, "min={0} max={1} step={2} precision={3} label='{4}' group='{5}'",
                                                minValue,
                                                maxValue,
                                                step,
                                                precision,
                                                label,
                                                group);
                }
                else
                {
                    definition = string.Format(CultureInfo.InvariantCulture, "min={0} max={1} step={2} precision={3} label='{4}' group='{5}' help='{6}'",
                                                minValue,
                                                maxValue,
                                                step,
                                                precision,
                                                label,
                                                group,
                                                help);
                }

                AntTweakBar.TwAddVarCB(
                                        bar,
                                        name,
                                        AntTweakBar.TwType.TW_TYPE_DOUBLE,
                                        setCallbackPtr,
                                        getCallbackPtr,
                                        IntPtr.Zero,
                                        definition
                                    );
            }

            protected override void SetCallbackInternal(IntPtr value, IntPtr clientData)
            {
                // A one-element array lets Marshal.Copy move exactly one 8-byte double from native
                // memory.
                double[] valueArray = new double[1];
                Marshal.Copy(value, valueArray, 0, 1);
                TypedValue = valueArray[0];
            }

            protected override void GetCallbackInternal(IntPtr value, IntPtr clientData)
            {
                // The reverse of the set path: the one managed double is copied into the library's
                // 8-byte buffer.
                double[] valueArray = new double[1];
                valueArray[0] = TypedValue;
                Marshal.Copy(valueArray, 0, value, 1);
            }
        }

        class BooleanVariable : Variable<Boolean>
        {
            /// <summary>
            /// Registers a toggle; trueLabel and falseLabel are inserted without quotes, so each is
            /// read as a single token by the definition parser.
            /// </summary>
            public BooleanVariable(
                                    IntPtr bar,
                                    string name,
                                    string label,
                                    string group,
                                    string trueLabel,
                                    string falseLabel,
                                    bool defaultValue,
                                    string help,
                                    string param
                                )
                : base(bar, TypeEnum.Toggle, name, param)
            {

                TypedValue = defaultValue;

                // Type definition
                string definition;
                if ((help == "") || (help == null))
                {
                    definition = string.Format("true={0} false={1} label='{2}' group='{3}'",
                                                trueLabel,
                                                falseLabel,
                                                label,
                                                group);
                }
                else
                {
                    definition = string.Format("true={0} false={1} label='{2}' group='{3}' help='{4}'",
                                                trueLabel,
                                                falseLabel,
                                                label,
                                                group,
                                                help);
                }
                AntTweakBar.TwAddVarCB(
                                        bar,
                                        name,
                                        AntTweakBar.TwType.TW_TYPE_BOOL32,
                                        setCallbackPtr,
                                        getCallbackPtr,
                                        IntPtr.Zero,
                                        definition
                                    );
            }

            protected override void SetCallbackInternal(IntPtr value, IntPtr clientData)
            {
                // BOOL32 values arrive as a 4-byte int; any nonzero value counts as true.
                TypedValue = (Marshal.ReadInt32(value) != 0);
            }

            protected override void GetCallbackInternal(IntPtr value, IntPtr clientData)
            {
                // Writes exactly 1 or 0 so the library sees a canonical BOOL32.
                int returnValue = (TypedValue == true) ? 1 : 0;
                Marshal.WriteInt32(value, returnValue);
            }
        }

        class StringVariable : Variable<string>
        {
            /// <summary>
            /// Registers an editable text field using the library's dynamically sized C string
            /// type.
            /// </summary>
            public StringVariable(
                                    IntPtr bar,
                                    string name,
                                    string label,
                                    string group,
                                    string defaultValue,
                                    string help,
                                    string param
                                )
                : base(bar, TypeEnum.String, name, param)
            {

                TypedValue = defaultValue;

                // Type definition
                string definition;
                if ((help == "") || (help == null))
                    definition = string.Format("label='{0}' group='{1}'",
                                                               label,
                                                               group);
                else
                    definition = string.Format("label='{0}' group='{1}' help='{2}'",
                                                               label,
                                                               group,
                                                               help);

                AntTweakBar.TwAddVarCB(
                                        bar,
                                        name,
                                        AntTweakBar.TwType.TW_TYPE_CDSTRING,
                                        setCallbackPtr,
                                        getCallbackPtr,
                                        IntPtr.Zero,
                                        definition
                                    );
            }

            protected override void SetCallbackInternal(IntPtr value, IntPtr clientData)
            {
                // For CDSTRING the buffer holds a char* rather than the characters, so the pointer
                // is read first and then decoded as ANSI text.
                TypedValue = Marshal.PtrToStringAnsi(Marshal.ReadIntPtr(value));
            }

            protected override void GetCallbackInternal(IntPtr value, IntPtr clientData)
            {
                // Workaround because AntTweakBar uses reference (String) whithout Marshaling.
                // You have to free unmanaged string manually.
                IntPtr str;
                // The managed string is copied into an unmanaged ANSI buffer owned here;
                // TwCopyCDStringToLibrary then copies it into storage the library manages, so the
                // temporary buffer can be freed at once.
                str = Marshal.StringToHGlobalAnsi(TypedValue);
                AntTweakBar.TwCopyCDStringToLibrary(value, str);
                Marshal.FreeHGlobal(str);
            }


        }

        class DirectionVariable : Variable<Vector3D>
        {
            /// <summary>
            /// Registers a 3D direction arrow widget backed by a Vector3D.
            /// </summary>
            public DirectionVariable(
                                    IntPtr bar,
                                    string name,
                                    string label,
                                    string group,
                                    Vector3D defaultValue,
                                    string help,
                                    string param
                                )
                : base(bar, TypeEnum.Direction, name, param)
            {

                TypedValue = defaultValue;

                // Type definition
                string definition;
                if ((help == "") || (help == null))
                    definition = string.Format("label='{0}' group='{1}'",
                                                               label,
                                                               group);
                else
                    definition = string.Format("label='{0}' group='{1}' help='{2}'",
                                                               label,
                                                               group,
                                                               help);

                AntTweakBar.TwAddVarCB(
                                        bar,
                                        name,
                                        AntTweakBar.TwType.TW_TYPE_DIR3D,
                                        setCallbackPtr,
                                        getCallbackPtr,
                                        IntPtr.Zero,
                                        definition
                                    );
            }

            protected override void SetCallbackInternal(IntPtr value, IntPtr clientData)
            {
                // DIR3D data is three consecutive doubles; the three values are copied into the
                // array and rebuilt as x, y, z.
                double[] valueArray = new double[3];
                Marshal.Copy(value, valueArray, 0, 3);
                TypedValue = new Vector3D(valueArray[0], valueArray[1], valueArray[2]);
            }

            protected override void GetCallbackInternal(IntPtr value, IntPtr clientData)
            {
                // Components are written back in the same x, y, z order the set callback reads
                // them.
                double[] valueArray = new double[3];
                valueArray[0] = TypedValue.x;
                valueArray[1] = TypedValue.y;
                valueArray[2] = TypedValue.z;
                Marshal.Copy(valueArray, 0, value, 3);
            }
        }

        class QuaternionVariable : Variable<Vector4D>
        {
            /// <summary>
            /// Registers a rotation widget backed by a Vector4D used as a quaternion.
            /// </summary>
            public QuaternionVariable(
                                    IntPtr bar,
                                    string name,
                                    string label,
                                    string group,
                                    Vector4D defaultValue,
                                    string help,
                                    string param
                                )
                : base(bar, TypeEnum.Quaternion, name, param)
            {

                TypedValue = defaultValue;
                // Type definition
                string definition;
                if ((help == "") || (help == null))
                    definition = string.Format("label='{0}' group='{1}'",
                                                               label,
                                                               group);
                else
                    definition = string.Format("label='{0}' group='{1}' help='{2}'",
                                                               label,
                                                               group,
                                                               help);

                AntTweakBar.TwAddVarCB(
                                        bar,
                                        name,
                                        AntTweakBar.TwType.TW_TYPE_QUAT4D,
                                        setCallbackPtr,
                                        getCallbackPtr,
                                        IntPtr.Zero,
                                        definition
                                    );
            }

            protected override void SetCallbackInternal(IntPtr value, IntPtr clientData)
            {
                // QUAT4D data is four consecutive doubles, mapped in order to x, y, z, w.
                double[] valueArray = new double[4];
                Marshal.Copy(value, valueArray, 0, 4);
                TypedValue = new Vector4D(valueArray[0], valueArray[1], valueArray[2], valueArray[3]);
            }

            protected override void GetCallbackInternal(IntPtr value, IntPtr clientData)
            {
                double[] valueArray = new double[4];
                valueArray[0] = TypedValue.x;
                valueArray[1] = TypedValue.y;
                valueArray[2] = TypedValue.z;
                valueArray[3] = TypedValue.w;
                Marshal.Copy(valueArray, 0, value, 4);
            }
        }

        public class ColorVariable : Variable<RGBAColor>
        {
            /// <summary>
            /// Registers a color picker with alpha, backed by an RGBAColor.
            /// </summary>
            public ColorVariable(
                                    IntPtr bar,
                                    string name,
                                    string label,
                                    string group,
                                    RGBAColor defaultValue,
                                    string help,
                                    string param
                                )
                : base(bar, TypeEnum.Color, name, param)
            {

                TypedValue = defaultValue;
                // Type definition
                string definition;
                if ((help == "") || (help == null))
                    definition = string.Format("label='{0}' group='{1}'",
                                                               label,
                                                               group);
                else
                    definition = string.Format("label='{0}' group='{1}' help='{2}'",
                                                               label,
                                                               group,
                                                               help);

                AntTweakBar.TwAddVarCB(
                                        bar,
                                        name,
                                        AntTweakBar.TwType.TW_TYPE_COLOR4F,
                                        setCallbackPtr,
                                        getCallbackPtr,
                                        IntPtr.Zero,
                                        definition
                                    );
            }

            protected override void SetCallbackInternal(IntPtr value, IntPtr clientData)
            {
                // COLOR4F data is four floats in R, G, B, A order; they widen to the double
                // channels of RGBAColor.
                float[] valueArray = new float[4];
                Marshal.Copy(value, valueArray, 0, 4);
                TypedValue = new RGBAColor(
                                            valueArray[0],
                                            valueArray[1],
                                            valueArray[2],
                                            valueArray[3]
                                        );
            }

            protected override void GetCallbackInternal(IntPtr value, IntPtr clientData)
            {
                float[] valueArray = new float[4];
                // Channels are narrowed to float for COLOR4F, so a channel like 0.1 comes back
                // from the bar as the nearest float value rather than the exact double.
                valueArray[0] = (float)TypedValue.R;
                valueArray[1] = (float)TypedValue.G;
                valueArray[2] = (float)TypedValue.B;
                valueArray[3] = (float)TypedValue.A;
                Marshal.Copy(valueArray, 0, value, 4);
            }
        }

        public class SeparatorVariable : Variable<object>
        {
            /// <summary>
            /// Separators register through TwAddSeparator rather than TwAddVarCB, so the callback
            /// pointers made by the base constructor are never handed to the library and TypedValue
            /// stays null.
            /// </summary>
            public SeparatorVariable(IntPtr bar, string name, string group, string help, string param)
                : base(bar, TypeEnum.Separator, name, param)
            {
                // Type definition
                string definition;
                if ((help == "") || (help == null))
                    definition = string.Format("group='{0}'", group);
                else
                    definition = string.Format("group='{0}' help='{1}'", group, help);
                // Add separator to TweakBar
                AntTweakBar.TwAddSeparator(bar, name, definition);
            }

            /// <summary>
            /// Empty because no callbacks are registered for a separator.
            /// </summary>
            protected override void SetCallbackInternal(IntPtr value, IntPtr clientData)
            {

            }

            protected override void GetCallbackInternal(IntPtr value, IntPtr clientData)
            {

            }
        }

        /// <summary>
        /// Buttons use their own TwButtonCallback instead of the base get/set callbacks; TypedValue
        /// records whether the button has been clicked.
        /// </summary>
        public class ButtonVariable : Variable<bool>
        {
            protected AntTweakBar.TwButtonCallback buttonCallback;
            protected IntPtr buttonCallbackPtr;
            /// <summary>
            /// Allocated in the constructor and released in the Dispose override, alongside the two
            /// base handles.
            /// </summary>
            GCHandle gchbuttonCallback;

            public ButtonVariable(IntPtr bar, string name, string label, string group, Action<ButtonVariable> action, string help, string param)
                : base(bar, TypeEnum.Button, name, param)
            {
                TypedValue = false;
                // The button delegate is held in a field for the same reason as the base
                // callbacks: the native pointer depends on the delegate staying reachable.
                buttonCallback = new AntTweakBar.TwButtonCallback(TwButtonCallback);
                buttonCallbackPtr = Marshal.GetFunctionPointerForDelegate(buttonCallback);
                gchbuttonCallback = GCHandle.Alloc(buttonCallbackPtr);
                // Assigning the action directly sets the event's initial handler; a null action
                // leaves the button with no subscriber until one is added.
                this.Clicked = action;

                // Type definition
                string definition;
                if ((help == "") || (help == null))
                    definition = string.Format("label='{0}' group='{1}'",
                                                               label,
                                                               group);
                else
                    definition = string.Format("label='{0}' group='{1}' help='{2}'",
                                                               label,
                                                               group,
                                                               help);


                // Add button to TweakBar
                AntTweakBar.TwAddButton(bar, name, buttonCallbackPtr, IntPtr.Zero, definition);
            }

            // onClicked event
            public event Action<ButtonVariable> Clicked;

            private void TwButtonCallback(IntPtr clientData)
            {
                // The flag is set before handlers run and stays true afterwards; nothing in this
                // file resets it to false.
                TypedValue = true;
                if (Clicked != null) Clicked(this);
            }

            /// <summary>
            /// Left empty because the library never calls these for a button; only TwButtonCallback
            /// is registered.
            /// </summary>
            protected override void SetCallbackInternal(IntPtr value, IntPtr clientData)
            {

            }

            protected override void GetCallbackInternal(IntPtr value, IntPtr clientData)
            {

            }

            protected override void Dispose(Boolean disposing)
            {
                // The base call removes the button from the bar and frees the unused get/set
                // handles before the button's own handle is released.
                base.Dispose(disposing);
                if (disposing)
                {
                    if (gchbuttonCallback.IsAllocated) gchbuttonCallback.Free();
                }
            }
        }

        public class EnumerationsVariable : TweakBarObject.Variable<Int32>
        {
            protected readonly string[] enumLabels;

            public string[] EnumLabels
            {
                get { return enumLabels; }
            }

            /// <summary>
            /// Registers a drop-down list whose entries are defined from a comma-separated label
            /// string.
            /// </summary>
            public EnumerationsVariable(
                                        IntPtr bar,
                                        string name,
                                        string label,
                                        string group,
                                        string enumString,
                                        int defaultValue,
                                        string help,
                                        string param
                                    )
                : base(bar, TypeEnum.Enumerations, name, param)
            {
                // Set container with default value
                TypedValue = defaultValue;

                string definition;
                // Define TypeDef.
                if ((help == "") || (help == null))
                {
                    definition = string.Format("label='{0}' group='{1}'",
                                                label,
                                                group);
                }
                else
                {
                    definition = string.Format("label='{0}' group='{1}' help='{2}'",
                                                label,
                                                group,
                                                help);
                }

                // Parse enum string
                enumLabels = enumString.Split(',');
                // The new enum type is named after the variable, and the library numbers
                // string-defined entries from zero, so with "Low,Mid,High" the value 1 means
                // "Mid", matching EnumLabels[1].
                AntTweakBar.TwType enumType = AntTweakBar.TwDefineEnumFromString(name, enumString);


                // Add readwrite variable to TweakBar
                AntTweakBar.TwAddVarCB(
                                        bar,
                                        name,
                                        enumType,
                                        setCallbackPtr,
                                        getCallbackPtr,
                                        IntPtr.Zero,
                                        definition
                                    );

            }

            // Actual implementation of the callback
            protected override void SetCallbackInternal(IntPtr value, IntPtr clientData)
            {
                // The selected entry arrives as a 4-byte int, the same layout the integer variable
                // uses.
                TypedValue = Marshal.ReadInt32(value);
            }

            // Actual implementation of the callback
            protected override void GetCallbackInternal(IntPtr value, IntPtr clientData)
            {
                Marshal.WriteInt32(value, TypedValue);
            }
        }

    }
}
