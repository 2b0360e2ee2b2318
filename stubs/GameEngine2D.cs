// Stand-in for the PlayStation Mobile SDK (Sce.PlayStation.HighLevel.GameEngine2D): the director and the
// scene's nodes. Render prints a line a frame naming what the scene holds; nothing is drawn.
using System;
using System.Collections.Generic;
using System.IO;
using Sce.PlayStation.Core;
using Sce.PlayStation.Core.Graphics;
using Sce.PlayStation.Core.Imaging;
using Sce.PlayStation.HighLevel.GameEngine2D.Base;

namespace Sce.PlayStation.HighLevel.GameEngine2D
{
	public abstract class Node
	{
		public Vector2 Position;

		// The entry for this node in the frame line.
		internal abstract string Entry();

		internal string At()
		{
			return "@" + System.Math.Round(Position.X) + "," + System.Math.Round(Position.Y);
		}
	}

	public class Camera
	{
		public void SetViewFromViewport()
		{
		}
	}

	public class Scene
	{
		public Camera Camera = new Camera();
		internal List<Node> Children = new List<Node>();

		public void AddChild(Node node)
		{
			Children.Add(node);
		}

		public void RemoveAllChildren(bool cleanup)
		{
			Children.Clear();
		}
	}

	public class TransitionDirectionalFade : Scene
	{
		public float Duration;
		public DTween Tween;
		internal Scene Next;

		public TransitionDirectionalFade(Scene next)
		{
			Next = next;
		}
	}

	public struct Quad
	{
		public Vector2 S;
	}

	public class SpriteUV : Node
	{
		public TextureInfo TextureInfo;
		public Quad Quad;

		public void CenterSprite()
		{
		}

		public void Rotate(float angle)
		{
		}

		internal override string Entry()
		{
			return TextureInfo.Texture.Name + At();
		}
	}

	public class SpriteList : Node
	{
		TextureInfo texture;
		int count;

		public SpriteList(TextureInfo texture)
		{
			this.texture = texture;
		}

		public void AddChild(SpriteUV sprite)
		{
			count++;
		}

		internal override string Entry()
		{
			return texture.Texture.Name + " x" + count;
		}
	}

	public class FontMap
	{
		public int CharPixelHeight;

		public FontMap(Font font, string charset, int width)
		{
			CharPixelHeight = font.Size;
		}
	}

	public class Label : Node
	{
		public Vector4 Color;
		string text;

		public Label(string text, FontMap map)
		{
			this.text = text;
		}

		internal override string Entry()
		{
			return "\"" + text + "\"" + At();
		}
	}

	public class GL
	{
		public GraphicsContext Context = new GraphicsContext();
	}

	public class Director
	{
		public static Director Instance;
		public GL GL = new GL();
		Scene scene;
		int frame;

		// /Documents is the device's writable storage.
		public static void Initialize(int sprites, int drawHelpers, GraphicsContext context)
		{
			Directory.CreateDirectory("/Documents");
			Instance = new Director();
		}

		public void RunWithScene(Scene scene, bool manualLoop)
		{
			this.scene = scene;
		}

		public void ReplaceScene(Scene scene)
		{
			this.scene = scene;
		}

		// Prints the scene's nodes in the order added; a run of sprites of one texture counts as one entry.
		public void Render()
		{
			Scene shown = scene is TransitionDirectionalFade fade ? fade.Next : scene;
			List<string> entries = new List<string>();
			string last = null;
			int run = 0;
			foreach (Node node in shown.Children)
			{
				string name = (node as SpriteUV)?.TextureInfo.Texture.Name;
				if (name != null && name == last)
				{
					entries[entries.Count - 1] = name + " x" + ++run;
					continue;
				}
				last = name;
				run = 1;
				entries.Add(node.Entry());
			}
			Console.WriteLine("frame " + ++frame + ": " + string.Join(", ", entries));
		}

		public void PostSwap()
		{
		}

		// Once a frame: waits for the next line of input.
		public void Update()
		{
			Input2.GamePad0.ReadFrame();
		}
	}
}
