/*
 * Base for the node tests: each test gets a new host that logs to a StringWriter, a renderer's
 * device, one TweakBar node already run through a frame, and a temp folder that Dispose deletes
 * with its files. Add turns entry strings into one Add bang with a slice per entry; the parameter
 * helpers read or write bar parameters straight through AntTweakBar with unmanaged buffers that
 * they free before returning. InCommaLocale switches the thread's culture only for the action it
 * runs.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using HostStandIn;
using SlimDX.Direct3D9;
using VVVV.Nodes;

namespace TweakBarNodes.Tests
{
	// A host with a renderer's device and one TweakBar node whose bar exists after the first frame.
	public abstract class NodeTest : IDisposable
	{
		protected readonly StringWriter Log = new StringWriter();
		/// <summary>
		/// A new GUID per instance, so each test's files are its own and Dispose can delete the
		/// whole folder.
		/// </summary>
		readonly string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
		protected readonly Host Host;
		protected readonly TweakBarNode TweakBar;

		protected NodeTest()
		{
			Directory.CreateDirectory(folder);
			// These are static AntTweakBar members, so they are reset before each test to keep one
			// test's window size or render count from carrying into the next.
			AntTweakBar.WindowSizeX = 400;
			AntTweakBar.WindowSizeY = 300;
			AntTweakBar.IsSizeChanged = false;
			AntTweakBar.RenderCounter = 0;
			Host = new Host(Log) { Device = new Device() };
			TweakBar = Host.Create<TweakBarNode>();
			Host.Frame();
		}

		public void Dispose()
		{
			Host.Dispose();
			Directory.Delete(folder, true);
		}

		protected TweakBarObject Bar
		{
			// The bar object is the first slice of the TweakBar's object output.
			get { return Host.Get<TweakBarObject>(TweakBar, "Tweakbar Object")[0]; }
		}

		// One Add bang with a slice per entry: "Type name" or "Type name|parameters".
		protected void Add(params string[] entries)
		{
			// Worked: "Integer count|step=2" gives type Integer, name "count" (split on a space or
			// a bar) and parameters "step=2"; "String text" gives empty parameters.
			Host.Set(TweakBar, "Add Type", entries.Select(e => (object)Enum.Parse(typeof(TypeEnum), e.Split(' ')[0])).ToArray());
			Host.Set(TweakBar, "Add Name", entries.Select(e => (object)e.Split(' ', '|')[1]).ToArray());
			Host.Set(TweakBar, "Add Parameters", entries.Select(e => (object)(e.Contains("|") ? e.Split('|')[1] : "")).ToArray());
			// The host resets bang pins to false after each evaluation, so this frame adds the
			// entries once.
			Host.Set(TweakBar, "Add", true);
			Host.Frame();
		}

		protected string[] Names(string type)
		{
			return Host.Get<string>(TweakBar, type + " Name");
		}

		protected int[] IntParam(string name, int count)
		{
			var values = new int[count];
			// Four bytes per TW_PARAM_INT32 value, copied into the managed array before the buffer
			// is freed.
			var ptr = Marshal.AllocHGlobal(4 * count);
			AntTweakBar.TwGetParam(Bar.Bar, null, name, AntTweakBar.TwParamValueType.TW_PARAM_INT32, (uint)count, ptr);
			Marshal.Copy(ptr, values, 0, count);
			Marshal.FreeHGlobal(ptr);
			return values;
		}

		protected string StringParam(string name)
		{
			// A 256-byte buffer for the C string; PtrToStringAnsi reads it up to its terminating
			// zero.
			var ptr = Marshal.AllocHGlobal(256);
			AntTweakBar.TwGetParam(Bar.Bar, null, name, AntTweakBar.TwParamValueType.TW_PARAM_CSTRING, 256, ptr);
			var value = Marshal.PtrToStringAnsi(ptr);
			Marshal.FreeHGlobal(ptr);
			return value;
		}

		protected void SetIntParam(string name, params int[] values)
		{
			var ptr = Marshal.AllocHGlobal(4 * values.Length);
			Marshal.Copy(values, 0, ptr, values.Length);
			AntTweakBar.TwSetParam(Bar.Bar, null, name, AntTweakBar.TwParamValueType.TW_PARAM_INT32, (uint)values.Length, ptr);
			Marshal.FreeHGlobal(ptr);
		}

		// Runs the action where a comma is the decimal separator.
		protected static void InCommaLocale(Action action)
		{
			var culture = Thread.CurrentThread.CurrentCulture;
			Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
			// The culture is put back in finally, so an assertion that fails inside the action
			// does not leave later tests under de-DE.
			try { action(); }
			finally { Thread.CurrentThread.CurrentCulture = culture; }
		}

		protected string TempFile(string text = null)
		{
			// With no text the path is returned without creating a file.
			var path = Path.Combine(folder, Guid.NewGuid() + ".txt");
			if (text != null)
				File.WriteAllText(path, text);
			return path;
		}
	}
}
