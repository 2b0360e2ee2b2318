// Stand-in for the PlayStation Mobile SDK (Sce.PlayStation.Core.Imaging): fonts and image rectangles.
namespace Sce.PlayStation.Core.Imaging
{
	public enum FontStyle
	{
		Bold
	}

	public struct ImageRect
	{
		public int Width, Height;
	}

	public class Font
	{
		internal int Size;

		public Font(string filename, int size, FontStyle style)
		{
			DeviceFiles.Open(filename);
			Size = size;
		}

		// Each character is half the font size wide.
		public int GetTextWidth(string text)
		{
			return text.Length * Size / 2;
		}
	}
}
