/*
 * Runs the built game as a child process on scripts of gamepad lines and checks what it prints.
 * Play writes a script to standard input and closes it, so the stub ends the game with code 0
 * after the last line. Frames keeps the "frame N:" lines. The tests index them on the basis that
 * frames[k] is drawn once k script lines have been read. Score tables a test needs are written
 * under /Documents before the game starts.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;

namespace MeltdownMoon.Tests
{
	// Each job played as the README starts it: a script of gamepad lines in, the printed frames out.
	// One class, so the tests run one after another: they share /Documents.
	public class JobTests
	{
		/// <summary>
		/// Two presses of cross, each followed by a released line; the stub sets Press only when a
		/// button goes from up to down, so two cross lines in a row would count once. After these
		/// four lines, frames[4] is the first menu frame.
		/// </summary>
		static readonly string[] ToMenu = { "cross", "", "cross", "" };

		static string[] Script(params IEnumerable<string>[] parts)
		{
			return parts.SelectMany(part => part).ToArray();
		}

		static IEnumerable<string> Repeat(string line, int count)
		{
			return Enumerable.Repeat(line, count);
		}

		// Runs the built game on the script and returns what it printed, a line each.
		static List<string> Play(string[] script)
		{
			ProcessStartInfo start = new ProcessStartInfo("dotnet", "\"" + Path.Combine(AppContext.BaseDirectory, "MeltdownMoon.dll") + "\"")
			{
				RedirectStandardInput = true,
				RedirectStandardOutput = true
			};
			using (Process game = Process.Start(start))
			{
				// Reading starts before any input is written, so the game cannot stall on a full
				// output pipe while the test is still writing.
				var output = game.StandardOutput.ReadToEndAsync();
				foreach (string line in script)
				{
					game.StandardInput.WriteLine(line);
				}
				// ReadLine then returns null, which marks the gamepad ended so that
				// SystemEvents.CheckEvents exits with 0.
				game.StandardInput.Close();
				if (!game.WaitForExit(120000))
				{
					game.Kill();
					Assert.Fail("the game did not end with its input");
				}
				Assert.Equal(0, game.ExitCode);
				// Splitting on \n and trimming \r accepts either line ending; the text after the
				// final newline becomes an empty last entry.
				return output.Result.Split('\n').Select(line => line.TrimEnd('\r')).ToList();
			}
		}

		static List<string> Frames(List<string> output)
		{
			return output.Where(line => line.StartsWith("frame ")).ToList();
		}

		// The menu's focused option is drawn at (640, 182).
		static string Focused(string frame)
		{
			// The first entry still carries the "frame N: " prefix, which Split(": ").Last()
			// drops; gives null when no option sits at that spot.
			return frame.Split(", ").Select(entry => entry.Split(": ").Last()).FirstOrDefault(entry => entry.EndsWith("menuicon.png@640,182"));
		}

		static void WriteTable(string path, params long[] scores)
		{
			File.WriteAllLines(path, scores.Select(score => score.ToString()));
		}

		[Fact]
		public void StartShowsSplashThenTitleFor150FramesEachThenTheMenu()
		{
			// With frames[k] drawn after k lines, 301 lines reach frames[299], the first menu
			// frame.
			List<string> output = Play(Script(Repeat("", 301)));
			List<string> frames = Frames(output);
			Assert.Equal("music solo_choice.mp3 playing", output[0]);
			Assert.Contains("system loaded content", output);
			Assert.Contains("jalsanex logo.png@480,272", frames[148]);
			Assert.Contains("title.png@480,272", frames[149]);
			Assert.Contains("title.png@480,272", frames[298]);
			Assert.Contains("classicmenuicon.png@640,182", frames[299]);
			Assert.Equal("sound meltdownmoon.wav", output[output.IndexOf(frames[299]) - 1]);
		}

		[Fact]
		public void MenuMovesByPressAndStickAndStopsAtBothEnds()
		{
			// Each expected name after the first is the focus after one more line. A repeated
			// "right" moves once. A stick value moves once and moves again only after coming back
			// to 0. Presses past either end leave the focus where it is.
			List<string> frames = Frames(Play(Script(ToMenu, new[] { "right", "", "analog=0.7", "analog=0.9", "analog=0", "analog=0.6",
				"right", "right", "", "right", "left", "analog=-0.8", "analog=0", "analog=-0.8", "left", "", "left" })));
			string[] expected = { "classic", "fall", "fall", "help", "help", "help", "scores",
				"fallscores", "fallscores", "fallscores", "fallscores", "scores", "help", "help", "fall", "classic", "classic", "classic" };
			Assert.Equal(expected.Select(name => name + "menuicon.png@640,182"), frames.Skip(4).Select(Focused));
		}

		[Fact]
		public void ClassicGameEndsOnAnAsteroidAndSavesAndShowsTheTable()
		{
			// A tie with the last entry goes above it, so a score of 0 takes the last place.
			string path = "/Documents/scores.scr";
			WriteTable(path, 40, 30, 20, 10, 0);
			// The contents are expected unchanged, so this old write time is what shows the table
			// was saved again.
			File.SetLastWriteTimeUtc(path, DateTime.UnixEpoch);
			// The cross after ToMenu starts a classic game, so frames[5] is its first frame; the
			// forty R lines are where it is expected to end.
			List<string> output = Play(Script(ToMenu, new[] { "cross" }, Repeat("r", 40), new[] { "cross", "" }));
			List<string> frames = Frames(output);
			Assert.Contains("\"SCORE 0\"", frames[5]);
			Assert.Contains("\"LEVEL 1\"", frames[5]);
			string over = frames.First(frame => frame.Contains("\"You Scored:\""));
			Assert.Contains("\"0\"", over);
			Assert.Contains("\"press x to continue\"", over);
			Assert.Contains("sound highscore.wav", output);
			Assert.True(File.GetLastWriteTimeUtc(path) > DateTime.UnixEpoch);
			Assert.Equal(new[] { "40", "30", "20", "10", "0" }, File.ReadAllLines(path));
			Assert.Contains("\"Classic Moon:\"", frames.Last());
		}

		[Fact]
		public void FallGameCountsDownToTimeUpAndPutsTheScoreInTheTable()
		{
			string path = "/Documents/scoresFall.scr";
			// A score of 0 fits between 10 and -10, so -20 drops off the five-entry table.
			WriteTable(path, 30, 20, 10, -10, -20);
			List<string> output = Play(Script(ToMenu, new[] { "right", "", "cross" }, Repeat("left", 20), Repeat("", 490), new[] { "cross", "" }));
			List<string> frames = Frames(output);
			Assert.Contains("\"TIME LEFT 500\"", frames[7]);
			Assert.Contains("\"TIME LEFT 499\"", frames[8]);
			string over = frames.First(frame => frame.Contains("\"TIME UP\""));
			Assert.Contains("\"TIME LEFT 0\"", over);
			Assert.Contains("sound highscore.wav", output);
			Assert.Equal(new[] { "30", "20", "10", "0", "-10" }, File.ReadAllLines(path));
			Assert.Contains("\"Moon Fall:\"", frames.Last());
			Assert.Contains("\"0\"", frames.Last());
		}

		[Fact]
		public void HelpTurnsItsFourPagesThenShowsTheMenu()
		{
			// Two rights focus Help. The first cross opens help_0, the next three turn to help_1
			// to help_3, and the fifth returns to the menu.
			List<string> frames = Frames(Play(Script(ToMenu, new[] { "right", "", "right", "", "cross", "", "cross", "", "cross", "", "cross", "", "cross", "" })));
			List<string> pages = frames.SelectMany(frame => frame.Split(", ")).Where(entry => entry.StartsWith("help_")).Distinct().ToList();
			Assert.Equal(new[] { "help_0.png@480,272", "help_1.png@480,272", "help_2.png@480,272", "help_3.png@480,272" }, pages);
			Assert.Equal("helpmenuicon.png@640,182", Focused(frames.Last()));
		}

		[Fact]
		public void ClassicScoresShowTheSavedTableAndCrossReturnsToTheMenu()
		{
			WriteTable("/Documents/scores.scr", 500, 400, 300, 200, 100);
			// Three rights focus the classic scores; that cross is the eleventh line, so
			// frames[11] shows the table, rows 32 pixels apart.
			List<string> output = Play(Script(ToMenu, new[] { "right", "", "right", "", "right", "", "cross", "", "cross", "" }));
			List<string> frames = Frames(output);
			Assert.Contains("\"Classic Moon:\"@376,304, \"500\"@456,272, \"400\"@456,240, \"300\"@456,208, \"200\"@456,176, \"100\"@456,144", frames[11]);
			Assert.Contains("sound bing_1.wav", output);
			Assert.Equal("scoresmenuicon.png@640,182", Focused(frames.Last()));
		}

		[Fact]
		public void FallScoresShowTheSavedFallTable()
		{
			WriteTable("/Documents/scoresFall.scr", 50, 40, 30, 20, 10);
			List<string> frames = Frames(Play(Script(ToMenu, new[] { "right", "", "right", "", "right", "", "right", "", "cross", "" })));
			Assert.Contains("\"Moon Fall:\"@400,304, \"50\"@464,272, \"40\"@464,240, \"30\"@464,208, \"20\"@464,176, \"10\"@464,144", frames.Last());
		}

		[Fact]
		public void StartPausesTheGameAndStartAgainResumesIt()
		{
			// The cross starts a game, so start is the seventh line and frames[7] the first paused
			// frame; frames[9] follows the second start.
			List<string> output = Play(Script(ToMenu, new[] { "cross", "", "start", "", "start", "" }));
			List<string> frames = Frames(output);
			Assert.Equal("sound game_paused.wav", output[output.IndexOf(frames[7]) - 1]);
			Assert.EndsWith("menu.png@480,272, pausedicon.png@480,272", frames[7]);
			Assert.EndsWith("menu.png@480,272, pausedicon.png@480,272", frames[8]);
			Assert.EndsWith("\"SCORE 0\"@120,0, \"LEVEL 1\"@120,512", frames[9]);
			Assert.EndsWith("\"SCORE 0\"@120,0, \"LEVEL 1\"@120,512", frames.Last());
		}

		[Fact]
		public void SelectPausesTheMusicAndSelectAgainResumesItOncePerPress()
		{
			// Without ToMenu this toggles during the opening screens. The second select is still
			// held and does nothing; after the empty line the third is a new press.
			List<string> output = Play(new[] { "select", "select", "", "select", "" });
			Assert.Equal(new[] { "music solo_choice.mp3 playing", "music solo_choice.mp3 paused", "music solo_choice.mp3 playing" },
				output.Where(line => line.StartsWith("music")));
		}
	}
}
