/*
 * Runs a one-screen shooter on XNA's Update/Draw loop. While no game is running, only the title,
 * win or lose image is drawn, and a mouse click or the Start button calls BeginGame, which also
 * picks mouse or gamepad steering. During play each Update scrolls the background, moves the ship,
 * target, shot, bomb and star streaks, then runs the ground, fire and hit checks, which change the
 * shared lives, level, TargetLife and bombnumber counters. KillPlayer and KillTarget call EndGame,
 * leaving lose or win set to choose the end screen. LoadContent fills in textures on objects that
 * Initialize creates before its base.Initialize call.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
namespace SpaceBattler
{
    public class Game1 : Microsoft.Xna.Framework.Game
    {
        GraphicsDeviceManager graphics;
        ContentManager content;
        SpriteBatch spriteBatch;
        AudioEngine audioEngine;
        SoundBank soundBank;
        WaveBank waveBank;
        /// <summary>
        /// Each cue is fetched again from soundBank just before Play, because an XACT Cue can be
        /// played only once.
        /// </summary>
        Cue boom;
        Cue fire;
        Cue hit;
        Cue missle;

        GameItem player;
        /// <summary>
        /// The single enemy; it falls by its Velocity each frame until it is destroyed or reaches
        /// the bottom, then ResetTarget puts it back at the top.
        /// </summary>
        baddie target;
        /// <summary>
        /// The only shot: firing moves it to just above the ship, and a hit or ResetProjectile
        /// parks it above the screen while it keeps moving up.
        /// </summary>
        GameItem projectile;
        /// <summary>
        /// Star streaks drawn over the background, each with its own random speed and delay.
        /// </summary>
        GameItem[] spacecrap;
        /// <summary>
        /// Drawn, grown and hit-tested only while bombing is true.
        /// </summary>
        GameItem Bomb;
        private bool win;
        private bool lose;
        GamePadState currentState;
        const int SCREEN_WIDTH = 640;
        const int SCREEN_HEIGHT = 480;
        const int PROJECTILE_SPEED = 12;
        const int BASE_TARGET_SPEED = 3;
        /// <summary>
        /// Grows by one per blast frame and doubles as the bomb's scale; it is set to 1 when a
        /// blast ends, so later blasts start scaling from 2.
        /// </summary>
        float bombradius;
        bool bombing;
        bool bombheld; // the bomb button was down last frame
        /// <summary>
        /// Starts at 2 each game, gains one per destroyed target and loses one per launch.
        /// </summary>
        int bombnumber;
        /// <summary>
        /// Counts frames of play; BeginGame sets it back to 0.
        /// </summary>
        int GAMETIMER;
        const int Itemnum = 120;
        int playerX;
        int TargetLife;
        byte coloramount; // 0 = Black, 255 = White
        /// <summary>
        /// Compared with the distance between two Positions, which are sprite centres because items
        /// are drawn around their Origin.
        /// </summary>
        const float COLLISION_DISTANCE = 20;

        // Enables Background Image Scrolling
        float BackLocal; // Background scolling variable
        /// <summary>
        /// Set by how the last game was started: true steers by mouse X, false by the left
        /// thumbstick.
        /// </summary>
        bool mouselistener; // enables mouse/controller switching  and control

        Texture2D backtext;




        // Hud Items
        bool isGameRunning = false;
        int lives;
        /// <summary>
        /// One lives tile is this wide, and the gamepad ship also stops about this far from either
        /// edge.
        /// </summary>
        const int LIVES_TILE_WIDTH = 16;
        const int STARTINGLIVES = 3;
        HudItem titleScreen;
        HudItem winScreen;
        HudItem loseScreen;
        HudItem livesDisplay;
        const int GAME_DIFFICULTY_CONTROL = 1;
        const int LIVES_DISPLAY_OFFSET = 4;
        /// <summary>
        /// Ship X under gamepad control, put back at the screen centre by BeginGame.
        /// </summary>
        int playerGamePadx = 320;
        /// <summary>
        /// Starts at 1 and rises with each destroyed target; passing 5 wins.
        /// </summary>
        int level;

        Random random;

        public Game1()
        {
            graphics = new GraphicsDeviceManager(this);
            // The back buffer is requested at 640 by 480 so drawing coordinates match the SCREEN_
            // constants.
            graphics.PreferredBackBufferWidth = SCREEN_WIDTH;
            graphics.PreferredBackBufferHeight = SCREEN_HEIGHT;
            content = new ContentManager(Services);

        }

        protected override void Initialize()
        {
            bombing = false;
            win = false;
            lose = false;
            spriteBatch = new SpriteBatch(graphics.GraphicsDevice);
            random = new Random();
            player = new GameItem();
            target = new baddie();
            projectile = new GameItem();
            Bomb = new GameItem();
            BackLocal = -512; // start at negative that way we can have a uniformed screen!
            mouselistener = true;

            player.DrawingColor = Color.White;
            projectile.DrawingColor = Color.White;
            // Moves up 12 pixels per frame from wherever it is placed.
            projectile.Velocity = new Point(0, -PROJECTILE_SPEED);

            titleScreen = new HudItem();
            winScreen = new HudItem();
            loseScreen = new HudItem();
            titleScreen.Position = new Point(0, 0);
            titleScreen.Width = SCREEN_WIDTH;
            titleScreen.Height = SCREEN_HEIGHT;
            winScreen.Position = new Point(0, 0);
            winScreen.Width = SCREEN_WIDTH;
            winScreen.Height = SCREEN_HEIGHT;
            loseScreen.Position = new Point(0, 0);
            loseScreen.Width = SCREEN_WIDTH;
            loseScreen.Height = SCREEN_HEIGHT;

            livesDisplay = new HudItem();
            livesDisplay.Position = new Point(LIVES_DISPLAY_OFFSET, LIVES_DISPLAY_OFFSET);
            livesDisplay.Width = LIVES_TILE_WIDTH * lives;
            livesDisplay.Height = LIVES_TILE_WIDTH;

            spacecrap = new GameItem[Itemnum];




            // The wave and sound banks attach to the engine, so the engine is created first.
            audioEngine = new AudioEngine("Audio\\Sounds.xgs");
            waveBank = new WaveBank(audioEngine, "Audio\\Wave Bank.xwb");
            soundBank = new SoundBank(audioEngine, "Audio\\Sound Bank.xsb");
            boom = soundBank.GetCue("Explosion");
            fire = soundBank.GetCue("Shoot");
            hit = soundBank.GetCue("Hit");
            missle = soundBank.GetCue("Missle");


            // Each streak draws its speed, position and delay from the shared Random.
            for (int starnum = 0; starnum < Itemnum; starnum++)
                spacecrap[starnum] = new GameItem(random);

            // In XNA this call runs LoadContent, which assigns textures to the objects created
            // above.
            base.Initialize();
        }




        protected override void LoadContent()
        {
            player.Texture = content.Load<Texture2D>("Textures\\Player");
            target.Texture = content.Load<Texture2D>("Textures\\Target");
            projectile.Texture = content.Load<Texture2D>("Textures\\Projectile");

            titleScreen.Texture = content.Load<Texture2D>("Textures\\TitleScreen");
            winScreen.Texture = content.Load<Texture2D>("Textures\\WIN");
            loseScreen.Texture = content.Load<Texture2D>("Textures\\Lose");
            livesDisplay.Texture = content.Load<Texture2D>("Textures\\Lives");
            Bomb.Texture = content.Load<Texture2D>("Textures\\Explode");
            backtext = content.Load<Texture2D>("Textures\\Background");
            // Every streak gets the same Starline texture; ContentManager hands back its cached
            // copy after the first load.
            for (int starnumber = 0; starnumber < Itemnum; starnumber++)
            {
                spacecrap[starnumber].Texture = content.Load<Texture2D>("Textures\\Starline");
            }
        }

        protected override void UnloadContent()
        {
            content.Unload();
        }




        protected override void Update(GameTime gameTime)
        {
            // Read once per frame; UpdatePlayer and CheckFire use this same snapshot.
            currentState = GamePad.GetState(PlayerIndex.One);

            if (currentState.Buttons.Back == ButtonState.Pressed)
                Exit();

            if (mouselistener)
                playerX = Mouse.GetState().X;

            if (isGameRunning)
            {

                // The offset climbs 0.05 per frame from -512, so it passes 0 after about 10240
                // frames; the tiles sit 512 apart, so jumping back by 512 restarts the same
                // layout.
                if (BackLocal > 0)
                    BackLocal = -512;
                else
                    BackLocal += .05f;

                GAMETIMER += 1;

                // Everything moves before the checks, so collisions see this frame's positions.
                UpdatePlayer();
                target.Update();
                projectile.Update();


                if (bombing)
                    UpdateBomb();

                for (int stars = 0; stars < Itemnum; stars++)
                {
                    spacecrap[stars].Update(random);
                }



                // The target reaching the bottom costs a life before fire input and hits are
                // handled.
                CheckGroundCollision();
                CheckFire();
                CheckAirCollision(projectile, target);

            }


            else // the game is not running
                if (Mouse.GetState().LeftButton == ButtonState.Pressed)
                {
                    // A click is tested before Start, and whichever input starts the game also
                    // sets the steering mode.
                    mouselistener = true;
                    BeginGame();
                }
                else if (currentState.Buttons.Start == ButtonState.Pressed)
                {
                    mouselistener = false;
                    BeginGame();
                }
            // Runs every frame, in play or not, so XACT keeps processing its cues.
            audioEngine.Update();
            base.Update(gameTime);
        }


        protected override void Draw(GameTime gameTime)
        {
            graphics.GraphicsDevice.Clear(Color.CornflowerBlue);

            spriteBatch.Begin();
            if (isGameRunning)
            {

                // A 2 by 2 grid of tiles 512 apart; with BackLocal between -512 and 0 the tiles
                // span at least from y 0 to y 512, covering the 480-high screen.
                for (int backx = 0; backx < 2; backx++)
                {

                    for (int backy = 0; backy < 2; backy++)
                    {
                        spriteBatch.Draw(backtext, new Vector2((backx * 512), BackLocal + (backy * 512)), Color.White); //backgorund moving screen part
                    }
                }

                // Sprites are drawn in call order, so background, streaks, bomb, ships and lives
                // display stack up in that order.
                for (int starnum = 0; starnum < Itemnum; starnum++)
                {
                    spacecrap[starnum].Draw(spriteBatch); //moving star layer
                }

                if (bombing)
                    Bomb.Draw(spriteBatch);

                player.Draw(spriteBatch);
                target.Draw(spriteBatch);
                projectile.Draw(spriteBatch);
                livesDisplay.Draw(spriteBatch);
            }
            else
            {
                // win is tested first; the title shows only while neither end flag is set.
                if (win)
                    winScreen.Draw(spriteBatch);
                else if (lose)
                    loseScreen.Draw(spriteBatch);
                else
                    titleScreen.Draw(spriteBatch);
            }

            spriteBatch.End();



            base.Draw(gameTime);
        }

        void BeginGame()
        {
            win = false;
            lose = false;
            isGameRunning = true;
            // Lives, level, bombs and the frame count go back to their starting values for each
            // new game.
            lives = STARTINGLIVES;
            level = 1;
            bombnumber = 2;
            GAMETIMER = 0;


            // The shot is parked above the screen so the gamepad can fire at once, and a fresh
            // target is placed at the top.
            ResetProjectile();
            ResetTarget();





            UpdateLivesDisplay();
            boom = soundBank.GetCue("Explosion");
            // The gamepad ship restarts at the centre, and UpdatePlayer places it before the first
            // drawn frame.
            playerGamePadx = 320;
            UpdatePlayer();
        }

        void EndGame()
        {
            isGameRunning = false;
        }

        void KillPlayer()
        {
            lives -= 1;
            // Two, one and no lives left give 85, 170 and 255: the ship turns dark grey, then
            // lightens toward white as lives run out.
            coloramount = Convert.ToByte(255 - (85 * lives));
            player.DrawingColor = new Color(coloramount, coloramount, coloramount);
            UpdateLivesDisplay();
            // The target that reached the ground starts again from the top with full life.
            ResetTarget();

            // With three starting lives, the third loss ends the game with lose set.
            if (lives == 0)
            {
                lose = true;
                EndGame();
            }
        }
        void KillTarget()
        {


            // level starts at 1, so the fifth destroyed target makes it 6 and the check below
            // wins.
            level++;
            bombnumber += 1;

            boom = soundBank.GetCue("Explosion");
            boom.Play();



            if (level > 5)
            {
                win = true;
                EndGame();
            }

            ResetTarget();
            ResetProjectile();
        }

        void UpdateLivesDisplay()
        {
            // Three lives make the display 48 pixels wide, so three 16-pixel tiles show.
            livesDisplay.Width = lives * LIVES_TILE_WIDTH;
        }
        void UpdatePlayer()
        {
            // The ship's centre sits half its height above the bottom, so its lower edge touches
            // the screen edge.
            int playY = SCREEN_HEIGHT - player.Origin.Y;

            if (mouselistener)
            {
                // Mouse X is used without clamping.
                playerX = Mouse.GetState().X;
                player.Position = new Point(playerX, playY);
            }
            else
            {
                player.Position = new Point(playerGamePadx, playY);
                GamePadThumbSticks sticks = currentState.ThumbSticks;

                // Any stick tilt moves 5 pixels per frame; from 320 the ship stops at 15 on the
                // left and 625 on the right, since each step needs the old X above 16 or below
                // 624.
                if (sticks.Left.X < 0 && playerGamePadx > LIVES_TILE_WIDTH) // left
                {
                    playerGamePadx -= 5;
                    player.Position = new Point(playerGamePadx, playY);
                }
                if (currentState.ThumbSticks.Left.X > 0 && playerGamePadx < SCREEN_WIDTH - LIVES_TILE_WIDTH) //right
                {
                    playerGamePadx += 5;
                    player.Position = new Point(playerGamePadx, playY);
                }
            }



        }

        void UpdateBomb()
        {
            bombradius += 1;
            // The bomb stays at its launch point, and every frame the target stays within range
            // counts as another hit.
            CheckAirCollision(Bomb, target);
            Bomb.Scaling = new Vector2(bombradius, bombradius);
            // A blast ends once the radius passes 40, about 40 frames after launch.
            if (bombradius > 40)
            {
                bombradius = 1;
                bombing = false;
            }


        }
        void CheckFire()
        {
            // Holding the left mouse button fires again every frame; the A button fires only once
            // the shot is above the top edge, which is where ResetProjectile parks it and where a
            // miss ends up.
            if (Mouse.GetState().LeftButton == ButtonState.Pressed || (currentState.Buttons.A == ButtonState.Pressed && projectile.Position.Y < projectile.Origin.Y))
            {
                fire = soundBank.GetCue("Shoot");
                fire.Play();

                int posX = player.Position.X;
                // The shot starts just above the ship: screen height minus ship height minus half
                // the shot height gives its centre.
                int posY = SCREEN_HEIGHT - player.Texture.Height - projectile.Origin.Y;
                projectile.Position = new Point(posX, posY);
            }




            bool bombbutton = Mouse.GetState().RightButton == ButtonState.Pressed ||
                currentState.Buttons.B == ButtonState.Pressed;
            if (bombbutton && !bombheld)
            {
                // Bombs are spent one per press, and only while any remain.
                if (bombnumber > 0)
                {
                    missle = soundBank.GetCue("Missle");
                    missle.Play();
                    bombnumber--;
                    bombing = true;
                    // A new launch during a blast moves the bomb without resetting its radius.
                    Bomb.Position = new Point(player.Position.X, player.Position.Y);
                }
            }
            bombheld = bombbutton;
        }
        void ResetTarget()
        {
            int velX = 0; // + or -
            int velY = 1; // ALWAYS POSITIVE!!!Oops!
            if (random.Next(2) == 1)
                velX *= -1;

            // Five hits lighten it from black to white in steps of 51; a sixth contact with no
            // life left destroys it.
            TargetLife = 5;

            // Black matches the colour formula for full life: 255 - 51 * 5 = 0.
            target.DrawingColor = Color.Black;
            // X is drawn from 50 to 589, and Y puts the target's centre half a sprite above the
            // top, so it slides in from off screen.
            target.Position = new Point(random.Next(50, SCREEN_WIDTH - 50), -target.Origin.Y);
            target.Velocity = new Point(velX, velY);
        }

        void ResetProjectile()
        {
            // Parked at x 0 above the screen; Update keeps moving it upward, so it stays off
            // screen and counts as ready for the A button.
            projectile.Position = new Point(0, -projectile.Origin.Y);
        }

        void CheckGroundCollision()
        {
            // Triggers once the target's lower edge reaches the screen bottom.
            if (target.Position.Y >= (SCREEN_HEIGHT - target.Origin.Y))
                KillPlayer();

        }

        void CheckAirCollision(GameItem a, GameItem b)
        {
            // The second item decides the effect, so callers pass the item that may be struck as
            // b.
            if (Distance(a.Position, b.Position) < COLLISION_DISTANCE)
            {
                if (b == target)
                {
                    if (TargetLife > 0)
                    {
                        hit = soundBank.GetCue("Hit");
                        hit.Play();
                        // The shot is parked at once so it scores one hit rather than one for
                        // every frame it overlaps.
                        ResetProjectile();
                        TargetLife -= 1;
                        // After the first hit TargetLife is 4, giving 255 - 204 = 51, a dark grey.
                        coloramount = Convert.ToByte(255 - (51 * TargetLife));
                        target.DrawingColor = new Color(coloramount, coloramount, coloramount);
                    }
                    else
                        KillTarget();
                }

                // Adds a bomb, capped at 4, when the second item is the player.
                if (b == player)
                    if (bombnumber < 4)
                        incBomb();


            }
        }
        void incBomb()
        {
            bombnumber++;
        }

        float Distance(Point pointA, Point pointB)
        {
            int x = pointA.X - pointB.X;
            int y = pointA.Y - pointB.Y;

            // Euclidean distance; offsets of 12 and 16 give exactly 20, which just misses the
            // below-20 hit test.
            float distance = (float)Math.Sqrt((x * x) + (y * y));
            return distance;
        }


    }
}
