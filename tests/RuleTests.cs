/*
 * Builds a State or Character directly and calls its rule methods, without the game loop. Board
 * lays out a grid from letter rows, and Pick aims the cursor and melts from there. ShrinkAway
 * finishes melted tiles as the engine's frames would, so refills and falls can be checked step by
 * step.
 */
using Sce.PlayStation.Core.Audio;
using Xunit;

namespace MeltdownMoon.Tests
{
	public class StateTests
	{
		// The sounds a melt, a combo and a reshuffle play, loaded as AppMain.Main loads them.
		static StateTests()
		{
			AppMain.level_up = new Sound("/Application/Resources/level_up.wav").CreatePlayer();
			AppMain.meltdown = new Sound("/Application/Resources/meltdownmoon.wav").CreatePlayer();
		}

		// One letter a tile, R G B Y, a row a string.
		static State Board(int mode, params string[] rows)
		{
			State state = new State();
			state.gameMode = mode;
			for (int y = 0; y < State.grid_height; y++)
			{
				for (int x = 0; x < State.grid_width; x++)
				{
					// R, G, B and Y become 0 to 3, and any other letter gives -1. The grid is
					// indexed [row, column], and each row needs grid_width letters.
					state.grid[y, x] = new Node("RGBY".IndexOf(rows[y][x]));
				}
			}
			return state;
		}

		static int Pick(State state, int x, int y)
		{
			state.x = x;
			state.y = y;
			return state.destroySelected();
		}

		// As Engine.updateP does once a melted tile has shrunk away.
		static void ShrinkAway(State state)
		{
			foreach (Node tile in state.grid)
			{
				if (tile.shrinking)
				{
					tile.shrunk = true;
					tile.size = 0;
				}
			}
		}

		[Fact]
		public void NoLiveSameColouredNeighbourMeltsNothing()
		{
			State state = Board(State.MODE_CLASSIC, "RGRGRGRGR", "GRGRGRGRG", "RGRGYGRGR", "GRGRYRGRG", "RGRGRGRGR", "GRGRGRGRG");
			Assert.Equal(0, Pick(state, 0, 0));
			// A same-coloured neighbour that is already melting does not count.
			state.grid[3, 4].shrinking = true;
			Assert.Equal(0, Pick(state, 4, 2));
			// Nor does a pair with a tile still growing in, whichever of the two is picked, and
			// the board is not reshuffled for it.
			state.grid[3, 4].shrinking = false;
			state.grid[3, 4].grown = false;
			Assert.Equal(0, Pick(state, 4, 2));
			Assert.Equal(0, Pick(state, 4, 3));
			Assert.Equal(0, state.score);
			Assert.False(state.grid[2, 4].shrinking);
			Assert.False(state.grid[0, 0].shrinking);
			Assert.True(state.grid[0, 0].grown);
		}

		[Fact]
		public void DestroyClearsTheConnectedGrownTilesAndScoresByChainAndLevel()
		{
			State state = Board(State.MODE_CLASSIC, "RRBGRGRGR", "GRRRGRGRG", "RGBGRGRGR", "GRGRGRGRG", "RGRGRBRGR", "GRGRBGGRG");
			state.level = 3;
			// This tile, not yet grown, cuts the red run, so the red at [1,3] beyond it stays and
			// only three tiles melt.
			state.grid[1, 2].grown = false;
			state.destroy(State.TYPE_RED, 0, 0);
			// 1*1.9, 1.5*1.9 and 2*1.9, each truncated: 1 + 2 + 3.
			Assert.Equal(6, state.score);
			for (int y = 0; y < State.grid_height; y++)
			{
				for (int x = 0; x < State.grid_width; x++)
				{
					bool melted = (x == 0 && y == 0) || (x == 1 && y == 0) || (x == 1 && y == 1);
					Assert.Equal(melted, state.grid[y, x].shrinking);
				}
			}
		}

		[Fact]
		public void ClassicRefillsClearedTilesOnlyOnceTheCountPassesFive()
		{
			State state = Board(State.MODE_CLASSIC, "GGRGRGRGR", "RBGRGBGRG", "GRBGRRBGR", "RGRBRRGRG", "GRGRGBRGR", "YYRGRGYBB");
			Assert.Equal(2, Pick(state, 0, 0));
			ShrinkAway(state);
			// Four reds melt here, yet 6 is expected, the earlier pair included; the pair's cells
			// are not refilled yet.
			Assert.Equal(6, Pick(state, 4, 2));
			Assert.True(state.grid[0, 0].shrunk);
			ShrinkAway(state);
			// Only with this pick do the cells already shrunk start growing again, while the
			// yellow pair just picked is still melting.
			Assert.Equal(2, Pick(state, 0, 5));
			foreach (Node tile in new[] { state.grid[0, 0], state.grid[0, 1], state.grid[2, 4], state.grid[3, 5] })
			{
				Assert.False(tile.shrinking);
				Assert.True(tile.growing);
				Assert.False(tile.grown);
			}
			Assert.True(state.grid[5, 0].shrinking);
			Assert.True(state.grid[5, 7].grown);
		}

