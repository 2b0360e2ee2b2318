/*
 * Runs the game's screens as one state machine: Update reads input and advances play or menus once
 * per frame, and draw rebuilds the GameEngine2D scene from the same shared state. LoadContent
 * loads the textures, the font map and both saved high-score tables, and derives the tile size and
 * grid offsets that all drawing and collision maths use. During play, updateP animates grid tiles
 * and moves asteroids, pickups, explosions and particles held in static lists, while actionGame
 * applies thrust, gravity, melting and the fall-mode clock. At game over the score goes into a
 * five-entry table for the active mode, which is saved to a file and shown on the score screens
 * with the new entry highlighted.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Sce.PlayStation.HighLevel.GameEngine2D;
using Sce.PlayStation.HighLevel.GameEngine2D.Base;
using Sce.PlayStation.Core;
using Sce.PlayStation.Core.Audio;
using Sce.PlayStation.Core.Graphics;
using Sce.PlayStation.Core.Imaging;
using Sce.PlayStation.Core.Input;
using System.IO;
using Math = System.Math;

namespace MeltdownMoon
{
    public class Engine
    {
        /*
         * storage
         */
        private static String scorepath = "/Documents/scores.scr";
        /// <summary>
        /// Both score files hold one whole number per line, read back in order by LoadContent and
        /// rewritten in full by the two save methods.
        /// </summary>
        private static String scorepathfall = "/Documents/scoresFall.scr";

        /// <summary>
        /// Default table, highest first; the insertion in the save methods relies on this
        /// descending order. A score file with fewer than five lines replaces only the leading
        /// entries.
        /// </summary>
        private long[] hscores = new long[] { 48157, 26724, 3567, 196, 49 };
        /// <summary>
        /// Separate table for fall mode, with the same defaults and the same descending order.
        /// </summary>
        private long[] hscoresFall = new long[] { 48157, 26724, 3567, 196, 49 };

        /*
         * Randomness provider
         */
        static Sce.PlayStation.HighLevel.GameEngine2D.Base.Math.RandGenerator r = new Sce.PlayStation.HighLevel.GameEngine2D.Base.Math.RandGenerator(0);

        /*
         * cache
         */
        private static FontMap fm = null;
        /// <summary>
        /// Reassigned after the font map is built; the drawing code uses it only to measure text
        /// width for centring labels.
        /// </summary>
        private static Font f = null;

        /*
         * textures
         */
        //menu
        private static TextureInfo backgroundTexture;
        private static TextureInfo backfade;

        public static TextureInfo pausedicon;
        public static TextureInfo manboost;
        public static TextureInfo mi1;
        public static TextureInfo mi2;
        public static TextureInfo mi3;
        public static TextureInfo mi4;
        public static TextureInfo mi5;

        public static TextureInfo combo_up;
        public static TextureInfo level_up;
        public static TextureInfo combo_bonus;



        public static TextureInfo character;
        public static TextureInfo spaceman;

        public static TextureInfo asteroid;

        public static TextureInfo smoke;
        public static TextureInfo fire;

        public static TextureInfo red;
        public static TextureInfo green;
        public static TextureInfo blue;
        public static TextureInfo yellow;
        public static TextureInfo black;

        public static TextureInfo menu;

        public static TextureInfo profilepic = null;
        /// <summary>
        /// Stays null until LoadContent runs; the intro branch of draw returns early while it is
        /// null.
        /// </summary>
        public static TextureInfo titlepic = null;
        static TextureInfo helpimg0;
        static TextureInfo helpimg1;
        static TextureInfo helpimg2;
        static TextureInfo helpimg3;
        static TextureInfo scores;
        static TextureInfo splashpic;

        /// <summary>
        /// Full-screen rectangle set in LoadContent, used for the background and the fade layer.
        /// </summary>
        Rectangle viewportRect;

        /*
         * screen values
         */

        static int width;
        /// <summary>
        /// The tile side in pixels and the offsets that centre the grid on screen are all set once
        /// in LoadContent and read by both update and draw code.
        /// </summary>
        static int height;
        static int xoff;
        static int yoff;
        static int tilew;

        /*
         * other vars
         */
        bool helpActive;
        
        /// <summary>
        /// Index of the centred main-menu entry: 0 classic, 1 fall, 2 help, 3 classic scores, 4
        /// fall scores. The clamps in Update keep it from 0 to 4.
        /// </summary>
        int menuoffset = 0;

        /// <summary>
        /// Current help image, 0 to 3; actionHelp advances it and closes help when it reaches 4.
        /// </summary>
        int helpPage;

        /// <summary>
        /// NewLevel runs before LoadContent, so on first construction width and the offsets are
        /// still zero and the spawn point it sets is 0,0. Each game started from the menu calls
        /// NewLevel again, with real sizes.
        /// </summary>
        public Engine(int width, int height)
        {
            /*
             *  boot all the things
             */
            NewLevel();
            LoadContent(width, height);
            Console.WriteLine("system loaded content");
        }

        /// <summary>
        /// Particles are kept apart from characters so each list can be drawn as one SpriteList
        /// batch; being static, they are shared by all Engine instances.
        /// </summary>
        static List<Character> smoke_c = new List<Character>();
        static List<Character> fire_c = new List<Character>();

        /// <summary>
        /// Only its X is moved and bounded, in actionGame; the drawn spaceman follows gamestate.spx
        /// and spy instead.
        /// </summary>
        Character player = new Character(0);

        bool reset = true;

        /// <summary>
        /// Animation clock: each Update adds exactly 0.1, whichever state it is in, and the draw
        /// code feeds it into sine waves for wobble and rotation.
        /// </summary>
        double egtf = 0;

        bool reset_menu = true;

        /// <summary>
        /// Horizontal input set by caller code; actionGame moves the spaceman by twice this value
        /// per update.
        /// </summary>
        public float xval = 0;
        public float yval = 0;

        protected void LoadContent(int _width, int _height)
        {
            //set  textures
            backgroundTexture = new TextureInfo(new Texture2D("/Application/Resources/background.png", false));
            backfade = new TextureInfo(new Texture2D("/Application/Resources/backfade.png", false));
            character = new TextureInfo(new Texture2D("/Application/Resources/character.png", false));
            scores = new TextureInfo(new Texture2D("/Application/Resources/scores.png", false));
            red    = new TextureInfo(new Texture2D("/Application/Resources/red.png", false));
            green = new TextureInfo(new Texture2D("/Application/Resources/green.png", false));
            blue = new TextureInfo(new Texture2D("/Application/Resources/blue.png", false));
            yellow = new TextureInfo(new Texture2D("/Application/Resources/yellow.png", false));
            black = new TextureInfo(new Texture2D("/Application/Resources/black.png", false));
            
            titlepic = new TextureInfo(new Texture2D("/Application/Resources/title.png", false));
            menu = new TextureInfo(new Texture2D("/Application/Resources/menu.png", false));
            spaceman = new TextureInfo(new Texture2D("/Application/Resources/spaceman.png", false));
            asteroid = new TextureInfo(new Texture2D("/Application/Resources/asteroid.png", false));
            smoke = new TextureInfo(new Texture2D("/Application/Resources/smoke.png", false));
            fire = new TextureInfo(new Texture2D("/Application/Resources/fireball.png", false));

            combo_up = new TextureInfo(new Texture2D("/Application/Resources/combo_up.png", false));
            level_up = new TextureInfo(new Texture2D("/Application/Resources/level_up.png", false));
            combo_bonus = new TextureInfo(new Texture2D("/Application/Resources/combo_bonus.png", false));

            mi1 = new TextureInfo(new Texture2D("/Application/Resources/classicmenuicon.png", false));
            mi2 = new TextureInfo(new Texture2D("/Application/Resources/fallmenuicon.png", false));
            mi3 = new TextureInfo(new Texture2D("/Application/Resources/helpmenuicon.png", false));
            mi4 = new TextureInfo(new Texture2D("/Application/Resources/scoresmenuicon.png", false));
            mi5 = new TextureInfo(new Texture2D("/Application/Resources/fallscoresmenuicon.png", false));

            manboost = new TextureInfo(new Texture2D("/Application/Resources/manboost.png", false));
            pausedicon = new TextureInfo(new Texture2D("/Application/Resources/pausedicon.png", false));

            helpimg0 = new TextureInfo(new Texture2D("/Application/Resources/help_0.png", false));
            helpimg1 = new TextureInfo(new Texture2D("/Application/Resources/help_1.png", false));
            helpimg2 = new TextureInfo(new Texture2D("/Application/Resources/help_2.png", false));
            helpimg3 = new TextureInfo(new Texture2D("/Application/Resources/help_3.png", false));
            splashpic = new TextureInfo(new Texture2D("/Application/Resources/jalsanex logo.png", false));

            // Only the splash image gets linear filtering; it is drawn stretched to the whole
            // screen.
            splashpic.Texture.SetFilter(TextureFilterMode.Linear);
                        /*
             * fonts & fontmaps
             */
            /*
             * FontMaps
             */
            //supported char list for game
            f = new Font("/Application/Resources/font.ttf", 32, FontStyle.Bold);
            // Glyph size is a twentieth of the screen width. Every label drawn through fm uses
            // only characters from this set: digits, letters, colon, space and angle brackets.
            fm = new FontMap(f, "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz: <>", _width / 20);

            f = new Font("/Application/Resources/font.ttf", 32, FontStyle.Bold);
            /*
             *set screen sizes for game play
             */
            width = _width;
            height = _height;
            // Lines are parsed in order into slots 0, 1, 2 and so on, so the file must hold at
            // most five lines, each a whole number. A shorter file leaves the remaining defaults
            // in place.
            if (File.Exists(scorepath))
            {
                String[] scorelines = File.ReadAllLines(scorepath);
                int i = 0;
                foreach (String line in scorelines)
                {
                    hscores[i++] = long.Parse(line);
                }
            }
            if (File.Exists(scorepathfall))
            {
                String[] scorelines = File.ReadAllLines(scorepathfall);
                int i = 0;
                foreach (String line in scorelines)
                {
                    hscoresFall[i++] = long.Parse(line);
                }
            }
            tilew = 40;
            // Integer maths, left to right: for a 960-pixel width and a grid 12 tiles wide, 960 /
            // 100 is 9, times 80 is 720, divided by 12 gives 60, so the grid spans 720 pixels.
            tilew = (width) / 100 * 80 / State.grid_width;
            // Centres the grid: in that example (960 - 720) / 2 = 120. yoff does the same
            // vertically with the grid height.
            xoff = (width - tilew * State.grid_width) / 2;
            yoff = (height - tilew * State.grid_height) / 2;

            viewportRect = new Rectangle(0, 0, width, height);

        }

        /// <summary>
        /// Rebuilds the grid through State with the current difficulty, starts a fresh characters
        /// list and places the spaceman at the screen centre, expressed relative to the grid's
        /// top-left corner, which is the space spx and spy use.
        /// </summary>
        protected void NewLevel()
        {
            avatarDance();
            gamestate.randomize(gamestate.dificulty);
            characters = new List<Character>();
            gamestate.spx = width / 2 - xoff;
            gamestate.spy = height / 2 - yoff;
            gamestate.level = 0;
            gamestate.score = 0;
            gamestate.combo_bonus = 0;
            gamestate.shields = 0;
        }


        public static void avatarDance()
        {
        }
        public static void avatarClap()
        {
        }
        private void avatarWalk()
        {
        }

        private void avatarIdle()
        {
        }

        bool backToNil;

        int autoin = 0;
        /// <summary>
        /// True only on the frame Cross goes down, so holding the button does not repeat a menu,
        /// help or score-screen action.
        /// </summary>
        public bool istap()
        {
            return Input2.GamePad0.Cross.Press;
        }

        /// <summary>
        /// Counts updateP calls; its parity halves how often explosions emit fire.
        /// </summary>
        private int tick;

        /// <summary>
        /// Advances one frame. During play, updateP runs first (tile animation, entities,
        /// collisions) and actionGame later in the same call (movement, melting, clock). Both are
        /// held back while help is showing. Branches that return early still add their 0.1 to egtf
        /// before returning.
        /// </summary>
        public void Update(float gameTime)
        {
            if (gamestate.state == State.STATE_GAME && !helpActive)
            {
                // Collisions in updateP therefore use the position that actionGame set on the
                // previous update.
                updateP(gameTime);
            }
            if (gamestate.state == State.STATE_INTRO)
            {
                // Counts updates on the intro screen; reaching 150 advances the intro as if Cross
                // had been tapped, and either way the count restarts.
                autoin++;
                if (istap() || autoin == 150)
                {
                    autoin = 0;
                    incount++;
                    // incount 1 moves from the splash to the title image, since draw picks the
                    // picture by incount; incount 2 plays the theme and leaves for the menu.
                    if (incount != 2)
                    {
                        AppMain.transition();
                    }
                    if (incount == 2)
                    {
                        AppMain.meltdown.Play();
                        gamestate.setState(State.STATE_MENU);
                    }
                }
                egtf += 0.1;
                return;
            }
            else if (gamestate.state == State.STATE_SCORES || gamestate.state == State.STATE_SCORES_FALL)
            {
                // A Cross press leaves either score table for the menu.
                if (istap())
                {
                    gamestate.setState(State.STATE_MENU);
                    AppMain.bing_1.Play();
                }
                egtf += 0.1;
                return;
            }


            else if (gamestate.state == State.STATE_GAME_OVER)
            {
                if (istap() && istap())
                {
                    // Goes to the score table of the mode that just ended, where the entry saved
                    // at game over is highlighted.
                    if (gamestate.gameMode == State.MODE_CLASSIC)
                    {
                        gamestate.setState(State.STATE_SCORES);
                    }
                    if (gamestate.gameMode == State.MODE_FALL)
                    {
                        gamestate.setState(State.STATE_SCORES_FALL);
                    }
                    AppMain.bing_2.Play();
                }
            }
            else if (gamestate.state == State.STATE_GAME)
            {
                // start is a one-shot flag read and cleared by isStart. While help is showing
                // isStart is not called, so a raised flag stays set and pauses the game once help
                // closes.
                if (!helpActive && isStart())
                {
                    AppMain.game_paused.Play();
                    gamestate.setState(State.STATE_QUIT_TO_MENU);
                }
                // Still runs on the update that switches to the pause state; later updates in that
                // state skip it, so play freezes.
                actionGame(gameTime);
            }
            else if (gamestate.state == State.STATE_MENU)
            {
                // actionMenu returns true while help is showing, having already handled the tap,
                // so the menu cursor neither moves nor selects.
                if (!actionMenu(3))
                {
                    // The stick must come back to exactly zero before it can step again, so one
                    // push moves one entry rather than one per frame.
                    if (Input2.GamePad0.AnalogLeft.X == 0)
                    {
                        backToNil = true;
                    }
                    if (backToNil && Input2.GamePad0.AnalogLeft.X < -0.5f && menuoffset > 0)
                    {
                        menuoffset--;
                        backToNil = false;
                    }
                    if (backToNil && Input2.GamePad0.AnalogLeft.X > 0.5f && menuoffset < 4)
                    {
                        menuoffset++;
                        backToNil = false;
                    }
                    // D-pad presses step at once without the stick's re-arm rule, each limited to
                    // the 0 to 4 range.
                    if (Input2.GamePad0.Left.Press && menuoffset > 0)
                    {
                        menuoffset--;
                    }
                    if (Input2.GamePad0.Right.Press && menuoffset < 4)
                    {
                        menuoffset++;
                    }
                    if (istap())
                    {
                        // Both game entries set level and difficulty and call NewLevel before
                        // switching state; clearing start drops any pause request raised on the
                        // menu. gameMode is set last, and NewLevel does not read it.
                        if (menuoffset == 0)
                        {
                            AppMain.play.Play();
                            gamestate.level = 0;
                            gamestate.dificulty = State.MODE_HARD;
                            NewLevel();
                            gamestate.setState(State.STATE_GAME);
                            start = false;
                            gamestate.gameMode = State.MODE_CLASSIC;
                        }
                        if (menuoffset == 1)
                        {
                            AppMain.play.Play();
                            gamestate.level = 0;
                            gamestate.dificulty = State.MODE_HARD;
                            NewLevel();
                            gamestate.setState(State.STATE_GAME);
                            start = false;
                            gamestate.gameMode = State.MODE_FALL;
                        }
                        // Help opens over the menu without a state change: draw overlays the page
                        // and Update routes taps to actionHelp.
                        if (menuoffset == 2)
                        {
                            AppMain.help.Play();
                            AppMain.transition();
                            helpActive = true;
                            helpPage = 0;
                            reset = false;
                            unlock(1041);
                        }
                        if (menuoffset == 3)
                        {
                            AppMain.highscore.Play();
                            gamestate.setState(State.STATE_SCORES);
                        }
                        if (menuoffset == 4)
                        {
                            AppMain.highscore.Play();
                            gamestate.setState(State.STATE_SCORES_FALL);
                        }
                    }

                }
            }
            else if (gamestate.state == State.STATE_QUIT_TO_MENU)
            {
                // A second start flag resumes play; while paused neither updateP nor actionGame
                // run.
                if (isStart())
                {
                    gamestate.setState(State.STATE_GAME);
                }
            }

            

            egtf += 0.1;
        }


        /// <summary>
        /// Adds a star pickup above the top edge at Y -60. Next((grid_width - 2) * tilew) plus xoff
        /// plus one tile keeps its X at least one tile in from each side of the grid.
        /// </summary>
        public static void star(List<Character> inhere)
        {
            Character star = new Character(Character.TYPE_STAR);
            star.locSize.Width = 30;
            star.locSize.Height = 30;
            star.locSize.X = r.Random.Next((State.grid_width - 2) * tilew) + xoff + tilew;
            star.locSize.Y = -60;
            star.speed = new Vector2(3, 0);
            star.rotspeed = 0.1f;
            inhere.Add(star);
        }
        /// <summary>
        /// Adds a shield pickup straight to characters, with X anywhere across the grid width,
        /// starting above the top edge.
        /// </summary>
        public static void fuel()
        {
            Character fuel = new Character(Character.TYPE_SHIELD);
            fuel.locSize.Width = 30;
            fuel.locSize.Height = 30;
            fuel.locSize.X = r.Random.Next(State.grid_width * tilew) + xoff;
            fuel.locSize.Y = -60;
            fuel.speed = new Vector2(1, 0);
            fuel.rotspeed = 0.1f;
            characters.Add(fuel);
        }
        /// <summary>
        /// Adds an explosion three tiles square to the given list, placed from the spaceman's
        /// grid-relative position: with tilew 60 it is 180 wide and X is spx + 90 - 30 = spx + 60.
        /// updateP passes its deferred list because it is enumerating characters at the time.
        /// </summary>
        public static void explode(List<Character> inhere)
        {
            Character fuel = new Character(Character.TYPE_EXPLODE);
            fuel.locSize.Width = tilew * 3;
            fuel.locSize.Height = tilew * 3;
            fuel.locSize.X = (int)gamestate.spx + fuel.locSize.Width / 2 - 30;
            fuel.locSize.Y = (int)gamestate.spy + fuel.locSize.Width / 2 - 40;
            fuel.speed = new Vector2(0, 0);
            fuel.rotspeed = 0.1f;
            fuel.shrink = 1;
            inhere.Add(fuel);
        }
        /// <summary>
        /// Adds a floating message at the spaceman: level-up moves with speed X 2, bonus and combo
        /// with -2, and each type plays its own sound. It adds directly to characters, so it must
        /// not be called while characters is being enumerated, as C# lists throw in that case.
        /// </summary>
        public static void showInfo(int type)
        {
            Character info = new Character(type);
            info.locSize.Width = tilew * 2;
            info.locSize.Height = tilew;
            info.locSize.X = (int)gamestate.spx;
            info.locSize.Y = (int)gamestate.spy;
            if (type == Character.TYPE_LEVEL)
            {
                unlock(1046);
                AppMain.level_up.Play();
                info.speed = new Vector2(2, 0);
            }
            else
            {
                if (type == Character.TYPE_BONUS)
                {
                    unlock(1047);
                    AppMain.combo_bonus.Play();
                }
                if (type == Character.TYPE_COMBO)
                {
                    AppMain.combo.Play();
                    unlock(1045);
                }
                info.speed = new Vector2(-2, 0);
            }
            info.rotspeed = 0.001f;
            characters.Add(info);
        }

        /// <summary>
        /// Strict comparisons: a point lying exactly on an edge counts as outside. Every pickup,
        /// hit and blast test in updateP goes through this.
        /// </summary>
        private bool contains(Rectangle rect, Vector2 point)
        {
            if (point.X > rect.X && point.X < rect.X + rect.Width &&
                point.Y > rect.Y && point.Y < rect.Height + rect.Y)
            {
                return true;
            }
            return false;
        }
        private Vector2 center(Rectangle rect)
        {
            return new Vector2(rect.X + rect.Width / 2, rect.Y + rect.Height / 2);

        }
        /// <summary>
        /// One gameplay step: animate tiles, age particles and characters, resolve pickups, hits
        /// and blasts, then apply the removals and additions collected along the way and top up
        /// asteroids. Lists change only after the loops because a C# List throws when altered
        /// during foreach.
        /// </summary>
        protected void updateP(float gameTime)
        {
            // True on even ticks only, which gates explosion fire to every other update.
            bool draw = tick % 2 == 0;
            tick++;
            //update anims
            for (int x = 0; x < State.grid_width; x++)
            {
                for (int y = 0; y < State.grid_height; y++)
                {
                    // Each tile runs at most one animation per update, in the order shrink, grow,
                    // fall. Shrink and grow step size by 0.1 and clamp to 0 or 1, so a full shrink
                    // takes about ten updates; fallFar drops by 0.1 to 0, so a tile lifted 2 rows
                    // lands after about 20.
                    if (gamestate.grid[y, x].shrinking && !gamestate.grid[y, x].shrunk)
                    {
                        gamestate.grid[y, x].size -= 0.1f;
                        if (gamestate.grid[y, x].size < 0)
                        {
                            gamestate.grid[y, x].size = 0;
                            gamestate.grid[y, x].shrunk = true;
                        }
                    }
                    else if (gamestate.grid[y, x].growing && !gamestate.grid[y, x].grown)
                    {
                        gamestate.grid[y, x].size += 0.1f;
                        if (gamestate.grid[y, x].size > 1)
                        {
                            gamestate.grid[y, x].size = 1;
                            gamestate.grid[y, x].grown = true;
                        }
                    }
                    else if (gamestate.grid[y, x].fallFar > 0)
                    {
                        gamestate.grid[y, x].fallFar -= 0.1f;
                        if (gamestate.grid[y, x].fallFar < 0)
                        {
                            gamestate.grid[y, x].fallFar = 0;
                        }
                    }

                }
            }
            //update chars etc
            List<Character> removeMe = new List<Character>();
            List<Character> moreStars = new List<Character>();
            List<Character> moreFire = new List<Character>();
            List<Character> moreSmoke = new List<Character>();
            int badCount = 0;
            foreach (Character e in fire_c)
            {
                // A true result from update marks the particle for removal; fire and smoke share
                // one removal list with the characters.
                if (e.update(width, height))
                {
                    removeMe.Add(e);
                }
            }
            foreach (Character e in smoke_c)
            {
                if (e.update(width, height))
                {
                    removeMe.Add(e);
                }
            }
            foreach (Character e in characters)
            {
                if (e.type == Character.TYPE_BAD)
                {
                    badCount++;
                }
                // Shield pickup: the catch box is 60 by 80 pixels around spx and spy shifted by
                // the grid offsets, and the item's centre must fall strictly inside. Shields stop
                // at 3, but a pickup is still consumed when already full.
                if (e.type == Character.TYPE_SHIELD && contains(new Rectangle((int)gamestate.spx + xoff - 30, (int)gamestate.spy + yoff - 40, 60, 80), new Vector2(e.locSize.X + e.locSize.Width / 2, e.locSize.Y + e.locSize.Height / 2)))
                {
                    unlock(1044);
                    removeMe.Add(e);
                    AppMain.good.Play();
                    gamestate.shields++;
                    if (gamestate.shields == 3)
                    {
                        unlock(1055);
                    }
                    if (gamestate.shields > 3)
                    {
                        gamestate.shields = 3;
                    }
                }
                // An explosion emits one fire particle on even ticks, sized up to half its width
                // and drifting by up to a tenth of a tile each way, and removes each asteroid
                // whose centre lies inside its rectangle. Once half its width truncates to 0, both
                // stop.
                if (e.type == Character.TYPE_EXPLODE && (int)(e.locSize.Width / 2) > 0)
                {
                    Character fire = new Character(Character.TYPE_FIRE);
                    fire.locSize.Width = r.Random.Next((int)(e.locSize.Width / 2));
                    fire.locSize.Height = fire.locSize.Width;
                    fire.locSize.X = (e.locSize.X + e.locSize.Width / 2) - fire.locSize.Width;
                    fire.locSize.Y = (e.locSize.Y + e.locSize.Width / 2) - fire.locSize.Width;

                    // With tilew 60, tilew / 10 is 6, so Next gives 0 to 5 and subtracting 3
                    // yields speeds from -3 to 2 on each axis.
                    fire.speed = new Vector2(r.Random.Next((int)tilew / 10) - (int)tilew / 10 / 2, r.Random.Next((int)tilew / 10) - (int)tilew / 10 / 2);
                    fire.rotspeed = 0.5f;
                    fire.shrink = 1;
                    fire.decay = 1;

                    if (draw)
                    {
                        moreFire.Add(fire);
                    }

                    // This inner pass only reads characters and writes to removeMe, so enumerating
                    // the same list again is allowed.
                    foreach (Character c in characters)
                    {
                        if (c.type == Character.TYPE_BAD && contains(e.locSize, center(c.locSize)))
                        {
                            removeMe.Add(c);
                        }
                    }
                }

                // A collected star sets off an explosion at the spaceman, queued in moreStars so
                // it joins characters after the loop.
                if (e.type == Character.TYPE_STAR && contains(new Rectangle((int)gamestate.spx + xoff - 30, (int)gamestate.spy + yoff - 40, 60, 80), center(e.locSize)))
                {
                    AppMain.excelent.Play();
                    removeMe.Add(e);
                    explode(moreStars);
                    unlock(1043);
                }
                // The hit test uses one point, 30 right and 40 below spx and spy in screen space,
                // checked inside the asteroid's rectangle. A shield absorbs the hit with an
                // explosion; with none left, the mode's table is updated and saved and the state
                // moves to game over.
                if (e.type == Character.TYPE_BAD && contains(e.locSize, new Vector2((int)gamestate.spx + xoff + 30, (int)gamestate.spy + yoff + 40)))
                {
                    //die
                    if (gamestate.shields > 0)
                    {
                        gamestate.shields--;
                        explode(moreStars);
                        removeMe.Add(e);
                        unlock(1060);
                    }
                    else
                    {
                        if (gamestate.gameMode == State.MODE_CLASSIC)
                        {
                            saveHighScoreNow();
                        }
                        if (gamestate.gameMode == State.MODE_FALL)
                        {
                            saveHighScoreNowFall();
                        }
                        gamestate.setState(State.STATE_GAME_OVER);
                    }
                }
                // On every tenth age step: a 1 in 200 chance of a star, and a smoke puff at half
                // the asteroid's speed that is kept only when age / 10 is even, so at ages 0, 20
                // and 40; at age 10 the result is 1, odd, and the puff is dropped.
                if (e.type == Character.TYPE_BAD && e.age % 10 == 0)
                {
                    if (r.Random.Next(200) == 0)
                    {
                        star(moreStars);
                    }

                    Character smoke = new Character(Character.TYPE_SMOKE);
                    smoke.locSize.X = e.locSize.X;
                    smoke.locSize.Y = e.locSize.Y;
                    smoke.speed = new Vector2(e.speed.X / 2, e.speed.Y / 2);
                    smoke.rotspeed = e.rotspeed;
                    smoke.shrink = 1;
                    smoke.decay = 1;

                    if ((e.age / 10) % 2 == 0)
                    {
                        moreSmoke.Add(smoke);
                    }
                }
                if (e.update(width, height))
                {

                    removeMe.Add(e);
                }
            }
            // While flying, one exhaust particle per update, fire or smoke at even odds: fire is 0
            // to tilew / 2 wide, smoke tilew / 2 to tilew. With tilew 60 its speed is X from -3 to
            // 2 and Y 3.
            if (gamestate.flying == 1)
            {
                Character fire = new Character(r.Random.Next() % 2 == 0 ? Character.TYPE_FIRE : Character.TYPE_SMOKE);
                if (fire.type == Character.TYPE_FIRE)
                {
                    fire.locSize.Width = r.Random.Next(tilew / 2);
                }
                else
                {
                    fire.locSize.Width = r.Random.Next(tilew / 2) + tilew / 2;
                }

                fire.locSize.Height = fire.locSize.Width;
                fire.locSize.X = (int)gamestate.spx + tilew / 4 + xoff;
                fire.locSize.Y = (int)gamestate.spy + tilew / 3 + yoff;
                fire.speed = new Vector2((r.Random.Next(tilew / 10) - tilew / 10 / 2), tilew / 10 / 2);
                fire.rotspeed = 0.5f;
                fire.shrink = 1;
                fire.decay = 1;
                if (fire.type == Character.TYPE_FIRE)
                {
                    moreFire.Add(fire);
                }
                else
                {
                    moreSmoke.Add(fire);
                }
            }
            // removeMe mixes entries from all three lists, and each list drops only the items
            // found in it. Contains is a linear scan, so the cost grows with both list sizes.
            characters.RemoveAll(i => removeMe.Contains(i));
            fire_c.RemoveAll(i => removeMe.Contains(i));
            smoke_c.RemoveAll(i => removeMe.Contains(i));
            characters.AddRange(moreStars);
            fire_c.AddRange(moreFire);
            smoke_c.AddRange(moreSmoke);
            // The target asteroid count is level + 1 minus combo_bonus / 3, at least 1 and at most
            // 20; level 4 with combo_bonus 6 gives 5 - 2 = 3. Below target, one asteroid is added
            // per update, at a spot chosen by randomiseLocation.
            if (badCount < min(20, max(gamestate.level + 1 - gamestate.combo_bonus / 3, 1)))
            {
                Character character = new Character(Character.TYPE_BAD);
                characters.Add(character);
                character.randomiseLocation(width, height, tilew / 3 * 2);

            }
        }

        private int max(int a, int b)
        {
            if (a >= b)
            {
                return a;
            }
            return b;
        }
        private int min(int a, int b)
        {
            if (a <= b)
            {
                return a;
            }
            return b;
        }

        /// <summary>
        /// One-shot melt request raised by caller code and read and cleared by ismelt.
        /// </summary>
        public bool m = false;

        /// <summary>
        /// Inserts the current score into the descending fall table and rewrites the file even when
        /// nothing changed. The first slot the score reaches or ties becomes faf; each later slot
        /// takes the old value before it, dropping the last. With the defaults and 3000, slot 3
        /// holds 196, so the table becomes 48157, 26724, 3567, 3000, 196.
        /// </summary>
        private void saveHighScoreNowFall()
        {
            bool done = false;
            // Reset to -1 so a score below every entry highlights nothing on the fall table.
            faf = -1;
            long[] temp = new long[5];
            for (int i = 0; i < 5; i++)
            {
                temp[i] = hscoresFall[i];
                if (done)
                {
                    temp[i] = hscoresFall[i - 1];
                }
                else if (gamestate.score >= hscoresFall[i])
                {
                    faf = i;
                    done = true;

                }
            }
            if (faf != -1)
            {
                temp[faf] = gamestate.score;
                AppMain.highscore.Play();
            }
            hscoresFall = temp;
            String[] arr = new string[5];
            for (int i = 0; i < 5; i++)
            {
                arr[i] = "" + (hscoresFall[i]);
            }

            File.WriteAllLines(scorepathfall, arr);
        }
        /// <summary>
        /// Same insertion as the fall version, on the classic table and file, recording the new
        /// slot in fac for drawHighscores.
        /// </summary>
        private void saveHighScoreNow()
        {
            bool done = false;
            fac = -1;
            long[] temp = new long[5];
            for (int i = 0; i < 5; i++)
            {
                temp[i] = hscores[i];
                if (done)
                {
                    temp[i] = hscores[i - 1];
                }
                else if (gamestate.score >= hscores[i])
                {
                    fac = i;
                    done = true;

                }
            }
            if (fac != -1)
            {
                temp[fac] = gamestate.score;
                AppMain.highscore.Play();
            }
            hscores = temp;
            String[] arr = new string[5];
            for (int i = 0; i < 5; i++)
            {
                arr[i] = "" + (hscores[i]);
            }

            File.WriteAllLines(scorepath, arr);
        }

        /// <summary>
        /// Shared by the static spawn helpers and by updateP; NewLevel swaps in a fresh list for
        /// each game.
        /// </summary>
        private static List<Character> characters = new List<Character>();

        private static State gamestate = new State();

        /// <summary>
        /// One-shot pause toggle raised by caller code; isStart clears it when read.
        /// </summary>
        public bool start = false;

        /// <summary>
        /// Held input from caller code: each update it is true keeps the jetpack on and counts
        /// toward cheboost.
        /// </summary>
        public bool boost = false;

        /// <summary>
        /// Index of the last inserted fall and classic score, or -1. Set at game over and kept
        /// until the next save, so the score screens highlight it even when reached later from the
        /// menu.
        /// </summary>
        int faf = -1;
        int fac = -1;

        /// <summary>
        /// Scales the image so its height is half the screen (integer half) times scale, centred at
        /// x,y in top-down pixels, swaying by a quarter of sin(egtf / 3) radians.
        /// </summary>
        private void drawOption2(Scene surf, TextureInfo im, float scale, int x, int y)
        {
            float size = ((float)(height / 2) / im.Texture.Height);
            size *= scale;
            Rectangle rec = new Rectangle(
                (int)(x),
                (int)(y),
                im.Texture.Width * size,
                im.Texture.Height * size);
            spriteDraw(surf, im, rec, (float)Math.Sin(egtf / 3) / 4);
        }
        /// <summary>
        /// focus true halves the size and draws it steady; focus false draws full size, with width
        /// and height pulsing by up to a third and a sixth through sin and cos of egtf. The menu
        /// passes false for the centre entry.
        /// </summary>
        private void drawOption(Scene surf, TextureInfo im, bool focus, int x, int y)
        {
            float size = ((float)(height / 2) / im.Texture.Height);
            if (focus)
            {
                size /= 2;
            }
            Rectangle rec = new Rectangle(
                (int)x,
                (int)y,
                im.Texture.Width * size,
                im.Texture.Height * size);
            if (!focus)
            {
                rec.Width += (int)(rec.Width * (Math.Sin(egtf) / 3));
                rec.Height += (int)(rec.Height * (Math.Cos(egtf) / 6));
            }
            spriteDraw(surf, im, rec, (float)Math.Sin(egtf / 3) / 4);
        }

        /// <summary>
        /// Centres the sprite on the rectangle's centre in scene coordinates, with no vertical flip
        /// and no rotation; rec's X and Y are taken as a corner here.
        /// </summary>
        private void spriteDraw(Scene sl, TextureInfo img, Rectangle rec)
        {
            SpriteUV sprite = new SpriteUV()
            {
                TextureInfo = img
            };
            sprite.Quad.S = new Vector2(rec.Width, rec.Height);
            sprite.CenterSprite();
            sprite.Position = center(rec);
            sl.AddChild(sprite);
        }

        /// <summary>
        /// Both four-argument overloads treat rec.X and rec.Y as the sprite's centre in top-down
        /// pixels and flip Y with height - rec.Y for the y-up scene. This overload gives the sprite
        /// no texture; a SpriteList draws its children with the list's own texture, which is why
        /// callers pass null.
        /// </summary>
        private void spriteDraw(SpriteList sl, TextureInfo img, Rectangle rec, float rot)
        {
            SpriteUV sprite = new SpriteUV();
            sprite.Quad.S = new Vector2(rec.Width, rec.Height);
            sprite.CenterSprite();
            sprite.Position = new Vector2(rec.X, height - rec.Y);
            sprite.Rotate(rot);
            sl.AddChild(sprite);
        }
        /// <summary>
        /// Same placement as the SpriteList overload, but the sprite carries its own texture and is
        /// added straight to the scene as a separate draw.
        /// </summary>
        private void spriteDraw(Scene sl, TextureInfo img, Rectangle rec, float rot)
        {
            SpriteUV sprite = new SpriteUV()
            {
                TextureInfo = img
            };
            sprite.Quad.S = new Vector2(rec.Width, rec.Height);
            sprite.CenterSprite();
            sprite.Position = new Vector2(rec.X, height - rec.Y);
            sprite.Rotate(rot);
            sl.AddChild(sprite);
        }

        /// <summary>
        /// Read and clear: returns true once for each time m is raised.
        /// </summary>
        private bool ismelt()
        {
            if (m)
            {
                m = false;
                return true;
            }
            return false;
        }
        /// <summary>
        /// Read and clear: returns true once for each time start is raised.
        /// </summary>
        private bool isStart()
        {
            if (start)
            {
                start = false;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Grows by 5 on each draw call and drives the background scroll.
        /// </summary>
        int backgroundSlip = 0;

        private void offset(Rectangle rec, float x, float y)
        {
            rec.X += x;
            rec.Y += y;
        }
        /// <summary>
        /// Adds fresh sprites and labels to surf on each call. The background goes first and the
        /// help overlay last, so help covers whatever the current state drew beneath it.
        /// </summary>
        public void draw(float gameTime, Scene surf)
        {
            backgroundSlip += 5;
            {
                // The background is drawn twice, the second copy one screen width to the right of
                // the first, so a strip shifted left by up to one width still covers the screen.
                Rectangle background = new Rectangle(viewportRect.X, viewportRect.Y, viewportRect.Width, viewportRect.Height);
                offset(background, backgroundSlip % background.Width, 0);
                background.X -= backgroundSlip % background.Width;
                spriteDraw(surf, backgroundTexture, background);
                background.X += background.Width;
                spriteDraw(surf, backgroundTexture, background);
            }
            spriteDraw(surf, backfade, viewportRect);
            // While the state's clear flag is up, only the menu panel is drawn, as a square the
            // height of the screen and centred, and the method returns before states and help.
            if (gamestate.clear)
            {
                int of = height;
                spriteDraw(surf, menu, new Rectangle((width - of) / 2, (height - of) / 2, of, of));
                return;
            }
            else if (gamestate.state == State.STATE_SCORES)
            {
                drawHighscores(surf);
            }
            else if (gamestate.state == State.STATE_SCORES_FALL)
            {
                drawHighscoresFall(surf);
            }
            else if (gamestate.state == State.STATE_GAME_OVER)
            {
                drawGame(surf);
                drawFailToMenu(surf);
            }
            else if (gamestate.state == State.STATE_GAME || gamestate.state == State.STATE_QUIT_TO_MENU)
            {
                // The character image is drawn two tiles wide, centred on the cell gamestate.x,
                // gamestate.y in tile-centre pixels, rocking by sin(egtf / 10) radians.
                spriteDraw(surf, character, new Rectangle(gamestate.x * tilew + xoff + tilew / 2,
                    gamestate.y * tilew + yoff + tilew / 2, tilew * 2, tilew * 2), FMath.Sin((float)egtf / 10));
                drawGame(surf);
                if (gamestate.state == State.STATE_QUIT_TO_MENU)
                {
                    drawQuitToMenu(surf);
                }
            }
            else if (gamestate.state == State.STATE_MENU && !helpActive)
            {
                // Menu backdrop: 100 smoke sprites along a sine wave from a third to about five
                // sixths of the width, added from the far end back; wave amplitude and random
                // jitter both grow with the slice index.
                int slices = 100;
                for (int i = slices - 1; i >= 0; i--)
                {
                    float w = (width / 2) / (float)slices;
                    float x = w * i + (width / 3);
                    float y = (float)(Math.Sin((float)i / (float)slices + egtf / 3) * height) * ((float)i / (float)slices) + height / 2;
                    x += r.NextFloat(0, 0.3f) * i;
                    y += r.NextFloat(0, 0.3f) * i;
                    drawOption2(surf, smoke, (float)Math.Sin((i + egtf) / 4) * (1 - (float)i / (float)slices), (int)x, (int)y);
                }
                drawOption2(surf, manboost, 1, (width / 4) + (int)r.NextFloat(0, 5), (height / 2) + (int)r.NextFloat(0, 5));
                // Keeps the title's aspect ratio at a quarter of the screen height.
                float w2 = ((float)titlepic.Texture.Width / (float)titlepic.Texture.Height) * (float)(height / 4);
                spriteDraw(surf, titlepic, new Rectangle(0, 0, w2, height / 4));
                // The selected entry sits full size at two thirds across and up; its neighbours
                // are halved and placed on the left and right edges, so entries 0 and 4 show only
                // one neighbour.
                switch (menuoffset)
                {
                    case 0:
                        {
                            drawOption(surf, mi1, false, width / 3 * 2, height / 3 * 2);
                            drawOption(surf, mi2, true, width, height / 2);
                        }
                        break;
                    case 1:
                        {
                            drawOption(surf, mi1, true, 0, height / 2);
                            drawOption(surf, mi2, false, width / 3 * 2, height / 3 * 2);
                            drawOption(surf, mi3, true, width, height / 2);
                        }
                        break;
                    case 2:
                        {
                            drawOption(surf, mi2, true, 0, height / 2);
                            drawOption(surf, mi3, false, width / 3 * 2, height / 3 * 2);
                            drawOption(surf, mi4, true, width, height / 2);
                        }
                        break;
                    case 3:
                        {
                            drawOption(surf, mi3, true, 0, height / 2);
                            drawOption(surf, mi4, false, width / 3 * 2, height / 3 * 2);
                            drawOption(surf, mi5, true, width, height / 2);
                        }
                        break;
                    case 4:
                        {
                            drawOption(surf, mi4, true, 0, height / 2);
                            drawOption(surf, mi5, false, width / 3 * 2, height / 3 * 2);
                        }
                        break;
                }
            }
            else if (gamestate.state == State.STATE_INTRO)
            {
                if (titlepic == null)
                {
                    return;
                }
                // incount 0 shows the splash across the whole screen; after the first advance the
                // title fills three quarters of the height, centred horizontally.
                if (incount == 0)
                {
                    spriteDraw(surf, splashpic, new Rectangle(0, 0, width, height));
                }
                else
                {
                    float w2 = ((float)titlepic.Texture.Width / (float)titlepic.Texture.Height) * (float)(height / 4 * 3);
                    spriteDraw(surf, titlepic,
                        new Rectangle((width - w2) / 2, height / 8, w2, height / 4 * 3));
                }
            }
            // Help pages are screen-height squares centred horizontally, drawn over whatever state
            // lies beneath.
            if (helpActive)
            {
                int x = height;
                switch (helpPage)
                {
                    case 0:
                        spriteDraw(surf, helpimg0, new Rectangle((width - x) / 2, (height - x) / 2, x, x));
                        break;
                    case 1:
                        spriteDraw(surf, helpimg1, new Rectangle((width - x) / 2, (height - x) / 2, x, x));
                        break;
                    case 2:
                        spriteDraw(surf, helpimg2, new Rectangle((width - x) / 2, (height - x) / 2, x, x));
                        break;
                    case 3:
                        spriteDraw(surf, helpimg3, new Rectangle((width - x) / 2, (height - x) / 2, x, x));
                        break;
                }
                return;
            }
        }

        /// <summary>
        /// Stars, shields and messages are drawn one sprite each; fire, smoke, asteroids and
        /// explosions are batched into one SpriteList per texture. Add order: single sprites, fire,
        /// smoke, spaceman, shield icons, asteroids, explosions.
        /// </summary>
        private void drawPlayers(Scene surf)
        {
            foreach (Character e in characters)
            {
                if (e.type == Character.TYPE_STAR)
                {
                    // Stars use the character texture, the same image as the shield icons and
                    // explosions.
                    spriteDraw(surf, character, new Rectangle(e.locSize.X, e.locSize.Y, e.locSize.Width, e.locSize.Height), e.rotation);
                }
                if (e.type == Character.TYPE_SHIELD)
                {
                    spriteDraw(surf, spaceman, new Rectangle(e.locSize.X, e.locSize.Y, e.locSize.Width, e.locSize.Height), e.rotation);
                }
                if (e.type == Character.TYPE_SMOKE)
                {
                    // Smoke is drawn at half its stored size here and in the batched smoke list
                    // below.
                    spriteDraw(surf, smoke, new Rectangle(e.locSize.X, e.locSize.Y, e.locSize.Width / 2, e.locSize.Height / 2), e.rotation);
                }
                else if (e.type == Character.TYPE_FIRE)
                {
                    spriteDraw(surf, fire, new Rectangle(e.locSize.X, e.locSize.Y, e.locSize.Width, e.locSize.Height), e.rotation);
                }
                else if (e.type == Character.TYPE_LEVEL)
                {
                    spriteDraw(surf, level_up, new Rectangle(e.locSize.X, e.locSize.Y, e.locSize.Width, e.locSize.Height), e.rotation);
                }
                else if (e.type == Character.TYPE_BONUS)
                {
                    spriteDraw(surf, combo_up, new Rectangle(e.locSize.X, e.locSize.Y, e.locSize.Width, e.locSize.Height), e.rotation);
                }
                else if (e.type == Character.TYPE_COMBO)
                {
                    spriteDraw(surf, combo_bonus, new Rectangle(e.locSize.X, e.locSize.Y, e.locSize.Width, e.locSize.Height), e.rotation);
                }
            }
            SpriteList fireSprites = new SpriteList(fire);
            foreach (Character e in fire_c)
            {
                if (e.type == Character.TYPE_FIRE)
                {
                    spriteDraw(fireSprites, fire, new Rectangle(e.locSize.X, e.locSize.Y, e.locSize.Width, e.locSize.Height), e.rotation);
                }
            }
            surf.AddChild(fireSprites);
            SpriteList smokeSprites = new SpriteList(smoke);
            foreach (Character e in smoke_c)
            {

                if (e.type == Character.TYPE_SMOKE)
                {
                    spriteDraw(smokeSprites, smoke, new Rectangle(e.locSize.X, e.locSize.Y, e.locSize.Width / 2, e.locSize.Height / 2), e.rotation);
                }
            }
            surf.AddChild(smokeSprites);
            // The spaceman sits at spx and spy plus the grid offsets, one tile wide and 1.2 tiles
            // tall, without rotation.
            spriteDraw(surf, spaceman, new Rectangle(xoff + (int)gamestate.spx, yoff + (int)gamestate.spy, tilew, (int)(tilew * 1.2)), 0);

            // One small icon per shield, 15 pixels apart, spinning by egtf radians.
            for (int i = 0; i < gamestate.shields; i++)
            {
                spriteDraw(surf, character, new Rectangle(xoff + (int)gamestate.spx + 25, yoff + (int)gamestate.spy - 15 + i * 15, 15, 15), (float)egtf);
            }
            SpriteList badSprites = new SpriteList(asteroid);
            SpriteList explodeSprites = new SpriteList(character);
            foreach (Character e in characters)
            {
                if (e.type == Character.TYPE_BAD)
                {
                    spriteDraw(badSprites, asteroid, e.locSize, e.rotation);
                }
                if (e.type == Character.TYPE_EXPLODE)
                {
                    spriteDraw(explodeSprites, character, new Rectangle(e.locSize.X, e.locSize.Y, e.locSize.Width, e.locSize.Height), e.rotation);
                }
            }


            surf.AddChild(badSprites);
            surf.AddChild(explodeSprites);
        }

        /// <summary>
        /// Draws the grid with one SpriteList per colour so each colour is one batch. The tile
        /// under the spaceman's cell is held back and drawn last into its colour's list, circling
        /// with radius 10 pixels at its own size. Entities and the score and level or time labels
        /// follow.
        /// </summary>
        private void drawGame(Scene surf)
        {
            SpriteList greenSprite = new SpriteList(green);
            SpriteList redSprite = new SpriteList(red);
            SpriteList blueSprite = new SpriteList(blue);
            SpriteList yellowSprite = new SpriteList(yellow);
            float spin = 0;
            SpriteList playerSprites = null;
            float playerSize = 1;
            for (int x = 0; x < State.grid_width; x++)
            {
                for (int y = 0; y < State.grid_height; y++)
                {
                    SpriteList sprites = null;
                    // Colour picks the batch; any colour without a case leaves sprites null, so
                    // that tile is skipped just like TYPE_NONE.
                    switch (gamestate.grid[y, x].colour)
                    {
                        case State.TYPE_RED:
                            sprites = redSprite;
                            break;
                        case State.TYPE_BLUE:
                            sprites = blueSprite;
                            break;
                        case State.TYPE_GREEN:
                            sprites = greenSprite;
                            break;
                        case State.TYPE_YELLOW:
                            sprites = yellowSprite;
                            break;
                        case State.TYPE_NONE:
                            sprites = null;
                            break;
                    }
                    float rot = 0f;
                    // Direction becomes a rotation in radians: right 0, up pi/2, down pi, left
                    // 3pi/2; any other value stays 0.
                    switch (gamestate.grid[y, x].direction)
                    {
                        case Node.DIR_DOWN:
                            rot = (float)Math.PI;
                            break;
                        case Node.DIR_LEFT:
                            rot = (float)3 * (float)Math.PI / 2;
                            break;
                        case Node.DIR_UP:
                            rot = (float)Math.PI / 2;
                            break;
                        case Node.DIR_RIGHT:
                            rot = (float)0;
                            break;
                    }

                    // Only the spaceman's cell is held back here; its rotation, batch and size are
                    // kept for the draw after the loop.
                    if (gamestate.x == x && gamestate.y == y)
                    {
                        spin = (float)rot;
                        playerSprites = sprites;
                        playerSize = gamestate.grid[y, x].size;
                    }
                    else if (sprites != null)
                    {
                        drawRotmenu(x, (y - gamestate.grid[y, x].fallFar), gamestate.grid[y, x].size, rot, surf, sprites);
                    }
                }
            }
            // A tile of the null colour has no sprite list, so it is not drawn.
            if (playerSprites != null)
            {
                // fallFar * tilew lifts the held-back tile by whole tiles in top-down Y, just as
                // drawRotmenu lifts the rest by subtracting fallFar from the row.
                spriteDraw(playerSprites, null,
                        new Rectangle((gamestate.x * tilew + xoff + tilew / 2 + (int)(FMath.Sin((float)egtf) * 10)),
                        gamestate.y * tilew + yoff + tilew / 2 + (int)(FMath.Cos((float)egtf) * 10) - gamestate.grid[gamestate.y, gamestate.x].fallFar * tilew,
                        (int)(tilew * playerSize), (int)(tilew * playerSize)), spin);
            }

            // Colour batches are added to the scene in this fixed order, red last.
            surf.AddChild(blueSprite);
            surf.AddChild(greenSprite);
            surf.AddChild(yellowSprite);
            surf.AddChild(redSprite);


            drawPlayers(surf);

            Label score = new Label("SCORE " + gamestate.score, fm);
            Label right = new Label("LEVEL " + (gamestate.level + 1), fm);
            // In fall mode the level label gives way to the clock: white above 300, orange above
            // 200, red otherwise.
            if (gamestate.gameMode == State.MODE_FALL)
            {
                right = new Label("TIME LEFT " + gamestate.clock, fm);
                if (gamestate.clock > 300)
                {
                    right.Color = Colors.White;
                }
                else if (gamestate.clock > 200)
                {
                    right.Color = Colors.Orange;
                }
                else
                {
                    right.Color = Colors.Red;
                }
            }
            // Labels are placed straight in scene coordinates, without the height - Y flip
            // spriteDraw applies: score at yoff less one text line, the right label at yoff plus
            // the grid height.
            score.Position = new Vector2(xoff, yoff - fm.CharPixelHeight);
            right.Position = new Vector2(xoff, yoff + State.grid_height * tilew);
            surf.AddChild(score);
            surf.AddChild(right);
        }

        /// <summary>
        /// Turns a tile column and a possibly fractional row into the tile's centre pixel, x *
        /// tilew + xoff + tilew / 2: column 3 with tilew 60 and xoff 120 gives 180 + 120 + 30 =
        /// 330.
        /// </summary>
        private void drawRotmenu(float x, float y, float size, float rot, Scene surf, SpriteList graph)
        {
            if (rot == (float)Math.PI)
            {
                drawRotExactmenu((int)(x * tilew + xoff + tilew / 2), (int)(y * tilew + yoff + tilew / 2), tilew, tilew, size, rot, surf, graph);
                return;
            }
            drawRotExactmenu((int)(x * tilew + xoff + tilew / 2), (int)(y * tilew + yoff + tilew / 2), tilew, tilew, size, rot, surf, graph);
        }

        /// <summary>
        /// size scales width and height while X and Y stay the sprite's centre, so a shrinking or
        /// growing tile changes size in place.
        /// </summary>
        private void drawRotExactmenu(int x, int y, int w, int h, float size, float rot, Scene surf, SpriteList graph)
        {
            spriteDraw(graph, null, new Rectangle(x, y, (int)(w * size), (int)(h * size)), rot);
        }

        /// <summary>
        /// Pause panel: a square 80 percent of the screen height, centred, with the paused icon at
        /// the screen centre.
        /// </summary>
        private void drawQuitToMenu(Scene surf)
        {
            int of = height * 80 / 100;
            spriteDraw(surf, menu, new Rectangle((width - of) / 2, (height - of) / 2, of, of));
            drawOption(surf, pausedicon, false, width / 2, height / 2);
        }
        /// <summary>
        /// Title one text line above mid-height, then the five classic scores from mid-height
        /// downward, one line each, centred by measuring with f. The row at fac is orange; values
        /// are cast to int for display.
        /// </summary>
        private void drawHighscores(Scene surf)
        {
            int of = height * 80 / 100;
            spriteDraw(surf, menu, new Rectangle((width - of) / 2, (height - of) / 2, of, of));
            String text = "Classic Moon:";
            Label score = new Label(text, fm);
            score.Position = new Vector2((width - f.GetTextWidth(text)) / 2, height / 2 + fm.CharPixelHeight);
            score.Color = Colors.Orange;
            surf.AddChild(score);
            int j = 0;
            foreach (long i in hscores)
            {
                int iv = (int)i;
                text = "" + iv;
                score = new Label(text, fm);
                score.Position = new Vector2((width - f.GetTextWidth(text)) / 2, height / 2 - fm.CharPixelHeight * j);
                if (j == fac)
                {
                    score.Color = Colors.Orange;
                }
                surf.AddChild(score);
                j++;
            }
        }
        /// <summary>
        /// Same layout as the classic table, for the fall table, highlighting the row at faf.
        /// </summary>
        private void drawHighscoresFall(Scene surf)
        {
            int of = height * 80 / 100;
            spriteDraw(surf, menu, new Rectangle((width - of) / 2, (height - of) / 2, of, of));
            String text = "Moon Fall:";
            Label score = new Label(text, fm);
            score.Position = new Vector2((width - f.GetTextWidth(text)) / 2, height / 2 + fm.CharPixelHeight);
            score.Color = Colors.Orange;
            surf.AddChild(score);
            int j = 0;
            foreach (long i in hscoresFall)
            {
                int iv = (int)i;
                text = "" + iv;
                score = new Label(text, fm);
                score.Position = new Vector2((width - f.GetTextWidth(text)) / 2, height / 2 - fm.CharPixelHeight * j);
                if (j == faf)
                {
                    score.Color = Colors.Orange;
                }
                surf.AddChild(score);
                j++;
            }
        }
        /// <summary>
        /// Game-over panel: heading, the score in orange two lines below it, then the continue
        /// prompt. The heading reads TIME UP when the clock stands at 0.
        /// </summary>
        private void drawFailToMenu(Scene surf)
        {
            int of = height * 80 / 100;
            spriteDraw(surf, menu, new Rectangle((width - of) / 2, (height - of) / 2, of, of));
            String text = "You Scored:";
            if (gamestate.clock == 0)
            {
                text = "TIME UP";
            }
            Label score = new Label(text, fm);
            score.Position = new Vector2((width - f.GetTextWidth(text)) / 2, height / 2 + fm.CharPixelHeight);
            score.Color = Colors.White;
            surf.AddChild(score);
            text = "" + gamestate.score;
            score = new Label(text, fm);
            score.Position = new Vector2((width - f.GetTextWidth(text)) / 2, height / 2 - fm.CharPixelHeight);
            score.Color = Colors.Orange;
            surf.AddChild(score);
            text = "press x to continue";
            score = new Label(text, fm);
            score.Position = new Vector2((width - f.GetTextWidth(text)) / 2, height / 2 - fm.CharPixelHeight * 3);
            score.Color = Colors.White;
            surf.AddChild(score);
        }

        /// <summary>
        /// Intro steps taken: 0 shows the splash, 1 the title, and 2 leaves for the menu.
        /// </summary>
        int incount = 0;
        /// <summary>
        /// Counts consecutive boosted updates; releasing boost sets it back to 0.
        /// </summary>
        int cheboost = 0;

        /// <summary>
        /// While help is showing, the tap goes to actionHelp and true tells Update to skip menu
        /// navigation; otherwise nothing is done and false is returned.
        /// </summary>
        private bool actionMenu(int max)
        {
            if (helpActive)
            {
                actionHelp();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Each tap turns a page and plays a sound; the tap that reaches page 4 closes help with a
        /// transition. helpPage stays at 4, and code that reopens help sets it back to 0 first.
        /// </summary>
        private void actionHelp()
        {

            if (istap())
            {
                helpPage++;
                if (helpPage == 4)
                {
                    AppMain.transition();
                    helpActive = false;
                }
                AppMain.bing_0.Play();
                reset = false;
            }
        }

        private void actionGame(float gameTime)
        {
            if (helpActive)
            {
                actionHelp();
                return;
            }
            // player moves only horizontally; the spaceman itself moves by twice xval in grid
            // pixels.
            player.locSize.X += xval;
            player.bound(width, height);
            gamestate.spx += xval * 2;

            // Thrust adds tilew / 100 per update up to tilew / 8 while flying; otherwise gravity
            // takes tilew / 80 while spv is above -3. With tilew 60: +0.6 to a 7.5 cap, -0.75 per
            // step. Flying at the cap falls to the else branch, so the speed dips and climbs just
            // under it.
            if (gamestate.flying == 1 && gamestate.spv < tilew / 8f)
            {
                gamestate.spv += tilew / 100f;
            }
            else if (gamestate.spv > -3)
            {
                gamestate.spv -= tilew / 80f;
            }
            // spy grows downward, so a positive spv lifts the spaceman.
            gamestate.spy -= gamestate.spv;
            // Clamping keeps spx and spy inside the grid so the cell indices below stay in range;
            // in a 12-wide grid with tilew 60, spx 719 gives cell 11.
            if (gamestate.spx > State.grid_width * tilew - 1) gamestate.spx = State.grid_width * tilew - 1;
            if (gamestate.spx < 0) gamestate.spx = 0;
            if (gamestate.spy > State.grid_height * tilew - 1) gamestate.spy = State.grid_height * tilew - 1;
            if (gamestate.spy < 0) gamestate.spy = 0;
            gamestate.x = (int)(gamestate.spx / tilew);
            gamestate.y = (int)(gamestate.spy / tilew);
            // Holding boost turns the jetpack on for this update; releasing it turns it off and
            // restarts the cheboost count.
            if (boost)
            {
                cheboost++;
                if(cheboost >= 1000)
                {
                    unlock(1048);
                }
                gamestate.flying = 1;
                reset = false;
            }
            else
            {
                cheboost = 0;
                gamestate.flying = 0;
                
            }
            // A melt request plays one of four sounds at random and has State destroy its
            // selection.
            if (ismelt())
            {
                switch (r.Random.Next(4))
                {
                    case 0: AppMain.bing_0.Play();
                        break;
                    case 1: AppMain.bing_1.Play();
                        break;
                    case 2: AppMain.bing_2.Play();
                        break;
                    case 3: AppMain.bing_3.Play();
                        break;
                }

                unlock(1042);
                gamestate.destroySelected();
                reset = false;
            }
            {
                // Fall mode counts the clock down once per update; the game ends on the update
                // where it becomes exactly 0, after saving to the fall table.
                if (gamestate.gameMode == State.MODE_FALL)
                {
                    gamestate.clock--;
                    if (gamestate.clock == 0)
                    {
                        saveHighScoreNowFall();
                        gamestate.setState(State.STATE_GAME_OVER);
                    }
                }
            }
        }

        /// <summary>
        /// Pause-menu choice by menuoffset: 0 resumes, 1 resumes and opens help, 2 returns to the
        /// main menu with the cursor reset to 0.
        /// </summary>
        private void doMenuActionInGame()
        {
            avatarClap();
            if (menuoffset == 0)
            {
                gamestate.setState(State.STATE_GAME);
            }
            if (menuoffset == 1)
            {
                gamestate.setState(State.STATE_GAME);
                AppMain.transition();
                helpActive = true;
                helpPage = 0;
                reset = false;
            }
            if (menuoffset == 2)
            {
                menuoffset = 0;
                gamestate.setState(State.STATE_MENU);
            }
        }
        public static void unlock(int chevo)
        {

        }
    }
}
