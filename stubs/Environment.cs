// Stand-in for the PlayStation Mobile SDK (Sce.PlayStation.Core.Environment): the device's quit is the end of standard input.
using Sce.PlayStation.Core.Input;

namespace Sce.PlayStation.Core.Environment
{
	public static class SystemEvents
	{
		public static void CheckEvents()
		{
			if (GamePad.Ended)
			{
				System.Environment.Exit(0);
			}
		}
	}
}
