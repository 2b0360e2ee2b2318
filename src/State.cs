/*
 * Holds one play session: a 6-row by 9-column grid of Nodes indexed [row, column], the selected
 * cell x,y, and the score, level, clock, mode and screen state. destroySelected is the entry
 * point. It checks the selected cell, flood-fills its colour through destroy, and destroy updates
 * score and level through scoreAndLevel. In fall mode, fallIntoKilled then pulls cells down.
 * checkForFailureCondition refills the board when no matching pair is left. randomize must run
 * before any other grid method, because the grid starts full of nulls.
 */
using System;

namespace MeltdownMoon
{
	public class State
	{
		public const int TYPE_NONE =-1;
		public const int TYPE_RED=0;
		public const int TYPE_GREEN=1;
		public const int TYPE_BLUE=2;
		public const int TYPE_YELLOW=3;
		
		public int combo_bonus;
		public float spx=0;
		public float spy=0;
		public float spv=0;
		public int flying=0;
		public int shields=0;
		public int x = 0;
		public int y = 0;
		public float playerPosX=0;
		public float playerPosY=0;
		public float playerTPosX=0;
		public float playerTPosY=0;
		/// <summary>
		/// clockMax is static, so it is already 500 when this instance field is set.
		/// </summary>
		public int clock=clockMax;
		public long timer;
		public bool clear;
		public bool victory;
		public int level=0;
		public long score=0L;
		private int killed;
		/// <summary>
		/// Static fields are set before instance fields, so the 6x9 size is in place here.
		/// </summary>
		public Node[,] grid=new Node[grid_height,grid_width];
		public static int grid_width=9;
		public static int grid_height=6;
		public static int MODE_CLASSIC = 0;
		public static int MODE_FALL = 1;
		/// <summary>
		/// MODE_EASY and MODE_HARD are colour counts passed to randomize: 6 colours (0..5) or 4
		/// colours (0..3).
		/// </summary>
		public static int MODE_EASY = 6;
		public static int MODE_HARD = 4;
		public int gameMode=MODE_CLASSIC;
		public int dificulty = MODE_EASY;
		public int TYPE_MAX=6;
		public static int STATE_MENU=0;
		public static int STATE_GAME=1;
		public static int STATE_EXIT=2;
		public static int STATE_SCORES=3;
        public static int STATE_INTRO = 4;
		public static int STATE_QUIT_TO_MENU = 5;
		public static int STATE_GAME_OVER = 6;
		public static int STATE_SCORES_FALL=7;
        public int state = STATE_INTRO;
		private static int clockMax = 500;
		private Random r = new Random();

		/// <summary>
		/// UP is left at its default of 0, which matches DIR_UP and the starting pdir.
		/// </summary>
		public int UP;
		public int LEFT=1;
        public int DOWN = 2;
        public int RIGHT = 3;
        public int NODIR = 4;
        public int pdir = 0;
        public void setState(int state)
        {
			AppMain.transition();
            this.state = state;
        }
		
		/// <summary>
		/// Every cell gets a colour in 0..mode-1 and a direction in 0..3, and starts at size 0 and
		/// not grown. destroy and the neighbour checks skip cells that are not grown.
		/// </summary>
		public void randomize(int mode) {
			clock=clockMax;
            for (int x = 0; x < grid_width; x++)
            {
                for (int y = 0; y < grid_height; y++)
                {
                        grid[y, x] = new Node(r.Next(mode));
                        grid[y, x].direction = r.Next(4);
                        grid[y, x].size = 0f;
                        grid[y, x].growing = true;
                        grid[y, x].grown = false;
                }
            }
		}

        /// <summary>
        /// Replaces only cells that are both shrinking and shrunk with fresh cells. The fresh cells
        /// always use 4 colours, whatever the difficulty.
        /// </summary>
        private void resetKilled()
        {
            for (int x = 0; x < grid_width; x++)
            {
                for (int y = 0; y < grid_height; y++)
                {
					if(grid[y,x].shrinking ) {
						if(grid[y,x].shrunk ) {
	                        grid[y, x] = new Node(r.Next(MODE_HARD));
	                        grid[y, x].direction = r.Next(4);
	                        grid[y, x].size = 0f;
	                        grid[y, x].growing = true;
	                        grid[y, x].grown = false;
							grid[y,x].shrinking=false;
							grid[y,x].shrunk=false;
						}
					}
                }
            }			
		}

