// Stand-in for the PlayStation Mobile SDK (Sce.PlayStation.Core.Input): the gamepad is standard input,
// one line a frame, holding the words of the buttons held and analog=X for the left stick.
using System;

namespace Sce.PlayStation.Core.Input
{
	public class GamePadButton
	{
		public bool Press, Down;

		// Press only on the frame the button goes down.
		internal void Set(string[] words, string name)
		{
			bool held = Array.IndexOf(words, name) >= 0;
			Press = held && !Down;
			Down = held;
		}
	}

	public class GamePad
	{
		public GamePadButton Start = new GamePadButton(), Select = new GamePadButton(), Square = new GamePadButton(), L = new GamePadButton();
		public GamePadButton Cross = new GamePadButton(), R = new GamePadButton(), Left = new GamePadButton(), Right = new GamePadButton();
		public Vector2 AnalogLeft;
		internal static bool Ended;

		// Waits for the next line; at the end of input every button is let go.
		internal void ReadFrame()
		{
			string line = Console.ReadLine();
			if (line == null)
			{
				Ended = true;
				line = "";
			}
			string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
			Start.Set(words, "start");
			Select.Set(words, "select");
			Square.Set(words, "square");
			L.Set(words, "l");
			Cross.Set(words, "cross");
			R.Set(words, "r");
			Left.Set(words, "left");
			Right.Set(words, "right");
			AnalogLeft.X = 0;
			foreach (string word in words)
			{
				if (word.StartsWith("analog="))
				{
					AnalogLeft.X = float.Parse(word.Substring(7), System.Globalization.CultureInfo.InvariantCulture);
				}
			}
		}
	}
}
