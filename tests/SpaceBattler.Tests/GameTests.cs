/*
 * Drives a live Game1 through Play.Run, which builds a fresh game on one shared game thread and,
 * unless afterFirstFrame is false, advances it one frame before the test body runs. Tests reach
 * private fields and methods by name through Play's Get, Set and Call reflection helpers. Input
 * comes in two ways: real mouse and pad presses held across frames through HoldMouse and HoldPad,
 * or a GamePadState written into "currentState" before calling an update method directly. Calling
 * methods directly isolates one step from frame timing.
 */
using System;
using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace SpaceBattler.Tests
{
    public class GameTests
    {
        /// <summary>
        /// Sets only the left stick's X and the listed buttons, with both triggers at zero, so
        /// Pad(-1) is the stick fully left and Pad(0, Buttons.A) is A alone.
        /// </summary>
        static GamePadState Pad(float leftStickX, params Buttons[] buttons) =>
            new GamePadState(new Vector2(leftStickX, 0), Vector2.Zero, 0, 0, buttons);

        /// <summary>Puts the shot on the target and runs the hit check, as a shot arriving does.</summary>
        static void Contact(Game1 game)
        {
            GameItem target = game.Get<GameItem>("target"), shot = game.Get<GameItem>("projectile");
            // Putting the shot exactly on the target makes their distance zero, inside the
            // 20-pixel reach, and calling the check directly skips the movement a frame would
            // apply first.
            shot.Position = target.Position;
            game.Call("CheckAirCollision", shot, target);
        }

        [Fact]
        public void Start_OpensA640x480WindowOnTheTitleScreen() => Play.Run(game =>
        {
            Assert.Equal(new Point(640, 480), game.Window.ClientBounds.Size);
            Assert.False(game.Get<bool>("isGameRunning"));
            Assert.False(game.Get<bool>("win") || game.Get<bool>("lose"));
            // The title texture's bounds equal the 640x480 client area checked above.
            Assert.Equal(new Rectangle(0, 0, 640, 480), game.Get<HudItem>("titleScreen").Texture.Bounds);
        });

        [Fact]
        public void LeftClick_OnTheLoseScreen_BeginsAGameWithThreeLivesLevelOneAndTwoBombs() => Play.Run(game =>
        {
            // Seeds a lost game with spent values so the asserts show a reset rather than the
            // fields' starting values.
            game.Set("lose", true);
            game.Set("lives", 0);
            game.Set("level", 4);
            game.Set("bombnumber", 0);

            Play.HoldMouse(1, game.RunOneFrame);

            Assert.True(game.Get<bool>("isGameRunning"));
            Assert.False(game.Get<bool>("lose"));
            Assert.Equal(3, game.Get<int>("lives"));
            Assert.Equal(1, game.Get<int>("level"));
            Assert.Equal(2, game.Get<int>("bombnumber"));
            // 48 is 3 lives at 16 pixels each, the same rule checked as 16 * lives when lives run
            // out.
            Assert.Equal(48, game.Get<HudItem>("livesDisplay").Width);
        });

        [Fact]
        public void PadStart_BeginsAGameUnderPadControl() => Play.Run(game =>
        {
            // With afterFirstFrame false, the pad is attached before the game's first frame.
            Play.HoldPad(Buttons.Start, game.RunOneFrame);

            Assert.True(game.Get<bool>("isGameRunning"));
            Assert.False(game.Get<bool>("mouselistener"));
            // 320 is half the 640-pixel width, so the ship starts centred.
            Assert.Equal(320, game.Get<GameItem>("player").Position.X);
        }, afterFirstFrame: false);

        [Fact]
        public void Ship_FollowsTheMouseX_OrMovesFivePixelsAFrameWithThePadStick() => Play.Run(game =>
        {
            game.Call("BeginGame");
            GameItem player = game.Get<GameItem>("player");

            Mouse.SetPosition(200, 100);
            game.RunOneFrame();
            // The mouse's Y of 100 is ignored: the ship keeps its row at 464, 16 pixels above the
            // 480-pixel bottom.
            Assert.Equal(new Point(200, 464), player.Position);

            game.Set("mouselistener", false);
            // With the mouse listener off, the stick drives the ship: one step left from 320 gives
            // 315, then two steps right give 325.
            game.Set("currentState", Pad(-1));
            game.Call("UpdatePlayer");
            Assert.Equal(new Point(315, 464), player.Position);
            game.Set("currentState", Pad(1));
            game.Call("UpdatePlayer");
            game.Call("UpdatePlayer");
            Assert.Equal(325, player.Position.X);
        });

        [Fact]
        public void PadStick_StopsTheShipOnceItIsWithin16PixelsOfAnEdge() => Play.Run(game =>
        {
            game.Call("BeginGame");
            game.Set("mouselistener", false);
            GameItem player = game.Get<GameItem>("player");

            game.Set("currentState", Pad(-1));
            for (int frame = 0; frame < 100; frame++)
                game.Call("UpdatePlayer");
            // The limit is checked before each 5-pixel step, so from 320 the ship stops at 15.
            Assert.Equal(15, player.Position.X);

            game.Set("currentState", Pad(1));
            // Mirrors the left stop: stepping right from 15, the ship halts at 625, 15 pixels from
            // the 640-pixel edge.
            for (int frame = 0; frame < 200; frame++)
                game.Call("UpdatePlayer");
            Assert.Equal(625, player.Position.X);
        });

        [Fact]
        public void LeftClick_PlaysShootAndFiresAShotThatRisesTwelvePixelsAFrame() => Play.Run(game =>
        {
            game.Call("BeginGame");
            GameItem shot = game.Get<GameItem>("projectile");
            shot.Position = new Point(50, 100); // a click refires even with a shot in flight
            Mouse.SetPosition(200, 100);

            // Button 1 is the left button, held through exactly one frame, so the shot is fired at
            // the mouse's X.
            Play.HoldMouse(1, game.RunOneFrame);
            Assert.Equal(new Point(200, 444), shot.Position); // just above the 32-pixel ship
            Assert.True(game.Get<Cue>("fire").IsPlaying);

            game.RunOneFrame();
            // One more frame lifts the shot 12 pixels, from 444 to 432.
            Assert.Equal(new Point(200, 432), shot.Position);

            Thread.Sleep(300); // the 0.1-second Shoot wave ends, and the next frame clears its cue
            game.RunOneFrame();
            Assert.True(game.Get<Cue>("fire").IsStopped);
        });

        [Fact]
        public void PadA_FiresOnlyOnceTheLastShotHasLeftTheTop() => Play.Run(game =>
        {
            game.Call("BeginGame");
            GameItem shot = game.Get<GameItem>("projectile");
            game.Set("currentState", Pad(0, Buttons.A));

            shot.Position = new Point(100, 4); // its top edge is still on the screen
            // CheckFire reads A from the injected state; at Y 4 nothing happens, while at Y 3 the
            // shot is moved back to 444.
            game.Call("CheckFire");
            Assert.Equal(new Point(100, 4), shot.Position);

            shot.Position = new Point(100, 3);
            game.Call("CheckFire");
            Assert.Equal(444, shot.Position.Y);
        });

        [Fact]
        public void ShotWithin20Pixels_PlaysHitAndCostsTheTargetALife() => Play.Run(game =>
        {
            game.Call("BeginGame");
            GameItem target = game.Get<GameItem>("target"), shot = game.Get<GameItem>("projectile");
            // A frame moves the target 1 pixel down and the shot 12 up: they end it 20 pixels apart.
            target.Position = new Point(300, 199);
            shot.Position = new Point(300, 232);

            // The first frame leaves life at 5 and the second scores, so the hit lands on the
            // frame after the two come 20 apart.
            game.RunOneFrame();
            Assert.Equal(5, game.Get<int>("TargetLife"));

            game.RunOneFrame();
            Assert.Equal(4, game.Get<int>("TargetLife"));
            // The target is drawn at grey 51 once it is down to 4 lives.
            Assert.Equal(new Color(51, 51, 51), target.DrawingColor);
            Assert.Equal(new Point(0, -4), shot.Position); // parked, so it cannot score twice
            Assert.True(game.Get<Cue>("hit").IsPlaying);
        });

        [Fact]
        public void FiveHits_ThenTheNextContactDestroysTheTarget() => Play.Run(game =>
        {
            game.Call("BeginGame");
            GameItem target = game.Get<GameItem>("target");
            target.Position = new Point(300, 200);
            // Counting life from 4 down to 0 shows that each of five contacts costs one life while
            // the level stays at 1.
            for (int life = 4; life >= 0; life--)
            {
                Contact(game);
                Assert.Equal(life, game.Get<int>("TargetLife"));
            }
            Assert.Equal(1, game.Get<int>("level"));

            // A sixth contact at zero life destroys the target: level goes 1 to 2, bombs 2 to 3,
            // life refills to 5, and the target restarts at Y -16, above the top.
            Contact(game);
            Assert.Equal(2, game.Get<int>("level"));
            Assert.Equal(3, game.Get<int>("bombnumber"));
            Assert.Equal(5, game.Get<int>("TargetLife"));
            Assert.Equal(-16, target.Position.Y);
            Assert.True(game.Get<Cue>("boom").IsPlaying);
        });

        [Fact]
        public void FifthDestroyedTarget_WinsTheGame() => Play.Run(game =>
        {
            game.Call("BeginGame");
            // Five targets at six contacts each make 30 contacts, and the game still runs at the
            // start of every round until the fifth destruction.
            for (int destroyed = 0; destroyed < 5; destroyed++)
            {
                Assert.True(game.Get<bool>("isGameRunning"));
                for (int contact = 0; contact < 6; contact++)
                    Contact(game);
            }
            Assert.True(game.Get<bool>("win"));
            Assert.False(game.Get<bool>("isGameRunning"));
        });

        [Fact]
        public void RightClick_PlaysMissleAndDropsABombThatHitsATargetWithin20Pixels() => Play.Run(game =>
        {
            game.Call("BeginGame");
            Mouse.SetPosition(300, 100);

            // Button 3 is the right button, held through two frames; bombs dropping only from 2 to
            // 1 shows one press spends one bomb.
            Play.HoldMouse(3, () => { game.RunOneFrame(); game.RunOneFrame(); });
            Assert.True(game.Get<bool>("bombing"));
            Assert.Equal(1, game.Get<int>("bombnumber")); // one bomb a press, however long it is held
            Assert.Equal(new Point(300, 464), game.Get<GameItem>("Bomb").Position);
            Assert.True(game.Get<Cue>("missle").IsPlaying);

            game.Get<GameItem>("target").Position = new Point(300, 444); // falls to 19 pixels above the ship
            game.RunOneFrame();
            Assert.Equal(4, game.Get<int>("TargetLife"));
        });

        [Fact]
        public void Bomb_OnlyWhileBombsRemain_AndTheExplosionEndsAfter40Frames() => Play.Run(game =>
        {
            game.Call("BeginGame");
            // With no bombs, B neither starts a bomb nor takes the count below zero.
            game.Set("currentState", Pad(0, Buttons.B));
            game.Set("bombnumber", 0);
            game.Call("CheckFire");
            Assert.False(game.Get<bool>("bombing"));
            Assert.Equal(0, game.Get<int>("bombnumber"));
            game.Set("currentState", Pad(0)); // released, so the next press counts
            game.Call("CheckFire");

            game.Set("bombnumber", 1);
            game.Set("currentState", Pad(0, Buttons.B));
            game.Call("CheckFire");
            Assert.True(game.Get<bool>("bombing"));
            Assert.Equal(0, game.Get<int>("bombnumber"));

            // After 40 updates the explosion is still on, with its scaling at 40; the 41st update
            // ends it.
            for (int frame = 0; frame < 40; frame++)
                game.Call("UpdateBomb");
            Assert.True(game.Get<bool>("bombing"));
            Assert.Equal(new Vector2(40), game.Get<GameItem>("Bomb").Scaling);
            game.Call("UpdateBomb");
            Assert.False(game.Get<bool>("bombing"));
        });

        [Fact]
        public void TargetReachingTheBottom_CostsALife_AndTheLastLifeLosesTheGame() => Play.Run(game =>
        {
            game.Call("BeginGame");
            GameItem target = game.Get<GameItem>("target");
            // Three bottom arrivals take lives from 3 to 2, 1 and 0.
            for (int lives = 2; lives >= 0; lives--)
            {
                target.Position = new Point(300, 463); // one frame from the bottom
                game.RunOneFrame();
                Assert.Equal(lives, game.Get<int>("lives"));
                Assert.Equal(16 * lives, game.Get<HudItem>("livesDisplay").Width);
                // The ship's grey rises 85 a lost life: 85 at 2 lives, 170 at 1 and 255 at 0.
                byte shade = (byte)(255 - 85 * lives);
                Assert.Equal(new Color(shade, shade, shade), game.Get<GameItem>("player").DrawingColor);
                Assert.Equal(-16, target.Position.Y);
                Assert.Equal(lives > 0, game.Get<bool>("isGameRunning"));
            }
            Assert.True(game.Get<bool>("lose"));
        });

        [Fact]
        public void Scenery_BackgroundScrollsAndWraps_AndTheGreyStarsFall() => Play.Run(game =>
        {
            game.Call("BeginGame");
            // All 120 stars are drawn at grey 126.
            GameItem[] stars = game.Get<GameItem[]>("spacecrap");
            Assert.Equal(120, stars.Length);
            Assert.All(stars, star => Assert.Equal(new Color(126, 126, 126), star.DrawingColor));
            // A lifeamount of 0 lets this star move on the first frame instead of waiting.
            stars[0].Set("lifeamount", 0);
            int startY = stars[0].Position.Y;

            game.RunOneFrame();
            // The background starts at -512 and rises .05 a frame; the check allows 3 decimal
            // places.
            Assert.Equal(-512 + .05f, game.Get<float>("BackLocal"), 3);
            Assert.Equal(startY + stars[0].Velocity.Y, stars[0].Position.Y);

            // From .01 the next frame passes 0, and the background wraps back to -512.
            game.Set("BackLocal", .01f);
            game.RunOneFrame();
            Assert.Equal(-512f, game.Get<float>("BackLocal"));
        });

        [Fact]
        public void Star_WaitsThenFalls_AndRespawnsAboveTheTopOncePast490() => Play.Run(game =>
        {
            // Uses a star and the game's own Random without starting a game, calling Update
            // directly.
            GameItem star = game.Get<GameItem[]>("spacecrap")[0];
            Random random = game.Get<Random>("random");
            star.Set("lifeamount", 1);
            star.Position = new Point(100, 490);

            // With lifeamount 1, the first Update holds the star still and the second moves it
            // down by its Y velocity.
            star.Update(random);
            Assert.Equal(new Point(100, 490), star.Position);
            star.Update(random);
            Assert.Equal(490 + star.Velocity.Y, star.Position.Y);

            star.Update(random);
            int speed = star.Velocity.Y;
            // Past 490 the star respawns at -3 times its speed with scaling (1, speed), so a speed
            // of 4 gives Y -12 and scaling (1, 4).
            Assert.Equal(-3 * speed, star.Position.Y);
            Assert.Equal(new Vector2(1, speed), star.Scaling);
            Assert.InRange(star.Get<int>("lifeamount"), 1, 449);
        });

        [Fact]
        public void PadBack_EndsTheRunningGame() => Play.Run(game =>
        {
            // As a component, FrameLimit updates every frame, and its 60-frame exit keeps Run from
            // looping forever if Back is not seen.
            var frames = new FrameLimit(game);
            game.Components.Add(frames);
            Play.HoldPad(Buttons.Back, game.Run); // Run returns once the game exits
            // Back seen in Run's first Update (made before its loop) ends it after the loop's first.
            Assert.Equal(2, frames.Count);
        }, afterFirstFrame: false);

        /// <summary>Counts frames, and ends a game that runs 60 of them.</summary>
        class FrameLimit : GameComponent
        {
            /// <summary>
            /// Frames counted so far, one per Update.
            /// </summary>
            public int Count;

            public FrameLimit(Game game) : base(game) { }

            public override void Update(GameTime gameTime)
            {
                // The prefix increment makes the exit happen in the 60th Update itself.
                if (++Count == 60)
                    Game.Exit();
            }
        }
    }
}