        /// <summary>
        /// Each column is scanned from the bottom up. A gap copies in the nearest intact cell above
        /// it, and that source is marked fell, which makes it a gap for higher cells. For example,
        /// with rows 4 and 5 destroyed, row 5 takes row 3, row 4 takes row 2, row 3 takes row 1,
        /// and row 2 takes row 0, each with fallFar 2. The second pass then empties rows 0 and 1.
        /// </summary>
        private void fallIntoKilled()
        {
            for (int x = 0; x < grid_width; x++)
            {
                for (int y = grid_height - 1; y > -1; y--)
                {
                    if ((grid[y, x].shrinking) || (grid[y, x].fell))
                    {
                        for (int y2 = y - 1; y2 > -1; y2--)
                        {
                            if ((!grid[y2, x].shrinking) && (!grid[y2, x].shrunk) && (!grid[y2, x].fell))
                            {
                                grid[y, x] = new Node(grid[y2, x].colour);
                                grid[y, x].direction = grid[y2, x].direction;
                                grid[y, x].size = 1f;
                                grid[y, x].growing = true;
                                grid[y, x].grown = true;
                                grid[y, x].shrinking = false;
                                grid[y, x].shrunk = false;
                                grid[y, x].fallFar = y - y2;
                                grid[y2, x].fell = true;
                                break;
                            }
                        }
                    }
                }
            }
            for (int x = 0; x < grid_width; x++)
            {
                for (int y = grid_height - 1; y > -1; y--)
                {
                    if (grid[y, x].fell)
                    {
                        grid[y, x].size = 0f;
                        grid[y, x].fell = false;
                        grid[y, x].shrunk = true;
                        grid[y, x].shrinking = true;
                    }
                }
            }
        }
		
		/// <summary>
		/// Acts on the selected cell (x, y) once it has grown and has at least one live, grown
		/// same-colour orthogonal neighbour, otherwise it returns 0. killed is reset only here, so
		/// the returned count carries over between picks.
		/// </summary>
		public int destroySelected() {
			// Counts the live, grown orthogonal neighbours that share the selected colour.
			int found=0;
            if ((y < (grid_height - 1)) && (grid[(y + 1), x].colour == grid[y, x].colour))
            {
                if (!grid[y + 1, x].shrinking && grid[y + 1, x].grown)
                {
                    found++;
                }
            }
            if ((y > 0) && (grid[y - 1, x].colour == grid[y, x].colour))
            {
                if (!grid[y - 1, x].shrinking && grid[y - 1, x].grown)
                {
                    found++;
                }
            }
            if ((x < (grid_width - 1))  && (grid[y, x + 1].colour == grid[y, x].colour))
            {
                if (!grid[y, x + 1].shrinking && grid[y, x + 1].grown)
                {
                    found++;
                }
            }
            if ((x > 0)  && (grid[y, x - 1].colour == grid[y, x].colour))
            {
                if (!grid[y, x - 1].shrinking && grid[y, x - 1].grown)
                {
                    found++;
                }
            }
			if(found<1 || !grid[y,x].grown) {
				return 0;
			}
			// Cells emptied by earlier picks stay shrunk until a pick arrives with a carried count
			// above 5.
			if((killed>5)&&(gameMode==MODE_CLASSIC)) {
				killed=0;
				resetKilled();
			}
			destroy(grid[y,x].colour,x,y);
            if (gameMode == MODE_FALL)
            {
                fallIntoKilled();
            }

			checkForFailureCondition();
			// On every third combo, the bonus popup shows instead of the combo one. Counts 1 and 2
			// show the combo popup, and count 3 shows the bonus.
			if((killed>6)&&(gameMode==MODE_CLASSIC)) {
				Engine.avatarClap();
				this.combo_bonus++;
				if((combo_bonus%3)==0) {
				    Engine.showInfo(Character.TYPE_BONUS);
				} else {
				    Engine.showInfo(Character.TYPE_COMBO);
				}
			}
			return killed;
		}

		/// <summary>
		/// Recursive four-way flood fill. The cell is marked shrinking before the recursion, so it
		/// is never counted twice. A cell scores (int)((killed*0.5+1)*(level*0.3+1)), so later
		/// cells in one chain are worth more. For example, killed 2 at level 3 scores (int)(2*1.9)
		/// = 3.
		/// </summary>
		public void destroy(int col, int x, int y) {
			if (x<0 || x>grid_width-1) {
				return;
			}
			if (y<0 || y>grid_height-1) {
				return;
			}
			if(grid[y,x].colour==col&&!grid[y,x].shrinking&&grid[y,x].grown ) {
				grid[y,x].shrinking=true;
				grid[y,x].shrunk=false;
                grid[y, x].growing = false;
                grid[y, x].grown = false;
                score += (int)((1 * ((killed*0.5) + 1) * ((level*0.3) + 1)));
				scoreAndLevel();
				killed++;
				destroy(col, x+1, y  );
				destroy(col, x  , y+1);
				destroy(col, x-1, y  );
				destroy(col, x  , y-1);
			}
		}
		
