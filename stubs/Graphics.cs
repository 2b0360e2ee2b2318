// Stand-in for the PlayStation Mobile SDK (Sce.PlayStation.Core.Graphics): textures and the device's screen.
using System.IO;
using Sce.PlayStation.Core.Imaging;

namespace Sce.PlayStation.Core.Graphics
{
	public enum TextureFilterMode
	{
		Linear
	}

	public class Texture2D
	{
		public int Width, Height;
		internal string Name;

		public Texture2D(string fileName, bool mipmap)
		{
			// A PNG header holds the width and height, big-endian, at bytes 16 and 20.
			byte[] head = new byte[24];
			using (FileStream file = File.OpenRead(DeviceFiles.Open(fileName)))
			{
				file.ReadExactly(head);
			}
			Width = head[16] << 24 | head[17] << 16 | head[18] << 8 | head[19];
			Height = head[20] << 24 | head[21] << 16 | head[22] << 8 | head[23];
			Name = Path.GetFileName(fileName);
		}

		public void SetFilter(TextureFilterMode mode)
		{
		}
	}

	public class GraphicsContext
	{
		public void SetClearColor(Vector4 colour)
		{
		}

		// The device's 960 x 544 screen.
		public ImageRect GetViewport()
		{
			return new ImageRect { Width = 960, Height = 544 };
		}

		public void SwapBuffers()
		{
		}
	}
}
