// Plays the host's part, with the host stand-in: reads a saved bar into a TweakBar node, prints
// each entry with the value that GetVariable or GetEnum gives for it, and writes the bar again
// through a Writer node.
using System;
using System.IO;
using System.Linq;
using HostStandIn;
using SlimDX.Direct3D9;
using VVVV.Nodes;

static class Program
{
	static readonly string[] VariableTypes = { "Button", "Toggle", "Integer", "Double", "String", "Color", "Direction", "Quaternion" };

	static int Main(string[] args)
	{
		if (args.Length != 2)
		{
			Console.Error.WriteLine("usage: Example.exe <bar file to read> <.txt file to write>");
			return 2;
		}
		if (!File.Exists(args[0]))
		{
			Console.Error.WriteLine("no such bar file: " + args[0]);
			return 1;
		}
		using (var host = new Host { Device = new Device() })
		{
			var tweakBar = host.Create<TweakBarNode>();
			var getVariable = host.Create<GetVariableNode>();
			var getEnum = host.Create<GetEnumNode>();
			var writer = host.Create<WriterNode>();
			foreach (var node in new object[] { getVariable, getEnum, writer })
				host.Connect(tweakBar, "Tweakbar Object", node, "Tweakbar Object");
			foreach (var type in VariableTypes)
				host.Connect(tweakBar, type + " Name", getVariable, type + " Name");
			host.Connect(tweakBar, "Enumerations Name", getEnum, "Enumerations Name");

			host.Set(tweakBar, "Filename", Path.GetFullPath(args[0]));
			host.Frame(); // the renderer makes the bar
			host.Set(tweakBar, "Read", true);
			host.Frame();

			foreach (var type in VariableTypes)
				Print(type, host.Get<string>(tweakBar, type + " Name"), host.Get<object>(getVariable, type));
			var indices = host.Get<int>(getEnum, "Index");
			var labels = host.Get<string>(getEnum, "Name").Select((label, i) => (object)(label + " (" + indices[i] + ")"));
			Print("Enumerations", host.Get<string>(tweakBar, "Enumerations Name"), labels.ToArray());
			Print("Separator", host.Get<string>(tweakBar, "Separator Name"), null);

			host.Set(writer, "Filename", args[1]);
			host.Set(writer, "Write", true);
			host.Frame();
		}
		return 0;
	}

	static void Print(string type, string[] names, object[] values)
	{
		for (int i = 0; i < names.Length; i++)
			Console.WriteLine(type + " " + names[i] + (values == null ? "" : " = " + values[i]));
	}
}
