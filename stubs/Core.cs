// Stand-in for the PlayStation Mobile SDK (Sce.PlayStation.Core): maths types and the file mapping.
using System.IO;

namespace Sce.PlayStation.Core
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

	public struct Vector4
	{
		public float R, G, B, A;

		public Vector4(float r, float g, float b, float a)
		{
			R = r;
			G = g;
			B = b;
			A = a;
		}
	}

	public struct Rectangle
	{
		public float X, Y, Width, Height;

		public Rectangle(float x, float y, float width, float height)
		{
			X = x;
			Y = y;
			Width = width;
			Height = height;
		}
	}

	public static class FMath
	{
		public static float Sin(float x)
		{
			return (float)System.Math.Sin(x);
		}

		public static float Cos(float x)
		{
			return (float)System.Math.Cos(x);
		}
	}

	// "/Application/" is the program's own folder, the build output.
	internal static class DeviceFiles
	{
		internal static string Open(string file)
		{
			// Paths outside /Application/, /Documents ones included, go to the host file system
			// unchanged, not to the device's own storage.
			string path = file.StartsWith("/Application/") ? Path.Combine(System.AppContext.BaseDirectory, file.Substring("/Application/".Length)) : file;
			if (!File.Exists(path))
			{
				throw new FileNotFoundException("file not found", file);
			}
			return path;
		}
	}
}