		/// <summary>
		/// Only classic mode levels up here, to score/100 while that stays below 100. A score of
		/// 1250 makes level 12. The level can skip values, and the fuel call then happens only if
		/// the new level is a multiple of 5. The unlock requests repeat on every level-up past each
		/// threshold.
		/// </summary>
		public void scoreAndLevel() {
            if (gameMode == MODE_CLASSIC)
            {
                if (score > 10000L)
                {
					Engine.unlock(1058);
                }
                if (score > 20000L)
                {
					Engine.unlock(1059);
                }
                long level2 = (score/100L);
                if ((level < level2) && (level2 < 100L))
                {
					Engine.showInfo(Character.TYPE_LEVEL);
                    level = (int)level2;
					Engine.avatarDance();
                    if (level % 5 == 0)
                    {
                        Engine.fuel();
                    }
                    if (level >= 9)
                    {
						Engine.unlock(1050);
                    }
                    if (level >= 19)
                    {
						Engine.unlock(1051);
                    }
                    if (level >= 29)
                    {
						Engine.unlock(1052);
                    }
                    if (level >= 49)
                    {
						Engine.unlock(1053);
                    }
                    if (level >= 98)
                    {
						Engine.unlock(1054);
                    }
                }
            }
		}

		/// <summary>
		/// Returns as soon as any live, grown cell has a matching live, grown neighbour. Otherwise
		/// the board is rebuilt with dificulty colours. Fall mode then raises the level, to at most
		/// 101, and resets the clock. Classic mode instead adds 100 points, and this does not go
		/// through scoreAndLevel.
		/// </summary>
		void checkForFailureCondition ()
		{
			for(int x=0;x<grid_width;x++) {
				for(int y=0;y<grid_height;y++) {
					if(!grid[y,x].shrinking&&grid[y,x].grown ) {
						if(y<grid_height-1) {
							if(grid[y,x].colour==grid[y+1,x].colour&&!grid[y+1,x].shrinking&&grid[y+1,x].grown ) {
								return;
							}
						}
						if(y>1) {
							if(grid[y,x].colour==grid[y-1,x].colour&&!grid[y-1,x].shrinking&&grid[y-1,x].grown ) {
								return;
							}
						}
						if(x<grid_width-1) {
							if(grid[y,x].colour==grid[y,x+1].colour&&!grid[y,x+1].shrinking&&grid[y,x+1].grown ) {
								return;
							}
						}
						if(x>1) {
							if(grid[y,x].colour==grid[y,x-1].colour&&!grid[y,x-1].shrinking&&grid[y,x-1].grown ) {
								return;
							}
						}
					}
				}
			}
			randomize(dificulty);
            if(gameMode==MODE_FALL) {
				if(level<101) {
					level++;
				}
				Engine.showInfo(Character.TYPE_LEVEL);
                Engine.fuel();
				clock=clockMax;
			} else {
				score += 100;
				Engine.unlock(1049);
				AppMain.meltdown.Play();
			}
			
		}

        private void setPlayerTarget(int x, int y)
        {
            this.playerTPosX = x;
            this.playerTPosY = y;
        }

        /// <summary>
        /// Moves one unit per call, finishing X before Y. From (0,0) toward (2,1), the steps go
        /// right, right, down, and then pdir becomes NODIR within 0.1 of the target.
        /// </summary>
        private void updatePlayerPos()
        {
            float movX = (this.playerTPosX - this.playerPosX);
            float movY = (this.playerTPosY - this.playerPosY);
            if (movX > 0.1)
            {
                this.pdir = this.RIGHT;
                this.playerPosX++;
            }
            else if (movX < -0.1)
            {
                this.pdir = this.LEFT;
                this.playerPosX--;
            }
            else if (movY > 0.1)
            {
                this.pdir = this.DOWN;
                this.playerPosY++;
            }
            else if (movY < -0.1)
            {
                this.pdir = this.UP;
                this.playerPosY--;
            }
            else
            {
                this.pdir = this.NODIR;
            }
        }
	}
}
