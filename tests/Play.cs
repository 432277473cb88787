using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Input;
using PuzzleDeFusionXbox360;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace GameTests
{
	/// <summary>
	/// Runs the game as the start joins it (Program.CreateGame) with a script that runs after each of
	/// Game1's updates. The script yields how many frames to let pass, or Until(...) to wait for a
	/// condition. It reads and sets Game1's private fields by name.
	/// </summary>
	class Play : GameComponent
	{
		public readonly Game1 Game1;
		IEnumerator<int> script;
		int wait;
		Func<bool> condition;
		int conditionFrames;
		readonly Dictionary<Buttons, int> taps = new Dictionary<Buttons, int>();
		bool scriptEnded;

		Play(Game1 game) : base(game)
		{
			Game1 = game;
		}

		// MonoGame takes the first thread that made a game for its UI thread, so every game runs on this one.
		static readonly BlockingCollection<Action> games = new BlockingCollection<Action>();
		static readonly List<Game1> keptGames = new List<Game1>();

		static Play()
		{
			Thread thread = new Thread(() =>
			{
				foreach (Action game in games.GetConsumingEnumerable())
					game();
			});
			thread.IsBackground = true;
			thread.Start();
		}

		/// <summary>
		/// Runs one game, its script starting at the first frame or, in play, in sublevel 1-1; true
		/// when the game itself exited before the script ended.
		/// </summary>
		public static bool Run(Func<Play, IEnumerable<int>> steps, bool inPlay = false)
		{
			Exception failure = null;
			bool gameExited = false;
			ManualResetEventSlim done = new ManualResetEventSlim();
			games.Add(() =>
			{
				try
				{
					Game1 game = Program.CreateGame();
					// MonoGame's DesktopGL can't make a game again once one is disposed: each game is
					// kept, only its stand-in pad is unplugged.
					keptGames.Add(game);
					Play play = new Play(game);
					play.script = (inPlay ? play.ToPlay().Concat(steps(play)) : steps(play)).GetEnumerator();
					game.Components.Add(play);
					try
					{
						game.Run();
					}
					finally
					{
						foreach (VirtualPad pad in game.Components.OfType<VirtualPad>().ToList())
							pad.Dispose();
					}
					gameExited = !play.scriptEnded;
				}
				catch (Exception e)
				{
					failure = e;
				}
				done.Set();
			});
			bool finished = done.Wait(TimeSpan.FromSeconds(90));
			foreach (Buttons button in new[] { Buttons.A, Buttons.X, Buttons.Start, Buttons.Back, Buttons.LeftShoulder,
				Buttons.RightShoulder, Buttons.DPadUp, Buttons.DPadDown, Buttons.DPadLeft, Buttons.DPadRight })
				VirtualPad.Hold(button, false);
			Assert.True(finished, "the game froze");
			if (failure != null)
				ExceptionDispatchInfo.Capture(failure).Throw();
			return gameExited;
		}

		public override void Update(GameTime gameTime)
		{
			foreach (Buttons button in new List<Buttons>(taps.Keys))
				if (--taps[button] <= 0)
				{
					VirtualPad.Hold(button, false);
					taps.Remove(button);
				}
			if (condition != null)
			{
				if (!condition())
				{
					Assert.True(--conditionFrames > 0, "timed out waiting");
					return;
				}
				condition = null;
			}
			if (wait > 0)
			{
				wait--;
				return;
			}
			if (script.MoveNext())
				wait = script.Current - 1;
			else
			{
				scriptEnded = true;
				Game.Exit();
			}
		}

		/// <summary>Yield this to wait until the condition holds (at most the given frames).</summary>
		public int Until(Func<bool> condition, int frames = 600)
		{
			this.condition = condition;
			conditionFrames = frames;
			return 1;
		}

		/// <summary>Holds a button through the stand-in pad for the next frames.</summary>
		public void Tap(Buttons button, int frames = 1)
		{
			VirtualPad.Hold(button, true);
			taps[button] = frames;
		}

		/// <summary>
		/// Holds a button and lets it go from a timer, for a press that Game1 waits out inside one
		/// update.
		/// </summary>
		public static void Press(Buttons button, int milliseconds = 150)
		{
			VirtualPad.Hold(button, true);
			Task.Delay(milliseconds).ContinueWith(task => VirtualPad.Hold(button, false));
		}

		static FieldInfo Field(string name)
		{
			return typeof(Game1).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance)
				?? throw new ArgumentException("no field " + name);
		}

		public T Get<T>(string name) => (T)Field(name).GetValue(Game1);

		public void Set(string name, object value) => Field(name).SetValue(Game1, value);

		public int this[string name]
		{
			get => Get<int>(name);
			set => Set(name, value);
		}

		public PuzzlePiece[] Board => Get<PuzzlePiece[]>("puzzlepieces");

		public int[] Pieces(int from, int to)
		{
			int[] codes = new int[to - from + 1];
			for (int i = from; i <= to; i++)
				codes[i - from] = Board[i].piece;
			return codes;
		}

		/// <summary>Empties the board, then puts the code in the given cells.</summary>
		public void Clear()
		{
			foreach (PuzzlePiece cell in Board)
			{
				cell.piece = 0;
				cell.alive = false;
			}
		}

		public void Put(int code, params int[] cells)
		{
			foreach (int cell in cells)
			{
				Board[cell].piece = code;
				Board[cell].alive = true;
			}
		}

		public string Song => Get<Cue>("engineSound").Name;

		/// <summary>From the first frame, through the title's Start Game and the tutorial into sublevel 1-1.</summary>
		IEnumerable<int> ToPlay()
		{
			yield return 1;
			this["time_counter"] = 61;
			Press(Buttons.A);
			yield return Until(() => this["GameMode"] == 8);
			Tap(Buttons.A);
			yield return Until(() => this["GameMode"] == 3);
		}
	}
}
