/*
 * Plain stand-in for SlimDX and its Direct3D 9 device, which can't be had here: only the members
 * that src/ uses. Nothing is rendered; a Device stands for the renderer's device and a StateBlock
 * keeps no state.
 */
using System;

namespace SlimDX
{
	public struct Vector2
	{
		public float X, Y;

		public Vector2(float x, float y)
		{
			X = x;
			Y = y;
		}
	}
}

namespace SlimDX.Direct3D9
{
	public class Device
	{
		public IntPtr ComPointer { get { return IntPtr.Zero; } }
	}

	public enum StateBlockType { All }

	public class StateBlock : IDisposable
	{
		public StateBlock(Device device, StateBlockType type)
		{
		}

		public void Capture()
		{
		}

		public void Apply()
		{
		}

		public void Dispose()
		{
		}
	}
}