		[Fact]
		public void FallMovesEachColumnDownIntoTheClearedCells()
		{
			State state = Board(State.MODE_FALL, "YRGRGRGRG", "YGRGRGRGR", "GRGRGRGRG", "BGRGRGRGR", "RBGRGRGRG", "RGRGRGRBB");
			// The two reds at the foot of column 0 melt. The four tiles above drop two rows in
			// order, and the top two cells are left empty at size 0.
			Pick(state, 0, 5);
			Assert.Equal(new[] { State.TYPE_YELLOW, State.TYPE_YELLOW, State.TYPE_GREEN, State.TYPE_BLUE },
				new[] { state.grid[2, 0].colour, state.grid[3, 0].colour, state.grid[4, 0].colour, state.grid[5, 0].colour });
			for (int y = 2; y < State.grid_height; y++)
			{
				Assert.Equal(2, state.grid[y, 0].fallFar);
				Assert.False(state.grid[y, 0].shrinking);
			}
			for (int y = 0; y < 2; y++)
			{
				Assert.True(state.grid[y, 0].shrinking && state.grid[y, 0].shrunk);
				Assert.Equal(0, state.grid[y, 0].size);
			}
			Assert.Equal(0, state.grid[5, 1].fallFar);
			Assert.True(state.grid[5, 1].grown);
		}

		[Fact]
		public void MeltingTheLastPairReshufflesTheBoard()
		{
			string[] onePair = { "RGRGRGRGR", "GRGRGRGRG", "RGRGRGRGR", "GRGRGRGRG", "RGRGRGRGB", "GRGRGRGRB" };
			State classic = Board(State.MODE_CLASSIC, onePair);
			// After the only pair melts no pair is left, and the board is expected to regrow, with
			// 100 added to the 2 for the pair.
			Pick(classic, 8, 5);
			Assert.Equal(2 + 100, classic.score);
			Assert.False(classic.grid[0, 0].grown);

			State fall = Board(State.MODE_FALL, onePair);
			// The clock is set low here so that its return to 500 shows the reshuffle.
			fall.clock = 10;
			Pick(fall, 8, 5);
			Assert.Equal(1, fall.level);
			Assert.Equal(500, fall.clock);
			Assert.False(fall.grid[0, 0].grown);
		}
	}

	public class CharacterTests
	{
		static Character At(float x, float y, float size)
		{
			Character character = new Character(Character.TYPE_BAD);
			character.locSize = new Sce.PlayStation.Core.Rectangle(x, y, size, size);
			return character;
		}

		[Fact]
		public void UpdateRemovesShrunkOffScreenAndOldCharacters()
		{
			Assert.False(At(100, 100, 10).update(960, 544));
			Character shrinking = At(100, 100, 2);
			shrinking.shrink = 1;
			Assert.True(shrinking.update(960, 544));
			// Each of these sits 31 pixels past the right or bottom edge of the 960 by 544 screen.
			Assert.True(At(991, 100, 10).update(960, 544));
			Assert.True(At(100, 575, 10).update(960, 544));
			Character old = At(100, 100, 10);
			old.age = 1000;
			Assert.True(old.update(960, 544));
		}

		[Fact]
		public void DecayMovesEachSpeedTowardZero()
		{
			Character smoke = At(100, 100, 10);
			smoke.decay = 1;
			smoke.speed = new Sce.PlayStation.Core.Vector2(1, -1);
			smoke.update(960, 544);
			// With decay 1, one update scales each component by 0.98 toward zero, checked to four
			// decimals.
			Assert.Equal(0.98f, smoke.speed.X, 4);
			Assert.Equal(-0.98f, smoke.speed.Y, 4);
		}

		[Fact]
		public void BoundKeepsTheRectangleOnScreen()
		{
			Character far = At(1000, 600, 10);
			// The square stops at the screen size less its own size, 960 - 10 = 950 and 544 - 10 =
			// 534; one past the near edges stops at 0.
			far.bound(960, 544);
			Assert.Equal(950, far.locSize.X);
			Assert.Equal(534, far.locSize.Y);
			Character near = At(-5, -5, 10);
			near.bound(960, 544);
			Assert.Equal(0, near.locSize.X);
			Assert.Equal(0, near.locSize.Y);
		}
	}
}
