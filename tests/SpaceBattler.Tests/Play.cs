using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using System.Threading;
using Microsoft.Xna.Framework.Input;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SpaceBattler.Tests
{
    /// <summary>
    /// Runs the real game under Xvfb, every game on one thread (MonoGame takes the first thread
    /// that uses it as its UI thread); the mouse is pressed through xdotool, the pad is SDL's
    /// virtual game controller.
    /// </summary>
    static class Play
    {
        static readonly BlockingCollection<Action> gameThreadWork = new BlockingCollection<Action>();

        static Play()
        {
            new Thread(() => { foreach (Action work in gameThreadWork.GetConsumingEnumerable()) work(); }) { IsBackground = true }.Start();
        }

        // MonoGame expects one Game a process: a disposed one shuts sound and SDL down under the
        // next. So each test's game is kept, never disposed or finalized.
        static readonly List<Game1> games = new List<Game1>();

        /// <summary>Runs a test on a new game, by default past its first frame; one Update a frame.</summary>
        public static void Run(Action<Game1> test, bool afterFirstFrame = true)
        {
            ExceptionDispatchInfo failure = null;
            using (var done = new ManualResetEventSlim())
            {
                gameThreadWork.Add(() =>
                {
                    try
                    {
                        var game = new Game1();
                        games.Add(game);
                        game.IsFixedTimeStep = false;
                        if (afterFirstFrame)
                            game.RunOneFrame();
                        test(game);
                    }
                    catch (Exception e) { failure = ExceptionDispatchInfo.Capture(e is TargetInvocationException ? e.InnerException : e); }
                    finally { done.Set(); }
                });
                Assert.True(done.Wait(TimeSpan.FromSeconds(30)), "the game did not finish in time");
            }
            failure?.Throw();
        }

        const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Instance;

        public static T Get<T>(this object owner, string field) => (T)owner.GetType().GetField(field, Private).GetValue(owner);

        public static void Set(this object owner, string field, object value) => owner.GetType().GetField(field, Private).SetValue(owner, value);

        public static void Call(this Game1 game, string method, params object[] args) => typeof(Game1).GetMethod(method, Private).Invoke(game, args);

        /// <summary>Holds a mouse button (1 left, 3 right) down through the given frames.</summary>
        public static void HoldMouse(int button, Action frames)
        {
            Xdotool("mousedown " + button);
            try { frames(); }
            finally { Xdotool("mouseup " + button); }
        }

        /// <summary>
        /// Presses or releases a button in X, then lets SDL read its events as Run does before each
        /// frame, since SDL answers mouse state from what it last read.
        /// </summary>
        static void Xdotool(string arguments)
        {
            using (Process xdotool = Process.Start("xdotool", arguments))
                xdotool.WaitForExit();
            SDL_PumpEvents();
        }

        const string Sdl = "libSDL2-2.0.so.0";
        [DllImport(Sdl)] static extern void SDL_PumpEvents();
        [DllImport(Sdl)] static extern int SDL_JoystickAttachVirtual(int type, int axes, int buttons, int hats);
        [DllImport(Sdl)] static extern int SDL_JoystickDetachVirtual(int deviceIndex);
        [DllImport(Sdl)] static extern IntPtr SDL_JoystickOpen(int deviceIndex);
        [DllImport(Sdl)] static extern void SDL_JoystickClose(IntPtr joystick);
        [DllImport(Sdl)] static extern int SDL_JoystickSetVirtualButton(IntPtr joystick, int button, byte pressed);

        /// <summary>
        /// Plugs in a pad holding Start or Back through the given frames. MonoGame sees it when it
        /// reads SDL's events: at Initialize, and every frame of Run.
        /// </summary>
        public static void HoldPad(Buttons button, Action frames)
        {
            const int GameControllerType = 1;
            int device = SDL_JoystickAttachVirtual(GameControllerType, 6, 15, 0);
            IntPtr joystick = SDL_JoystickOpen(device);
            // SDL's game-controller order: A, B, X, Y, Back, Guide, Start.
            SDL_JoystickSetVirtualButton(joystick, button == Buttons.Back ? 4 : 6, 1);
            try { frames(); }
            finally
            {
                SDL_JoystickClose(joystick);
                SDL_JoystickDetachVirtual(device);
            }
        }
    }
}
