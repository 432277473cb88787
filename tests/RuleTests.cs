/*
 * Checks the single rules the jobs rest on, by calling Game1's own board methods on cells the test
 * lays out, or by driving the pad choice and the pause and game-over menus directly. Every
 * table-driven test clears the board again for each case, so each case sees only the cells it
 * puts.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using PuzzleDeFusionXbox360;
using Xunit;

namespace GameTests
{
	/// <summary>
	/// The rules the jobs rest on, through Game1's own methods on a board set up in the running game
	/// (the title screen leaves the board alone).
	/// </summary>
	public class RuleTests
	{
		[Fact]
		public void WithTwoPads_NoneIsChosenUntilAIsPressed()
		{
			Play.Run(Steps);

			static IEnumerable<int> Steps(Play p)
			{
				yield return 1;
				// A second virtual pad makes the choice open, and clearing controller_is_set_bool
				// makes the game choose again.
				p.Game1.Components.Add(new VirtualPad(p.Game1));
				p.Set("controller_is_set_bool", false);
				yield return 3;
				Assert.False(p.Get<bool>("controller_is_set_bool"));
				// While no pad is chosen, cycle_counter sits at -100; A on a pad chooses it, and
				// cycle_counter is 0 that frame.
				Assert.Equal(-100, p["cycle_counter"]);
				p.Tap(Buttons.A);
				yield return 1;
				Assert.True(p.Get<bool>("controller_is_set_bool"));
				Assert.Equal(0, p["cycle_counter"]);
			}
		}

		[Fact]
		public void FixConnections_JoinsLinesIntoCornersTeesAndEnds_AndDropsAVerticalUnderAHorizontal()
		{
			Play.Run(Steps);

			static IEnumerable<int> Steps(Play p)
			{
				yield return 1;
				p["colorToMatch"] = 1;
				// Each case lays out line codes, runs fixConnections and reads one cell. A 22 left
				// of a 21 makes 23, a 22 to its right makes 24, and one on both sides makes 27. A
				// 22 above a 21 clears the 21, while a 24 above a 23 becomes 29.
				foreach (((int cell, int code)[] board, int read, int expected) in new[]
				{
					(new[] { (54, 22), (55, 21) }, 55, 23),
					(new[] { (55, 21), (56, 22) }, 55, 24),
					(new[] { (54, 22), (55, 21), (56, 22) }, 55, 27),
					(new[] { (45, 22), (55, 21) }, 55, 0),
					(new[] { (45, 24), (55, 23) }, 45, 29),
				})
				{
					p.Clear();
					foreach ((int cell, int code) in board)
						p.Put(code, cell);
					p.Game1.fixConnections();
					Assert.Equal(expected, p.Board[read].piece);
				}
			}
		}

		[Fact]
		public void TraceRoutes_DetonatesOnlyThroughAnUnbrokenLineToAnotherBlockOfTheMatchedColour()
		{
			Play.Run(Steps);

			static IEnumerable<int> Steps(Play p)
			{
				yield return 1;
				foreach ((int[] lines, int farColour, bool detonates) in new[]
				{
					(new[] { 16, 17 }, 1, true),
					(new[] { 16 }, 1, false),
					(new[] { 16, 17 }, 2, false),
				})
				{
					p.Clear();
					// A colour-1 block at cell 5 and a far block at cell 8 have ends (21) under
					// them at 15 and 18, with 22 between: 16 and 17 make the route whole, 16 alone
					// breaks it at 17, and a far block of colour 2 doesn't match.
					p.Put(1, 5);
					p.Put(farColour, 8);
					p.Put(21, 15, 18);
					p.Put(22, lines);
					p["colorToMatch"] = 1;
					p["masterConnectionPiece"] = 15;
					p["explosion_in_progress"] = 0;
					p.Game1.trace_routes();
					Assert.Equal(detonates ? 1 : 0, p["explosion_in_progress"]);
					// A route that detonates records the far block, cell 8, as the slave.
					if (detonates)
						Assert.Equal(8, p["slaveConnectionPiece"]);
				}
			}
		}

		[Fact]
		public void Detonation_MarksBothConnectedGroupsOfTheColour_ScoresFiftyEachOnce_AndNeedsAMasterBelowTheTopRow()
		{
			Play.Run(Steps);

			static IEnumerable<int> Steps(Play p)
			{
				yield return 1;
				p.Clear();
				// Colour 1 sits at cells 1, 4, 5, 8, 9, 14 and 19, and colour 2 at 6 and 18.
				p.Put(1, 5, 4, 14, 8, 9, 19, 1);
				p.Put(2, 6, 18);
				p["colorToMatch"] = 1;
				// With master 5, in the top row, nothing detonates and nothing scores.
				p.Game1.detonate_connection(5, 8);
				Assert.Equal((0, 0), (p["explosion_in_progress"], p["score"]));

				// With master 15, the groups joined to cell 5 (4, 5, 14) and to cell 8 (8, 9, 19)
				// are marked, but not cell 1, which touches neither; six blocks at 50 each make
				// 300.
				p.Game1.detonate_connection(15, 8);
				int[] marked = p.Get<int[]>("detonate_traceArray");
				Assert.Equal(new[] { 4, 5, 8, 9, 14, 19 }, Enumerable.Range(0, 151).Where(cell => marked[cell] > 0));
				Assert.Equal((1, 300, 6), (p["explosion_in_progress"], p["score"], p["blocks_cleared"]));
				// A second call scores nothing more, because marked cells are not counted again.
				p.Game1.detonate_connection(15, 8);
				Assert.Equal((300, 6), (p["score"], p["blocks_cleared"]));
			}
		}

		[Fact]
		public void NewRow_MovesTheBoardItsMarksAndTheConnectionCellsDown_AndOnlyABlockInTheBottomRowEndsTheGame()
		{
			Play.Run(Steps);

			static IEnumerable<int> Steps(Play p)
			{
				yield return 1;
				p.Clear();
				// A block at 15, a line at 145 in the bottom row, a mark at 15 and both connection
				// cells are set, to see each of them move down one row of ten cells.
				p.Put(3, 15);
				p.Put(21, 145);
				p.Get<int[]>("detonate_traceArray")[15] = 2;
				p["masterConnectionPiece"] = 15;
				p["newConnectionPiece"] = 25;
				p.Game1.add_new_line_to_puzzle();
				Assert.Equal((0, 3), (p.Board[15].piece, p.Board[25].piece));
				Assert.Equal((0, 2), (p.Get<int[]>("detonate_traceArray")[15], p.Get<int[]>("detonate_traceArray")[25]));
				Assert.Equal((25, 35), (p["masterConnectionPiece"], p["newConnectionPiece"]));
				// The line in the bottom row doesn't end the game: GameMode stays 1.
				Assert.Equal(1, p["GameMode"]);

				// A bomb (code 5) at 142, in the bottom row, does end it: the next row sets
				// GameMode 6.
				p.Put(5, 142);
				p.Game1.add_new_line_to_puzzle();
				Assert.Equal(6, p["GameMode"]);
			}
		}

		[Fact]
		public void LevelData_SetsDifficultyFrameAndBackgroundForEachLevelAndSublevel()
		{
			Play.Run(Steps);

			static IEnumerable<int> Steps(Play p)
			{
				yield return 1;
				// (level, sublevel, maxRandomPieces, addNewLineTimer, linesTillBomb or -1 when kept, frame)
				foreach ((int level, int sublevel, int pieces, int timer, int bomb, string frame) in new[]
				{
					(1, 1, 3, 6, 7, "1-3"), (1, 5, 4, 7, -1, "1-3"),
					(2, 1, 3, 5, 10, "2-1"), (2, 5, 4, 6, -1, "2-1"),
					(3, 1, 3, 5, 12, "3-1"), (3, 3, 4, 5, -1, "3-1"),
					(4, 1, 4, 5, 15, "1-3"), (4, 5, 4, 4, -1, "1-3"),
					(5, 1, 4, 5, 20, "2-1"), (5, 5, 5, 7, -1, "2-1"),
					(6, 1, 4, 5, 23, "3-1"), (6, 5, 5, 4, -1, "3-1"), (6, 7, 3, 1, 30, "3-1"),
				})
				{
					p["level"] = level;
					p["sublevel"] = sublevel;
					// linesTillBomb starts at -1 so that a case which keeps the old value reads
					// -1; nextlevel is level + 1 in every case, and the textures are compared as
					// the same loaded objects.
					p["linesTillBomb"] = -1;
					p.Game1.load_level_data();
					Assert.Equal((level, sublevel, pieces, timer, bomb, level + 1),
						(level, sublevel, p["maxRandomPieces"], p["addNewLineTimer"], p["linesTillBomb"], p["nextlevel"]));
					Assert.Same(p.Game1.Content.Load<Texture2D>("Sprites\\board_frame" + frame), p.Get<GameObject>("puzzleFrame").sprite);
					Assert.Same(p.Game1.Content.Load<Texture2D>("Sprites\\bkg_screen" + level + "-1"), p.Get<Texture2D>("bkg1Texture"));
				}
			}
		}

		[Fact]
		public void PauseAndGameOverMenus_StayWithinTheirThreeEntries()
		{
			Play.Run(Steps, inPlay: true);

			static IEnumerable<int> Steps(Play p)
			{
				p["GameMode"] = 5;
				for (int i = 0; i < 4; i++)
				{
					// pause_timer is put at 8 before each tap, as cycle_counter is for the title;
					// four steps down from the first entry stop at 2, the third.
					p["pause_timer"] = 8;
					p.Tap(Buttons.DPadDown);
					yield return 2;
				}
				Assert.Equal(2, p["options_index"]);

				p["GameMode"] = 6;
				p["gameover_timer"] = 226;
				foreach ((Buttons button, int index) in new[] { (Buttons.DPadDown, 2), (Buttons.DPadUp, 0) })
				{
					for (int i = 0; i < 4; i++)
					{
						// Four steps each way stop at 2 and 0, the two ends of the three game-over
						// entries.
						p["cycle_counter"] = 8;
						p.Tap(button);
						yield return 2;
					}
					Assert.Equal(index, p["options_index"]);
				}
			}
		}

		[Fact]
		public void Fire_MakesNoFourthShot_AndNeverOverwritesTheCellUnderTheCannon()
		{
			Play.Run(Steps, inPlay: true);

			static IEnumerable<int> Steps(Play p)
			{
				p.Clear();
				// With three shots (code 20) already on the board, fire adds none.
				p.Put(20, 50, 60, 70);
				p.Game1.fire();
				Assert.Equal(3, p.Board.Count(cell => cell.piece == 20));

				p.Clear();
				p.Put(1, 145);
				// Firing is allowed, yet the block at 145, under the cannon at its starting place,
				// stays.
				p.Set("player_fire_ok", true);
				p.Game1.fire();
				Assert.Equal(1, p.Board[145].piece);
				// The script yields nothing, so these checks run in the first update after play
				// begins, and the game then exits.
				yield break;
			}
		}
	}
}
