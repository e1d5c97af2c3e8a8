using System;
using VVVV.Nodes;
using VVVV.Utils.VColor;
using Xunit;

namespace TweakBarNodes.Tests
{
	public class TweakBarTests : NodeTest
	{
		[Fact]
		public void MakesTheBarWithLabelAndColorsAndFollowsThem()
		{
			Assert.NotEqual(IntPtr.Zero, Bar.Bar);
			Assert.Equal("TweakBar", StringParam("label"));
			Assert.Equal(new[] { 17, 109, 143 }, IntParam("color", 3));
			Assert.Equal(new[] { 64 }, IntParam("alpha", 1));
			Assert.Equal("light", StringParam("text"));

			Host.Set(TweakBar, "Label", "Settings");
			Host.Set(TweakBar, "Color", new RGBAColor(1, 0, 0.5, 1));
			Host.Set(TweakBar, "Text Color", TextColorEnum.Dark);
			Host.Frame();

			Assert.Equal("Settings", StringParam("label"));
			Assert.Equal(new[] { 255, 0, 127 }, IntParam("color", 3));
			Assert.Equal(new[] { 255 }, IntParam("alpha", 1));
			Assert.Equal("dark", StringParam("text"));
		}
	}
}
