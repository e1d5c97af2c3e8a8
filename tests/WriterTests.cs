/*
 * Tests a writer node attached to the shared tweak bar, checking the lines it writes, that reading
 * them back restores the bar, that numbers keep dots under a comma locale, and when nothing is
 * written.
 */
using System.IO;
using System.Linq;
using VVVV.Nodes;
using VVVV.Utils.VColor;
using Xunit;

namespace TweakBarNodes.Tests
{
	public class WriterTests : NodeTest
	{
		readonly WriterNode writer;

		public WriterTests()
		{
			writer = Host.Create<WriterNode>();
			// Each test's writer reads the same bar the test edits.
			Host.Connect(TweakBar, "Tweakbar Object", writer, "Tweakbar Object");
		}

		[Fact]
		public void WriteSavesTheBarThatReadBringsBack()
		{
			Add("Integer count|min=0 max=10", "Color tint");
			Bar["count"] = 7;
			Host.Set(TweakBar, "Label", "Saved");
			SetIntParam("position", 40, 50);
			var file = TempFile();
			Host.Set(writer, "Filename", file);
			Host.Set(writer, "Write", true);
			Host.Frame();

			// Five bar lines come first, then one var line per variable with type, name, quoted
			// value and options; "var count,2" matches the two added variables.
			Assert.Equal(new[] {
				"bar,label,Saved", "bar,color,17,109,143,64", "bar,position,40,50", "bar,size,200,320", "bar,var count,2",
				"var,Integer,count,'7',min=0 max=10 ", "var,Color,tint,'0,1,0,1',"
			}, File.ReadAllLines(file));

			// Changing the label and removing both variables first means the asserts can only pass
			// if Read restores them from the file.
			Host.Set(TweakBar, "Label", "Other");
			Host.Set(TweakBar, "Remove Name", "count", "tint");
			Host.Set(TweakBar, "Remove", true);
			Host.Set(TweakBar, "Filename", file);
			Host.Set(TweakBar, "Read", true);
			Host.Frame();
			Assert.Equal("Saved", StringParam("label"));
			Assert.Equal(7, Bar["count"]);
			Assert.True(Bar.HasVariable("tint"));
		}

		[Fact]
		public void ReadAndWriteKeepDottedNumbersUnderACommaLocale()
		{
			var file = TempFile();
			InCommaLocale(() => {
				Host.Set(TweakBar, "Filename", TempFile("var,Double,speed,'0.5',\nvar,Color,tint,'1,0.5,0,1',"));
				Host.Set(TweakBar, "Read", true);
				Host.Frame();
				Host.Set(TweakBar, "Read", false);
				Host.Set(writer, "Filename", file);
				Host.Set(writer, "Write", true);
				Host.Frame();
			});
			Assert.Equal(0.5, Bar["speed"]);
			Assert.Equal(new RGBAColor(1, 0.5, 0, 1), Bar["tint"]);
			// Skip(5) drops the bar lines and keeps the var lines.
			Assert.Equal(new[] { "var,Double,speed,'0.5',", "var,Color,tint,'1,0.5,0,1'," }, File.ReadAllLines(file).Skip(5));
		}

		[Fact]
		public void WritesNothingWithoutWriteOrForANameNotEndingInTxt()
		{
			var file = TempFile();
			Host.Set(writer, "Filename", file);
			Host.Frame();
			Assert.False(File.Exists(file));

			Host.Set(writer, "Filename", file + ".bak");
			Host.Set(writer, "Write", true);
			Host.Frame();
			Assert.False(File.Exists(file + ".bak"));
		}
	}
}
