/*
 * Drives whole jobs of the game from end to end. Each test hands Play.Run an iterator that yields
 * frame counts or Until waits, sets Game1's private fields by name to skip ahead, taps or presses
 * buttons on the virtual pad, and asserts the fields, board cells and song that follow. Tests that
 * need a board in play pass inPlay, so their steps begin in sublevel 1-1 after the title and
 * tutorial. Guide.IsTrialMode is static and shared by every later game, so the tests that change
 * it set it back to true in a finally block.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using PuzzleDeFusionXbox360;
using Xunit;

namespace GameTests
{
	/// <summary>One test a job, each through the running game and the stand-in pad.</summary>
	public class JobTests
	{
		/// <summary>Moves the title menu one step: its input is read when cycle_counter % 8 == 1.</summary>
		static void MenuStep(Play p, Buttons button)
		{
			// A tap lasts one frame, and only one frame in eight reads the menu, so the counter is
			// put just before a read each time; without this, most taps would be lost.
			p["cycle_counter"] = 8;
			p.Tap(button);
		}

		[Fact]
		public void Start_ChoosesTheOnlyPad_PlaysTheTitleCue_AndStartSkipsTheIntro()
		{
			Play.Run(Steps);

			static IEnumerable<int> Steps(Play p)
			{
				// One frame lets the game set itself up before its fields are read.
				yield return 1;
				Assert.Equal(800, p.Game1.GraphicsDevice.PresentationParameters.BackBufferWidth);
				Assert.Equal(600, p.Game1.GraphicsDevice.PresentationParameters.BackBufferHeight);
				// With only the one virtual pad attached, the game picks it as pad One by itself,
				// with no button pressed.
				Assert.True(p.Get<bool>("controller_is_set_bool"));
				Assert.Equal(PlayerIndex.One, p.Get<PlayerIndex>("selected_controller"));
				Cue cue = p.Get<Cue>("engineSound");
				Assert.Equal("title_a-list_22", cue.Name);
				Assert.True(cue.IsPlaying);
				// After 30 frames the intro has not moved time_counter; Start then jumps it to 60
				// and leaves GameMode at 1, the title menu.
				yield return 30;
				Assert.Equal(0, p["time_counter"]);
				p.Tap(Buttons.Start);
				yield return 2;
				Assert.Equal(60, p["time_counter"]);
				Assert.Equal(1, p["GameMode"]);
			}
		}

		[Fact]
		public void TitleMenu_DPadMovesTheHighlight_WithinFiveEntriesInTrial_AndFourWhenPurchased()
		{
			try
			{
				Play.Run(Steps);
			}
			finally
			{
				Guide.IsTrialMode = true;
			}

			static IEnumerable<int> Steps(Play p)
			{
				yield return 1;
				// 61 is one past the 60 that Start sets, so the title is past its intro and its
				// menu answers.
				p["time_counter"] = 61;
				MenuStep(p, Buttons.DPadDown);
				yield return 2;
				// One step down moves the highlight to 1 and plays the beep cue.
				Assert.Equal(1, p["options_index"]);
				Assert.Equal("_beep-02", p.Get<Cue>("soundeffect").Name);
				// Five more steps down from 1 would reach 6, but the highlight stops at 4, the
				// last of the five trial entries; six steps up likewise stop at 0.
				for (int i = 0; i < 5; i++)
				{
					MenuStep(p, Buttons.DPadDown);
					yield return 2;
				}
				Assert.Equal(4, p["options_index"]);
				for (int i = 0; i < 6; i++)
				{
					MenuStep(p, Buttons.DPadUp);
					yield return 2;
				}
				Assert.Equal(0, p["options_index"]);

				// Once the game counts as bought the list has four entries, so five steps down
				// stop at 3, which is Exit.
				Guide.IsTrialMode = false;
				for (int i = 0; i < 5; i++)
				{
					MenuStep(p, Buttons.DPadDown);
					yield return 2;
				}
				Assert.Equal(3, p["options_index"]);
				Assert.Equal("Exit", p.Get<string[]>("title_screen_menu_options")[3]);
			}
		}

		[Fact]
		public void StartGame_ShowsTheTutorialUntilA_ThenSublevelOneWithFiveRowsAndItsSong()
		{
			Play.Run(Steps);

			static IEnumerable<int> Steps(Play p)
			{
				yield return 1;
				p["time_counter"] = 61;
				// The highlight starts on entry 0, Start Game, so a press of A alone leaves the
				// title for the tutorial, mode 8.
				Play.Press(Buttons.A);
				yield return p.Until(() => p["GameMode"] == 8);
				// Ten more frames show that mode 8 holds until A is tapped.
				yield return 10;
				Assert.Equal(8, p["GameMode"]);
				p.Tap(Buttons.A);
				yield return 2;
				Assert.Equal(3, p["GameMode"]);
				Assert.Equal((1, 1), (p["level"], p["sublevel"]));
				// Cells 1-150 run in rows of ten: the first five rows hold colours 1 or 2, each
				// row's tenth cell (10, 20 … 50) is left unchecked, and every cell past 50 is
				// empty.
				for (int cell = 1; cell <= 150; cell++)
				{
					if (cell <= 50 && cell % 10 != 0)
						Assert.InRange(p.Board[cell].piece, 1, 2);
					if (cell > 50)
						Assert.Equal(0, p.Board[cell].piece);
				}
				Assert.Equal("ingame_in-the-big-house-full_22", p.Song);
			}
		}

		[Fact]
		public void Play_CannonMovesAndFires_LinesJoin_AndARouteDetonatesTheMatchedColour()
		{
			Play.Run(Steps, inPlay: true);

			static IEnumerable<int> Steps(Play p)
			{
				// With a timer of 1000, no new row arrives while the routes are built.
				p["addNewLineTimer"] = 1000;
				p.Clear();
				// Cells 1, 3 and 4 hold colour 1 and cell 2 holds colour 2, all in the top row.
				p.Put(1, 1, 3, 4);
				p.Put(2, 2);
				// Each move is a tap and three frames: one step left from the start gives location
				// 4, and five more stop at 1, the left edge.
				p.Tap(Buttons.DPadLeft);
				yield return 3;
				Assert.Equal(4, p["player1_puzzle_location"]);
				for (int i = 0; i < 5; i++)
				{
					p.Tap(Buttons.DPadLeft);
					yield return 3;
				}
				Assert.Equal(1, p["player1_puzzle_location"]);

				p["cycle_counter"] = 0;
				p.Tap(Buttons.A);
				yield return 1;
				// The shot appears in the bottom row under the cannon: location 1 gives cell 140 +
				// 1 = 141.
				Assert.Equal(20, p.Board[141].piece);
				// The shot climbs to cell 11, under the colour-1 block at cell 1, and becomes line
				// code 21; cell 11 is then the master of a route matching colour 1.
				yield return p.Until(() => p.Board[11].piece == 21);
				Assert.Equal((1, 11), (p["colorToMatch"], p["masterConnectionPiece"]));

				p.Tap(Buttons.DPadRight);
				yield return 3;
				p.Tap(Buttons.A);
				// A second shot from location 2 lands at cell 12 as code 22, and joining it turns
				// cell 11 from 21 into 24.
				yield return p.Until(() => p.Board[12].piece == 22);
				Assert.Equal(24, p.Board[11].piece);

				p.Tap(Buttons.DPadRight);
				yield return 3;
				p.Tap(Buttons.A);
				// The third shot, from location 3, completes the route from cell 1 to cell 3,
				// another colour-1 block, and sets off the explosion.
				yield return p.Until(() => p["explosion_in_progress"] == 1);
				// Cells 1, 3 and 4 are three colour-1 blocks at 50 points each, so 150; cell 4
				// counts because it touches cell 3.
				Assert.Equal((150, 3), (p["score"], p["blocks_cleared"]));
				yield return p.Until(() => p["explosion_in_progress"] == 0, 200);
				// When the explosion ends, only the colour-2 block at cell 2 is left, every line
				// and shot is gone, and colorToMatch is cleared.
				Assert.Equal(new[] { 0, 2, 0, 0 }, p.Pieces(1, 4));
				Assert.Equal(0, p.Board.Count(cell => cell.piece >= 20));
				Assert.Equal((3, 0), (p["GameMode"], p["colorToMatch"]));
			}
		}

		[Fact]
		public void X_ErasesAllLinesAndShots()
		{
			Play.Run(Steps, inPlay: true);

			static IEnumerable<int> Steps(Play p)
			{
				// Lines at 51 and 62, a shot at 133 and a chosen colour give X something of each
				// kind to erase.
				p.Put(21, 51);
				p.Put(24, 62);
				p.Put(20, 133);
				p["colorToMatch"] = 2;
				p.Tap(Buttons.X);
				yield return 2;
				Assert.Equal(0, p.Board.Count(cell => cell.piece >= 20));
				Assert.Equal(0, p["colorToMatch"]);
				// The colour blocks in the first 50 cells are kept: at least 40 of them are still
				// filled.
				Assert.True(p.Board.Take(50).Count(cell => cell.piece > 0) >= 40);
			}
		}

		[Fact]
		public void Rows_ArriveOnTime_TheBombRowAfterLinesTillBomb_AndABottomBlockEndsTheGame()
		{
			Play.Run(Steps, inPlay: true);

			static IEnumerable<int> Steps(Play p)
			{
				// An empty board with one colour-3 block at cell 5 shows the shift: a new row
				// pushes it down ten cells, to 15.
				p.Clear();
				p.Put(3, 5);
				// Both counters are two short, and with cycle_counter at 59 the first frame passes
				// with no new row while the second frame brings one.
				p["linesTillBombCounter"] = p["linesTillBomb"] - 2;
				p["time_counter"] = p["addNewLineTimer"] - 2;
				p["cycle_counter"] = 59;
				yield return 1;
				Assert.Equal(0, p.Board[15].piece);
				yield return 1;
				Assert.Equal(3, p.Board[15].piece);
				Assert.All(p.Pieces(1, 9), code => Assert.InRange(code, 1, 2));

				// The bomb counter was also two short, so the next row is the bomb row: exactly
				// one bomb (code 5) in cells 1-4, one in cells 5-9, and play goes on.
				p["cycle_counter"] = 0;
				yield return 1;
				Assert.Equal(1, p.Pieces(1, 4).Count(code => code == 5));
				Assert.Equal(1, p.Pieces(5, 9).Count(code => code == 5));
				Assert.Equal(3, p["GameMode"]);

				// With a colour block in the bottom row at cell 145, the next row ends the game,
				// which is GameMode 6.
				p.Put(1, 145);
				p["cycle_counter"] = 0;
				yield return 1;
				Assert.Equal(6, p["GameMode"]);
			}
		}

		[Fact]
		public void GameOver_EmptiesTheBoard_ThenContinueRestartsTheSublevel_OrReturnsToTheTitle()
		{
			Play.Run(Steps, inPlay: true);

			static IEnumerable<int> Steps(Play p)
			{
				// A score and a sublevel are set first, so Continue can be seen to clear the one
				// and keep the other.
				p["sublevel"] = 3;
				p["score"] = 500;
				p.Put(1, 145);
				// One frame short of the row timer, with a bottom-row block at 145, the first
				// frame brings the row that ends the game.
				p["time_counter"] = p["addNewLineTimer"] - 1;
				p["cycle_counter"] = 0;
				yield return 1;
				Assert.Equal(6, p["GameMode"]);
				// By gameover_timer 151 every cell from 0 to 149 is empty; by 226 the menu is up
				// with its highlight on the first entry, Continue.
				yield return p.Until(() => p["gameover_timer"] == 151);
				Assert.All(p.Pieces(0, 149), code => Assert.Equal(0, code));
				yield return p.Until(() => p["gameover_timer"] == 226);
				Assert.Equal(0, p["options_index"]);
				Play.Press(Buttons.A);
				yield return 2;
				// Continue restarts sublevel 3 with score 0, its own song playing, no shots, and
				// five fresh rows: cells 41-49 filled and 51-150 empty.
				Assert.Equal((3, 0, 3), (p["GameMode"], p["score"], p["sublevel"]));
				Assert.Equal(0, p.Board.Count(cell => cell.piece == 20));
				Assert.Equal("ingame_failure-is-not-an-option-full_16", p.Song);
				Assert.True(p.Get<Cue>("engineSound").IsPlaying);
				Assert.All(p.Pieces(41, 49), code => Assert.NotEqual(0, code));
				Assert.All(p.Pieces(51, 150), code => Assert.Equal(0, code));

				// Mode 6 with timer 226 is set again to reach the menu, and one step down picks
				// the entry that returns to the title.
				p["GameMode"] = 6;
				p["gameover_timer"] = 226;
				MenuStep(p, Buttons.DPadDown);
				yield return 2;
				p.Tap(Buttons.A);
				yield return 2;
				Assert.Equal(1, p["GameMode"]);
				Assert.Equal("title_a-list_22", p.Song);
			}
		}

		[Fact]
		public void Bomb_ClearsTheBoard_ThenStats_ThenTheNextSublevelLevelAndFinallyTheCredits()
		{
			Play.Run(Steps, inPlay: true);

			static IEnumerable<int> Steps(Play p)
			{
				p["addNewLineTimer"] = 1000;
				p.Clear();
				p.Put(5, 1, 3);
				p.Put(2, 2, 25, 36);
				p.Put(1, 47);
				p.Put(21, 11, 13);
				p.Put(22, 12);
				p["colorToMatch"] = 5;
				p["masterConnectionPiece"] = 11;
				yield return p.Until(() => p["GameMode"] == 4, 200);
				// Setting off the bombs empties the whole board; the two bombs score 50 each, so
				// 100 with 2 blocks cleared, and the stage-clear song plays in mode 4.
				Assert.Equal(0, p.Board.Count(cell => cell.piece > 0));
				Assert.Equal((100, 2), (p["score"], p["blocks_cleared"]));
				Assert.Equal("stageclear_numero-ocho_22_short", p.Song);
				p["time_counter"] = 18;
				yield return p.Until(() => p["GameMode"] == 3, 400);
				// Back in play at sublevel 1-2, the score is 150, blocks_cleared starts again at
				// 0, and that sublevel's song plays.
				Assert.Equal((150, 0), (p["score"], p["blocks_cleared"]));
				Assert.Equal((1, 2), (p["level"], p["sublevel"]));
				Assert.Equal("ingame-party-party-party-full_22", p.Song);

				// Finishing sublevel 10 moves on to level 2, sublevel 1, with level 2's
				// background, frame, row timer and bomb count.
				p["sublevel"] = 10;
				p["GameMode"] = 4;
				p["time_counter"] = 22;
				yield return p.Until(() => p["GameMode"] == 3);
				Assert.Equal((2, 1), (p["level"], p["sublevel"]));
				Assert.Same(p.Game1.Content.Load<Texture2D>("Sprites\\bkg_screen2-1"), p.Get<Texture2D>("bkg1Texture"));
				Assert.Same(p.Game1.Content.Load<Texture2D>("Sprites\\board_frame2-1"), p.Get<GameObject>("puzzleFrame").sprite);
				Assert.Equal((5, 10), (p["addNewLineTimer"], p["linesTillBomb"]));

				// Finishing sublevel 10 of level 6 goes to the credits, mode 71, with the ending
				// song.
				p["level"] = 6;
				p["sublevel"] = 10;
				p["GameMode"] = 4;
				p["time_counter"] = 22;
				yield return p.Until(() => p["GameMode"] == 71);
				Assert.Equal("ending_11", p.Song);
			}
		}

		[Fact]
		public void Pause_StartPausesTheSong_AndResumePlayingReturnsToPlay()
		{
			Play.Run(Steps, inPlay: true);

			static IEnumerable<int> Steps(Play p)
			{
				// Start is held for 300 ms; it opens the pause menu (mode 5) and pauses the song.
				Play.Press(Buttons.Start, 300);
				yield return p.Until(() => p["GameMode"] == 5);
				Assert.True(p.Get<Cue>("engineSound").IsPaused);
				// Five frames later the game is still paused.
				yield return 5;
				Assert.Equal(5, p["GameMode"]);
				// A on the first entry, Resume Playing, returns to mode 3 with no shots on the
				// board and the song playing again.
				Play.Press(Buttons.A);
				yield return 2;
				Assert.Equal(3, p["GameMode"]);
				Assert.Equal(0, p.Board.Count(cell => cell.piece == 20));
				Assert.False(p.Get<Cue>("engineSound").IsPaused);
				Assert.True(p.Get<Cue>("engineSound").IsPlaying);
			}
		}

		[Fact]
		public void HowToPlay_ShoulderButtonsTurnTheTwoPages_AndXReturnsToTheTitle()
		{
			Play.Run(Steps);

			static IEnumerable<int> Steps(Play p)
			{
				yield return 1;
				p["time_counter"] = 61;
				// The title's second entry (index 1) opens how-to-play, mode 10, with temp as the
				// page number.
				p["options_index"] = 1;
				p.Tap(Buttons.A);
				yield return 2;
				Assert.Equal((10, 1), (p["GameMode"], p["temp"]));
				p.Tap(Buttons.RightShoulder);
				yield return 2;
				Assert.Equal(2, p["temp"]);
				Assert.Same(p.Game1.Content.Load<Texture2D>("Sprites//quick_tips_page2-1"), p.Get<Texture2D>("tutorialTexture"));
				// There are two pages, so turning right on page 2 stays on 2; left goes back to 1,
				// and X returns to the title and its song.
				p.Tap(Buttons.RightShoulder);
				yield return 2;
				Assert.Equal(2, p["temp"]);
				p.Tap(Buttons.LeftShoulder);
				yield return 2;
				Assert.Equal(1, p["temp"]);
				p.Tap(Buttons.X);
				yield return 2;
				Assert.Equal(1, p["GameMode"]);
				Assert.Equal("title_a-list_22", p.Song);
			}
		}

		[Fact]
		public void Credits_ScrollWithTheEndingCue_AndBackReturnsToTheTitle()
		{
			Play.Run(Steps);

			static IEnumerable<int> Steps(Play p)
			{
				yield return 1;
				p["time_counter"] = 61;
				// The third entry (index 2) opens the credits, mode 71, with the ending song.
				p["options_index"] = 2;
				p.Tap(Buttons.A);
				yield return 3;
				Assert.Equal(71, p["GameMode"]);
				Assert.Equal("ending_11", p.Song);
				// Three frames in, the credit roll's Y is expected inside a band 9.5 pixels wide.
				GameObject credits = p.Get<GameObject>("ending_creditsGameObject");
				Assert.InRange(credits.position.Y, 2070f, 2079.5f);
				p.Tap(Buttons.Back);
				yield return 2;
				Assert.Equal(1, p["GameMode"]);
				Assert.Equal("title_a-list_22", p.Song);
			}
		}

		[Fact]
		public void UnlockFullGame_FindsNoMarketplaceInTrial_AndIsExitWhenPurchased()
		{
			// Console output is caught so the marketplace message can be checked, and it is put
			// back in the finally block.
			TextWriter console = Console.Out;
			StringWriter output = new StringWriter();
			Console.SetOut(output);
			try
			{
				// In trial, entry 3 asks for the marketplace and finds none; the title stays up
				// until the script ends, so Run returns false and IsTrialMode is unchanged.
				Assert.False(Play.Run(Trial));
				Assert.Contains("marketplace is not available", output.ToString());
				Assert.True(Guide.IsTrialMode);
				Guide.IsTrialMode = false;
				// Once bought, the same entry is Exit: the game closes before its ten frames are
				// up, so Run returns true.
				Assert.True(Play.Run(Purchased));
			}
			finally
			{
				Console.SetOut(console);
				Guide.IsTrialMode = true;
			}

			static IEnumerable<int> Trial(Play p)
			{
				yield return 1;
				p["time_counter"] = 61;
				p["options_index"] = 3;
				p.Tap(Buttons.A);
				yield return 3;
				Assert.Equal(1, p["GameMode"]);
			}

			static IEnumerable<int> Purchased(Play p)
			{
				yield return 1;
				p["time_counter"] = 61;
				p["options_index"] = 3;
				p.Tap(Buttons.A);
				yield return 10;
			}
		}

		[Fact]
		public void Exit_FromTheTitlePauseAndGameOverMenus_ClosesTheGame()
		{
			// Tries each menu's Exit entry: index 4 on the trial title, and index 2 in pause (mode
			// 5) and on game over (mode 6 at timer 226). True means the game closed before its
			// script ended.
			Assert.True(Play.Run(Title));
			Assert.True(Play.Run(Pause, inPlay: true));
			Assert.True(Play.Run(GameOver, inPlay: true));

			static IEnumerable<int> Title(Play p)
			{
				yield return 1;
				p["time_counter"] = 61;
				p["options_index"] = 4;
				p.Tap(Buttons.A);
				yield return 10;
			}

			static IEnumerable<int> Pause(Play p)
			{
				p["GameMode"] = 5;
				p["options_index"] = 2;
				p.Tap(Buttons.A);
				yield return 10;
			}

			static IEnumerable<int> GameOver(Play p)
			{
				p["GameMode"] = 6;
				p["gameover_timer"] = 226;
				p["options_index"] = 2;
				p.Tap(Buttons.A);
				yield return 10;
			}
		}

		[Fact]
		public void MusicTimeline_SwitchesPulsesAndFlashesAtTheSongsSeconds_AndTheEffectSetFollowsTheLevel()
		{
			Play.Run(Steps, inPlay: true);

			static IEnumerable<int> Steps(Play p)
			{
				// New rows are held off and sublevel 2's song is set, so the timeline follows that
				// song.
				p["addNewLineTimer"] = 1000;
				p["sublevel"] = 2;
				p.Game1.set_song();
				// Each tuple holds a song second and the puzzle_pulse, board_pulse and
				// flashScreenToggle expected there; for example, at second 14 all three are 1, and
				// at 34 only the flash is.
				foreach ((int second, int puzzle, int board, int flash) in new[] { (11, 0, 1, 0), (14, 1, 1, 1), (34, 0, 0, 1), (41, 1, 1, 1) })
				{
					// flashScreenToggle is zeroed so any flash seen comes from this second;
					// time_counter one short with cycle_counter at 60 lets one update reach it.
					p["flashScreenToggle"] = 0;
					p["time_counter"] = second - 1;
					p["cycle_counter"] = 60;
					yield return 1;
					Assert.Equal((puzzle, board, flash), (p["puzzle_pulse"], p["board_pulse"], p["flashScreenToggle"]));
				}

				// The background effect follows the level: lightning on level 1, checkered on 2
				// and stars on 3, each drawn at the frame that pulserThisPiece names.
				foreach ((int level, string set) in new[] { (1, "lightning"), (2, "checkered"), (3, "stars") })
				{
					p["level"] = level;
					yield return 1;
					string name = "brd_bkg_" + set + "_f" + p["pulserThisPiece"];
					Assert.Same(p.Get<Texture2D>(name), p.Get<Texture2D>("bkg_effect_to_draw"));
				}
			}
		}
	}
}
