/*
 * Plain stand-in for the host program, which can't be had here. It creates plug-in nodes as the
 * host does, fills their pins, connects them and runs frames: each node gets its connected inputs
 * copied and is evaluated, then each layer node's device data is made for the current Device,
 * updated and rendered. Nothing is drawn; the log goes to the console.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using System.Reflection;
using SlimDX.Direct3D9;
using VVVV.Core.Logging;
using VVVV.PluginInterfaces.V2;
using VVVV.PluginInterfaces.V2.EX9;
using VVVV.PluginInterfaces.V2.NonAutomatic;
using VVVV.Utils.VColor;

namespace HostStandIn
{
	public class Host : IDisposable
	{
		class Node : IPluginHost2
		{
			public int ID;
			public object Plugin;
			public Device Device;
			public readonly Dictionary<string, IHostPin> Inputs = new Dictionary<string, IHostPin>();
			public readonly Dictionary<string, IHostPin> Outputs = new Dictionary<string, IHostPin>();
			public readonly List<IHostPin> Bangs = new List<IHostPin>();
			public readonly List<KeyValuePair<IHostPin, IHostPin>> Links = new List<KeyValuePair<IHostPin, IHostPin>>();

			public int GetID() { return ID; }
		}

		class ConsoleLogger : ILogger
		{
			readonly TextWriter writer;

			public ConsoleLogger(TextWriter writer) { this.writer = writer; }

			public void Log(LogType logType, string message) { writer.WriteLine(logType + ": " + message); }
		}

		readonly List<Node> nodes = new List<Node>();
		readonly ILogger logger;

		// The renderer's device; replacing it moves every layer to the new one on the next frame.
		public Device Device { get; set; }

		public Host() : this(Console.Out) { }

		public Host(TextWriter log) { logger = new ConsoleLogger(log); }

		public T Create<T>()
		{
			var node = new Node { ID = nodes.Count + 1 };
			var constructor = typeof(T).GetConstructors().FirstOrDefault(c => c.IsDefined(typeof(ImportingConstructorAttribute), false));
			node.Plugin = constructor != null ? constructor.Invoke(new object[] { node }) : Activator.CreateInstance(typeof(T));

			foreach (var field in typeof(T).GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
			{
				if (field.IsDefined(typeof(ImportAttribute), false) && field.FieldType == typeof(ILogger))
				{
					field.SetValue(node.Plugin, logger);
					continue;
				}
				var pinAttribute = (PinAttribute)field.GetCustomAttributes(typeof(PinAttribute), false).FirstOrDefault();
				if (pinAttribute == null)
					continue;
				var sliceType = field.FieldType.GetGenericArguments()[0];
				var pin = (IHostPin)Activator.CreateInstance(typeof(Pin<>).MakeGenericType(sliceType));
				var input = pinAttribute as InputAttribute;
				// Each pin starts with one slice; an output's is what an input without defaults gets.
				pin.Assign(new[] { DefaultOf(sliceType, input ?? new InputAttribute(pinAttribute.Name)) });
				pin.IsChanged = true;
				(input != null ? node.Inputs : node.Outputs)[pinAttribute.Name] = pin;
				if (input != null && input.IsBang)
					node.Bangs.Add(pin);
				field.SetValue(node.Plugin, pin);
			}
			nodes.Add(node);
			return (T)node.Plugin;
		}

		static object DefaultOf(Type type, InputAttribute input)
		{
			if (type == typeof(string))
				return input.DefaultString;
			if (type.IsEnum)
				return input.DefaultEnumEntry != null ? Enum.Parse(type, input.DefaultEnumEntry) : Activator.CreateInstance(type);
			if (type == typeof(RGBAColor) && input.DefaultColor != null)
				return new RGBAColor(input.DefaultColor[0], input.DefaultColor[1], input.DefaultColor[2], input.DefaultColor[3]);
			if (type.IsPrimitive)
				return Convert.ChangeType(input.DefaultValue, type);
			return type.IsValueType ? Activator.CreateInstance(type) : null;
		}

		Node Find(object plugin)
		{
			return nodes.First(n => n.Plugin == plugin);
		}

		// Sets the slices of an input pin, as a user does in the patch.
		public void Set(object plugin, string input, params object[] slices)
		{
			var pin = Find(plugin).Inputs[input];
			pin.Assign(slices);
			pin.IsConnected = true;
		}

		// The slices of an output pin.
		public T[] Get<T>(object plugin, string output)
		{
			return Find(plugin).Outputs[output].Values.Cast<T>().ToArray();
		}

		public void Connect(object from, string output, object to, string input)
		{
			var node = Find(to);
			node.Links.Add(new KeyValuePair<IHostPin, IHostPin>(node.Inputs[input], Find(from).Outputs[output]));
			node.Inputs[input].IsConnected = true;
		}

		public void Frame()
		{
			foreach (var node in nodes)
			{
				foreach (var link in node.Links)
					link.Key.Assign(link.Value.Values);
				var spreadMax = node.Inputs.Values.Select(p => p.Values.Length).DefaultIfEmpty(0).Max();
				Run(() => ((IPluginEvaluate)node.Plugin).Evaluate(spreadMax));
				foreach (var pin in node.Inputs.Values)
					pin.IsChanged = false;
				foreach (var bang in node.Bangs)
					bang.Assign(bang.Values.Select(v => (object)false).ToArray());
			}
			foreach (var node in nodes)
			{
				var layer = node.Plugin as IDXLayer;
				if (layer == null)
					continue;
				if (node.Device != null && node.Device != Device)
					Run(() => layer.DestroyResource(node.Device));
				node.Device = Device;
				if (Device != null)
					Run(() => { layer.UpdateResource(Device); layer.RenderLayer(Device); });
			}
		}

		// What a node throws goes to the log and the frame goes on, as in the host.
		void Run(Action action)
		{
			try
			{
				action();
			}
			catch (Exception e)
			{
				logger.Log(LogType.Error, e.GetType().Name + ": " + e.Message);
			}
		}

		public void Dispose()
		{
			foreach (var node in nodes)
			{
				var disposable = node.Plugin as IDisposable;
				if (disposable != null)
					disposable.Dispose();
			}
		}
	}
}
