// Stand-in for the PlayStation Mobile SDK (Sce.PlayStation.HighLevel.GameEngine2D.Base): textures, colours,
// easing, randomness and the gamepad.
using Sce.PlayStation.Core;
using Sce.PlayStation.Core.Graphics;
using Sce.PlayStation.Core.Input;

namespace Sce.PlayStation.HighLevel.GameEngine2D.Base
{
	public delegate float DTween(float t);

	public class TextureInfo
	{
		public Texture2D Texture;

		public TextureInfo(Texture2D texture)
		{
			Texture = texture;
		}
	}

	public static class Colors
	{
		public static Vector4 Grey20 = new Vector4(0.2f, 0.2f, 0.2f, 1);
		public static Vector4 White = new Vector4(1, 1, 1, 1);
		public static Vector4 Orange = new Vector4(1, 0.5f, 0, 1);
		public static Vector4 Red = new Vector4(1, 0, 0, 1);
	}

	public static class Math
	{
		// Fast at first, slowing toward 1.
		public static float PowEaseOut(float x, float power)
		{
			return 1 - (float)System.Math.Pow(1 - x, power);
		}

		public class RandGenerator
		{
			public System.Random Random;

			public RandGenerator(uint seed)
			{
				Random = new System.Random((int)seed);
			}

			public float NextFloat(float min, float max)
			{
				return min + (float)Random.NextDouble() * (max - min);
			}
		}
	}

	public static class Input2
	{
		public static GamePad GamePad0 = new GamePad();
	}
}
