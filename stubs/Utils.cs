/*
 * Stand-in for the host's utility library (VVVV.Utils.VMath and VVVV.Utils.VColor): only the types
 * and members that src/ uses, computing for real. Matrices follow the row-vector convention, with
 * the translation in the fourth row, so Scale * Translate scales and then moves.
 */

namespace VVVV.Utils.VMath
{
	public enum TMapMode { Float }

	public struct Vector3D
	{
		public double x, y, z;

		public Vector3D(double x, double y, double z)
		{
			this.x = x;
			this.y = y;
			this.z = z;
		}

		public override string ToString() { return x + ", " + y + ", " + z; }
	}

	public struct Vector4D
	{
		public double x, y, z, w;

		public Vector4D(double x, double y, double z, double w)
		{
			this.x = x;
			this.y = y;
			this.z = z;
			this.w = w;
		}

		public override string ToString() { return x + ", " + y + ", " + z + ", " + w; }
	}

	public class Matrix4x4
	{
		readonly double[,] values = new double[4, 4];

		public double this[int row, int column]
		{
			get { return values[row, column]; }
			set { values[row, column] = value; }
		}

		public static Matrix4x4 operator *(Matrix4x4 a, Matrix4x4 b)
		{
			var product = new Matrix4x4();
			for (int row = 0; row < 4; row++)
				for (int column = 0; column < 4; column++)
					for (int k = 0; k < 4; k++)
						product.values[row, column] += a.values[row, k] * b.values[k, column];
			return product;
		}
	}

	public static class VMath
	{
		// Linear; TMapMode.Float does not clamp.
		public static double Map(double input, double inMin, double inMax, double outMin, double outMax, TMapMode mode)
		{
			return outMin + (input - inMin) / (inMax - inMin) * (outMax - outMin);
		}

		public static Matrix4x4 Scale(double x, double y, double z)
		{
			return Diagonal(x, y, z);
		}

		public static Matrix4x4 Translate(double x, double y, double z)
		{
			var m = Diagonal(1, 1, 1);
			m[3, 0] = x;
			m[3, 1] = y;
			m[3, 2] = z;
			return m;
		}

		static Matrix4x4 Diagonal(double x, double y, double z)
		{
			var m = new Matrix4x4();
			m[0, 0] = x;
			m[1, 1] = y;
			m[2, 2] = z;
			m[3, 3] = 1;
			return m;
		}
	}
}

namespace VVVV.Utils.VColor
{
	public struct RGBAColor
	{
		public double R, G, B, A;

		public RGBAColor(double r, double g, double b, double a)
		{
			R = r;
			G = g;
			B = b;
			A = a;
		}

		public override string ToString() { return R + ", " + G + ", " + B + ", " + A; }
	}
}
