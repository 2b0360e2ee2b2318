// Stand-in for the PlayStation Mobile SDK (Sce.PlayStation.Core.Audio): playing prints a line instead of sound.
using System;
using System.IO;

namespace Sce.PlayStation.Core.Audio
{
	public enum BgmStatus
	{
		Stopped,
		Playing,
		Paused
	}

	public class Sound
	{
		string name;

		public Sound(string filename)
		{
			DeviceFiles.Open(filename);
			name = Path.GetFileName(filename);
		}

		public SoundPlayer CreatePlayer()
		{
			return new SoundPlayer(name);
		}
	}

	public class SoundPlayer
	{
		string name;

		internal SoundPlayer(string name)
		{
			this.name = name;
		}

		public void Play()
		{
			Console.WriteLine("sound " + name);
		}
	}

	public class Bgm
	{
		string name;

		public Bgm(string filename)
		{
			DeviceFiles.Open(filename);
			name = Path.GetFileName(filename);
		}

		public BgmPlayer CreatePlayer()
		{
			return new BgmPlayer(name);
		}
	}

	public class BgmPlayer
	{
		/// <summary>
		/// Volume and Loop are only stored; nothing here reads them, whereas the SDK's player
		/// applies them to the music it plays.
		/// </summary>
		public float Volume;
		public bool Loop;
		public BgmStatus Status = BgmStatus.Stopped;
		string name;

		internal BgmPlayer(string name)
		{
			this.name = name;
		}

		public void Play()
		{
			Status = BgmStatus.Playing;
			Console.WriteLine("music " + name + " playing");
		}

		public void Pause()
		{
			Status = BgmStatus.Paused;
			Console.WriteLine("music " + name + " paused");
		}
	}
}
