/*
 * Stand-in for the host program's plug-in API (VVVV.PluginInterfaces, VVVV.Core.Logging and
 * VVVV.Utils.IO), which can't be had here: only the types and members that the nodes in src/ use,
 * written from those callers. The host stand-in (Host.cs) creates the nodes and fills their pins.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Forms;
using SlimDX.Direct3D9;
using VVVV.PluginInterfaces.V1;

namespace VVVV.PluginInterfaces.V1
{
	public enum StringType { String, Filename }

	public enum PinVisibility { True, OnlyInspector }
}

namespace VVVV.PluginInterfaces.V2
{
	[AttributeUsage(AttributeTargets.Class)]
	public class PluginInfoAttribute : Attribute
	{
		public string Name { get; set; }
		public string Category { get; set; }
		public string Author { get; set; }
		public bool AutoEvaluate { get; set; }
	}

	public abstract class PinAttribute : Attribute
	{
		protected PinAttribute(string name) { Name = name; }
		public string Name { get; private set; }
		public bool IsSingle { get; set; }
		public bool IsBang { get; set; }
		public int Order { get; set; }
	}

	[AttributeUsage(AttributeTargets.Field)]
	public class InputAttribute : PinAttribute
	{
		public InputAttribute(string name) : base(name) { DefaultString = ""; }
		public double DefaultValue { get; set; }
		public string DefaultString { get; set; }
		public string DefaultEnumEntry { get; set; }
		public double[] DefaultColor { get; set; }
		public StringType StringType { get; set; }
		public string FileMask { get; set; }
	}

	[AttributeUsage(AttributeTargets.Field)]
	public class OutputAttribute : PinAttribute
	{
		public OutputAttribute(string name) : base(name) { }
		public PinVisibility Visibility { get; set; }
	}

	public interface IPluginEvaluate
	{
		void Evaluate(int SpreadMax);
	}

	public interface IPluginHost2
	{
		int GetID();
	}

	public interface ISpread<T>
	{
		T this[int index] { get; set; }
		int SliceCount { get; set; }
	}

	public interface IDiffSpread<T> : ISpread<T>
	{
		bool IsChanged { get; }
	}
}

namespace VVVV.PluginInterfaces.V2.NonAutomatic
{
	public interface IPluginIO
	{
		bool IsConnected { get; }
	}

	// The host stand-in hands one of these to every pin field, whether declared as ISpread,
	// IDiffSpread or Pin. Like the host's spreads, the indexer wraps round the slice count.
	public class Pin<T> : IDiffSpread<T>, IPluginIO, IHostPin
	{
		List<T> slices = new List<T>();

		public T this[int index]
		{
			get { return slices[Wrap(index)]; }
			set { slices[Wrap(index)] = value; }
		}

		int Wrap(int index)
		{
			return (index % slices.Count + slices.Count) % slices.Count;
		}

		public int SliceCount
		{
			get { return slices.Count; }
			set
			{
				if (value < slices.Count) slices.RemoveRange(value, slices.Count - value);
				while (slices.Count < value) slices.Add(default(T));
			}
		}

		public bool IsChanged { get; set; }
		public bool IsConnected { get; set; }
		public IPluginIO PluginIO { get { return this; } }

		public object[] Values { get { return slices.Cast<object>().ToArray(); } }

		public void Assign(object[] values)
		{
			var next = values.Select(v => v is T ? (T)v : (T)Convert.ChangeType(v, typeof(T))).ToList();
			if (!next.SequenceEqual(slices)) IsChanged = true;
			slices = next;
		}
	}

	// What the host stand-in does with a pin without knowing its slice type.
	internal interface IHostPin
	{
		object[] Values { get; }
		void Assign(object[] values);
		bool IsChanged { get; set; }
		bool IsConnected { get; set; }
	}
}

namespace VVVV.PluginInterfaces.V2.EX9
{
	public class DeviceData
	{
	}

	// The entry points by which the host creates and updates a layer's data for a device,
	// renders with it and destroys it.
	public interface IDXLayer
	{
		void UpdateResource(Device device);
		void RenderLayer(Device device);
		void DestroyResource(Device device);
	}

	public abstract class DXLayerOutPluginBase<T> : IDXLayer where T : DeviceData
	{
		readonly Dictionary<Device, T> deviceData = new Dictionary<Device, T>();

		// The host's two layer options; this stand-in has no use for them.
		protected DXLayerOutPluginBase(IPluginHost2 host, bool option1, bool option2)
		{
		}

		protected abstract T CreateDeviceData(Device device);
		protected abstract void UpdateDeviceData(T deviceData);
		protected abstract void DestroyDeviceData(T deviceData, bool OnlyUnManaged);
		protected abstract void Render(Device device, T deviceData);

		public void UpdateResource(Device device)
		{
			T data;
			if (!deviceData.TryGetValue(device, out data))
				deviceData[device] = data = CreateDeviceData(device);
			UpdateDeviceData(data);
		}

		public void RenderLayer(Device device)
		{
			Render(device, deviceData[device]);
		}

		public void DestroyResource(Device device)
		{
			T data;
			if (deviceData.TryGetValue(device, out data))
			{
				deviceData.Remove(device);
				DestroyDeviceData(data, false);
			}
		}
	}
}

namespace VVVV.Core.Logging
{
	public enum LogType { Debug, Error }

	public interface ILogger
	{
		void Log(LogType logType, string message);
	}
}

namespace VVVV.Utils.IO
{
	public struct MouseState
	{
		public MouseState(double x, double y, bool isLeft, int mouseWheel)
		{
			X = x;
			Y = y;
			IsLeft = isLeft;
			MouseWheel = mouseWheel;
		}

		public double X;
		public double Y;
		public bool IsLeft;
		public int MouseWheel;
	}

	public class KeyboardState
	{
		public KeyboardState(IEnumerable<Keys> keyCodes, IEnumerable<char> keyChars)
		{
			KeyCodes = new ReadOnlyCollection<Keys>(keyCodes.ToList());
			KeyChars = new ReadOnlyCollection<char>(keyChars.ToList());
		}

		public ReadOnlyCollection<Keys> KeyCodes { get; private set; }
		public ReadOnlyCollection<char> KeyChars { get; private set; }
	}
}
