/*
 * Runs the game: it starts looping background music and creates one player per sound effect, kept
 * in public static fields for other code to trigger. It then sets up a 500x400 Director with two
 * scenes and enters an endless loop. Each pass copies gamepad state into the Engine's flags; once
 * more than 25 ms of TickCount have passed, it also advances the engine, rebuilds the current
 * scene and presents the frame. transition swaps which scene is shown, and later frames draw into
 * that scene.
 */
using System;
using Sce.PlayStation.Core;
using Sce.PlayStation.Core.Environment;
using Sce.PlayStation.Core.Imaging;
using Sce.PlayStation.Core.Graphics;
using Sce.PlayStation.HighLevel.GameEngine2D;
using Sce.PlayStation.HighLevel.GameEngine2D.Base;
using Sce.PlayStation.Core.Audio;

namespace MeltdownMoon
{
    static class AppMain
    {
		/**BGM**/
		static Bgm bgm;
		static BgmPlayer bgmPlayer;
				
		/*SOUNDS*/
		public static SoundPlayer bing_0, bing_1, bing_2, bing_3, bonus, combo, combo_bonus, excelent, game_paused, good, help, highscore, level_up, meltdown, play, resume, very_good;
				
		static DTween g;
			
        static void Main(string[] args)
        {
			/**BGM INIT**/
			bgm = new Bgm("/Application/Resources/solo_choice.mp3");
			bgmPlayer = bgm.CreatePlayer();
			// Half volume, looping until Select pauses it in the main loop.
			bgmPlayer.Volume = 0.5f;
			bgmPlayer.Loop = true;
			bgmPlayer.Play();
			
			bing_0 = new Sound("/Application/Resources/bing_0.wav").CreatePlayer();
			bing_1 = new Sound("/Application/Resources/bing_1.wav").CreatePlayer();
			bing_2 = new Sound("/Application/Resources/bing_2.wav").CreatePlayer();
			bing_3 = new Sound("/Application/Resources/bing_3.wav").CreatePlayer();
			bonus = new Sound("/Application/Resources/bonus.wav").CreatePlayer();
			combo = new Sound("/Application/Resources/combo.wav").CreatePlayer();
			combo_bonus = new Sound("/Application/Resources/combo_bonus.wav").CreatePlayer();
			excelent = new Sound("/Application/Resources/excelent.wav").CreatePlayer();
			game_paused = new Sound("/Application/Resources/game_paused.wav").CreatePlayer();
			good = new Sound("/Application/Resources/good.wav").CreatePlayer();
			help = new Sound("/Application/Resources/help.wav").CreatePlayer();
			highscore = new Sound("/Application/Resources/highscore.wav").CreatePlayer();
			level_up = new Sound("/Application/Resources/level_up.wav").CreatePlayer();
			meltdown = new Sound("/Application/Resources/meltdownmoon.wav").CreatePlayer();
			play = new Sound("/Application/Resources/play.wav").CreatePlayer();
			resume = new Sound("/Application/Resources/resume.wav").CreatePlayer();
			very_good = new Sound("/Application/Resources/very_good.wav").CreatePlayer();
			
			Director.Initialize(500,400, null);
			Director.Instance.GL.Context.SetClearColor(Colors.Grey20);
			scene[0] = new Scene();
			scene[1] = new Scene();
			scene[0].Camera.SetViewFromViewport();	
			scene[1].Camera.SetViewFromViewport();
			
			Texture2D texture = new Texture2D("/Application/Resources/asteroid.png", false);
            TextureInfo asteroidTexture = new TextureInfo(texture);
			
			// Both scenes were created just above, so sceneIndex (0 here) can index either one.
			Director.Instance.RunWithScene(scene[sceneIndex], true);
			
			
			// The Engine is sized from the actual viewport rather than the 500x400 passed to
			// Initialize.
			Engine engine = new Engine(Director.Instance.GL.Context.GetViewport().Width , Director.Instance.GL.Context.GetViewport().Height);
			// tes holds the tick of the last engine update and paces the work inside the loop.
			int tes = Environment.TickCount;
			while (true) {
				try {
					if(Input2.GamePad0.Start.Press){
						engine.start=true;
					}
					if(Input2.GamePad0.Square.Press || Input2.GamePad0.L.Press){
						engine.m = true;
					}
					
					// boost is recomputed on every pass, so it stays true only while Cross or R is
					// held.
					bool crossdown = Input2.GamePad0.Cross.Down || Input2.GamePad0.R.Down;
					
					if(crossdown){
						engine.boost = true;
					 }else{
						engine.boost =false;
					}

					// The d-pad takes priority and gives ±5; otherwise the stick X is scaled by 5,
					// so a stick value of 0.4 gives 2.
					if(Input2.GamePad0.Left.Down) {
						engine.xval = -5;
					}else if(Input2.GamePad0.Right.Down) {
						engine.xval = 5;
					} else {
						engine.xval = Input2.GamePad0.AnalogLeft.X * 5;
					}
					
					Sce.PlayStation.Core.Environment.SystemEvents.CheckEvents();
					// Updates run only once more than 25 ms have elapsed; if the last one was at
					// tick 1000, the next comes at 1026 or later.
					if(Environment.TickCount - tes > 25) {
						
						if(Input2.GamePad0.Select.Press){
							if(bgmPlayer.Status == BgmStatus.Paused){
								bgmPlayer.Play();
							} else {
								bgmPlayer.Pause();
							}
						}
                        engine.Update(1f);
						tes = Environment.TickCount;
						// Children are dropped each frame so that engine.draw can re-add
						// everything it draws.
						scene[sceneIndex].RemoveAllChildren(true);
                        engine.draw((float)0, scene[sceneIndex]);
						Director.Instance.Render();
						Director.Instance.GL.Context.SwapBuffers();
						Director.Instance.PostSwap();
						Director.Instance.Update();
					}
			  } catch(Exception ex){
				Console.Error.WriteLine(ex);
			  }
			}
			
        }
        public static void transition()
        {
			// sceneIndex toggles between 0 and 1, so repeated calls alternate the two scenes.
			if(sceneIndex == 0)
				sceneIndex=1;
			else
				sceneIndex=0;
			
            Director director = Director.Instance;
			TransitionDirectionalFade transition = new TransitionDirectionalFade(scene[sceneIndex]);
			transition.Duration = 1f;
			// Cubic ease-out: the fade moves fast at first and then slows.
			transition.Tween = x => Sce.PlayStation.HighLevel.GameEngine2D.Base.Math.PowEaseOut(x, 3);
			director.ReplaceScene(transition);
        }
		private static Scene[] scene = new Scene[2];
		private static int sceneIndex = 0;
		
		private static bool pause = false;
    }
}
