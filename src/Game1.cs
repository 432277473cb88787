/*
 * Runs a falling-block puzzle on a ten-wide grid. New rows of coloured blocks are pushed in at the
 * top of the screen and move down toward a launcher at the bottom. Shots fired upward stop under
 * blocks and turn into line pieces that join blocks of one colour. All logic and drawing happen in
 * Update, which branches on GameMode between the intro and title menu, play, the stage-clear
 * tally, pause, game over, credits, tutorial and tips screens; Draw only pumps the audio engine.
 * The board is the flat puzzlepieces array read ten cells per row, with parallel mark arrays for
 * route walking and flood filling. Shared fields such as colorToMatch, masterConnectionPiece and
 * explosion_in_progress carry a match from the first hit through fixConnections, trace_routes and
 * detonate_connection to explode_trace_pieces, all paced by the frame and second counts kept in
 * update_cycle_counter.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace PuzzleDeFusionXbox360
{
    /// <summary>
    /// This is the main type for your game
    /// </summary>
    public class Game1 : Microsoft.Xna.Framework.Game
    {
		/// <summary>
		/// False until a pad is chosen on the intro screen. While it is false, the intro pins the
		/// clock and keeps polling all four pads for an A press; nothing sets it back to false.
		/// </summary>
		bool controller_is_set_bool = false;
		/// <summary>
		/// The pad whose buttons every later screen reads; it is only assigned on the intro screen.
		/// </summary>
		PlayerIndex selected_controller = PlayerIndex.One;
		
		/// <summary>
		/// Mode 7 only sets up the credits and hands over to 71, which scrolls them. The mode
		/// branches in Update are separate ifs, so a mode set in one branch can run a later branch
		/// in the same frame (7 to 71, or 4 to 9 when the game is won).
		/// </summary>
		int GameMode = 1; //1 = title screen, 3 = playing game, 4 = end of sublevel stats, 5 = pause ingame, 6 = game over, 7 = credits, 8 = newgame tutorial, 9 = beat game, 10 = quick tips
		
		/// <summary>
		/// Cells 0 to 150 form the board, ten per row. The longer array leaves room for neighbour
		/// reads such as cell + 11 from cell 150, which reach index 161.
		/// </summary>
		const int maxpuzzlepieces = 190;
		
        GraphicsDeviceManager graphics;
        SpriteBatch spriteBatch;
		
		Texture2D gameBackroundTexture;
		/// <summary>
		/// Whole back-buffer area, used as the destination for every full-screen texture.
		/// </summary>
		Rectangle viewportRect;
		Texture2D board_bkg1Texture;
		Texture2D title_screen_bkgTexture;
		Texture2D title_screen_logoTexture;
		
		Texture2D blockBlueTexture;
		Texture2D blockGreenTexture;
		Texture2D blockRedTexture;
		Texture2D blockYellowTexture;
		Texture2D blockBombTexture;
		
		Texture2D line_hTexture;
		Texture2D line_vTexture;
		Texture2D line_hvnTexture;
		Texture2D line_nvhTexture;
		Texture2D line_nvh2Texture;
		Texture2D line_hvn2Texture;
		Texture2D line_hvhTexture;
		Texture2D line_hvn3Texture;
		Texture2D line_nvh3Texture;
		
		Texture2D brd_bkg_lightning_f1;
		Texture2D brd_bkg_lightning_f2;
		Texture2D brd_bkg_lightning_f3;
		Texture2D brd_bkg_lightning_f4;
		Texture2D brd_bkg_stars_f1;
		Texture2D brd_bkg_stars_f2;
		Texture2D brd_bkg_stars_f3;
		Texture2D brd_bkg_stars_f4;
		Texture2D brd_bkg_checkered_f1;
		Texture2D brd_bkg_checkered_f2;
		Texture2D brd_bkg_checkered_f3;
		Texture2D brd_bkg_checkered_f4;
		
		/// <summary>
		/// Frame of the board background effect chosen by update_brd_bkg_effects and drawn by
		/// draw_brd_bkg_effects.
		/// </summary>
		Texture2D bkg_effect_to_draw;
		Texture2D line_fire;
		
		Texture2D bkg1Texture;
		Texture2D centerGemColor;
		Texture2D tutorialTexture;
		Texture2D nextbkg1Texture;
		
		Vector2 scoreDrawPoint = new Vector2(0.1f,0.1f);
		Vector2 vector_pulse_scale = new Vector2(0.625f,0.83f);
		Vector2 vector_pulse_frame_scale = new Vector2(0.625f,0.83f);
		Vector2 vector_puzzle_piece_scale = new Vector2(0.57f,0.65f);
		/// <summary>
		/// Origin reused for the circle and glowing-line sprites in explode_trace_pieces; it is
		/// reassigned before each use.
		/// </summary>
		Vector2 explodecenter = new Vector2(0.0f,0.0f);
		
		/// <summary>
		/// Current pulse tint, set by update_piece_pulser from the colour of the pulsing blocks and
		/// shared by the effect layer, frame glow, bomb shine and explosion lines.
		/// </summary>
		Color pulseColor = Color.WhiteSmoke;
		/// <summary>
		/// Tint of the background effect layer, stepped through a 15-frame cycle by
		/// update_brd_bkg_effects.
		/// </summary>
		Color effectColor = Color.WhiteSmoke;
		
		/// <summary>
		/// Destination of the next level's background while it slides in on the stats screen.
		/// </summary>
		Rectangle temp_rect;
		
		/// <summary>
		/// Launcher sprite; draw_player recomputes its x from the column each frame.
		/// </summary>
		GameObject playerSprite;
		GameObject playerCenterRed;
		GameObject playerCenterGreen;
		GameObject playerCenterBlue;
		GameObject playerCenterYellow;
		GameObject playerCenterWhite;
		/// <summary>
		/// Spinning shine drawn over the launcher while a colour is held and over every bomb block.
		/// </summary>
		GameObject playerCenterShine;
		/// <summary>
		/// Aiming guide above the launcher, hidden while any shot is on the board.
		/// </summary>
		GameObject playerSpriteDottedLine;
		
		/// <summary>
		/// Level frame drawn over the board. It is replaced by load_level_data and during the stats
		/// screen after sublevel 10.
		/// </summary>
		GameObject puzzleFrame;
		
		GameObject puzzlePiecePulse;
		GameObject puzzleFramePulse;
		GameObject circlePulse;
		
		GameObject glowing_lineGameObject;
		GameObject score_imgGameObject;
		GameObject level_imgGameObject;
		GameObject level_clearedGameObject;
		GameObject white_blockGameObject;
		
		GameObject level_beginGameObject;
		
		GameObject game_overGameObject;
		
		GameObject ending_creditsGameObject;
		GameObject bkg_GameObject;
		
		GameObject option_menu_selectorGameObject;
				
		/// <summary>
		/// Board cells. Cell i sits in row (i-1)/10 and column (i-1)%10+1, so i-10 is one row up
		/// the screen and i+10 one row down. Piece codes: 0 empty, 1 red, 2 blue, 3 green, 4
		/// yellow, 5 bomb, 20 a rising shot, 21 to 29 joined line shapes.
		/// </summary>
		PuzzlePiece[] puzzlepieces;
	    
		/// <summary>
		/// Shifted with the board in add_new_line_to_puzzle and cleared on reset; each walk
		/// rebuilds it from the board first.
		/// </summary>
		int[] traceArray;
		/// <summary>
		/// Cells chosen to be cleared: 1 found but not yet expanded, 2 expanded.
		/// explode_trace_pieces draws over and then empties every cell marked 1 or 2.
		/// </summary>
		int[] detonate_traceArray;
		/// <summary>
		/// Holds the first flood of begin_detonate_trace while the second flood runs.
		/// </summary>
		int[] tempArray;
		/// <summary>
		/// Pixel spacing between columns. Rows are this plus 5 apart, 30 pixels.
		/// </summary>
		int pixelAspectRatio = 25;
		/// <summary>
		/// Base x of the launcher, combined with the column in draw_player.
		/// </summary>
		int player1_X_pos = 268;
		/// <summary>
		/// Fixed screen row of the launcher, below the bottom board row at y 476.
		/// </summary>
		int player1_Y_pos = 527;
		/// <summary>
		/// Launcher column, clamped to 1..9. fire() places shots in cell 140 plus this value, which
		/// is in the bottom row.
		/// </summary>
		int player1_puzzle_location = 5;
		/// <summary>
		/// Colour held by the current line, 0 when none. Values 1 to 4 are block colours; 5 is a
		/// bomb chain, which clears every block and ends the sublevel.
		/// </summary>
		int colorToMatch = 0;
		
		 // Game Data State Variables 
		int cycle_counter = 0;
		/// <summary>
		/// Counts wraps of cycle_counter past 60, one second in modes that tick the clock once per
		/// frame. Modes 4 and 71 tick it twice per frame, so there a step takes 30 frames.
		/// </summary>
		int time_counter = 0;
		/// <summary>
		/// 1 turns on the additive effect layer, the dimmed backdrop and the block pulses;
		/// music_timer sets it on song cues.
		/// </summary>
		int puzzle_pulse = 0;
		/// <summary>
		/// 1 turns on the growing, spinning frame glow drawn by pulse_frame.
		/// </summary>
		int board_pulse = 0;
		/// <summary>
		/// Colour code 1..4 whose blocks pulse now. update_cycle_counter steps it every 15 frames,
		/// and it also picks the effect frame 1 to 4.
		/// </summary>
		int pulserThisPiece = 1;
		int pulseTempo = 4;
		/// <summary>
		/// Scale of the pulse overlay. It is reset to 0.5 at each pulser step and grows for each
		/// pulsing block drawn.
		/// </summary>
		float pulse_calc_scale = 0.0f;
		/// <summary>
		/// Angle of the bomb shine, advanced by 1.1 on each draw_puzzle call.
		/// </summary>
		float bombShineRotation = 0.0f;
		
		/// <summary>
		/// Cell where the latest shot stopped, waiting to become a line piece. It moves with the
		/// board when a row is added.
		/// </summary>
		int newConnectionPiece = 0;
		/// <summary>
		/// Cell where the shot that set colorToMatch stopped, 0 when no line exists. The block
		/// above it started the line and is excluded from matches.
		/// </summary>
		int masterConnectionPiece = 0;
		/// <summary>
		/// Cell of the matching block found by a walk; begin_detonate_trace floods from it.
		/// </summary>
		int slaveConnectionPiece = 0;
		
		Vector2 playerScale = new Vector2(0.7f,0.7f);
		
		/// <summary>
		/// Frame index 0..14 of the effect tint cycle.
		/// </summary>
		int effects_counter = 0;
		/// <summary>
		/// Set to 1 to start the 60-frame expanding circle in flashScreen, which clears it again.
		/// </summary>
		int flashScreenToggle = 0;
		
		bool bool_traceInProgress = false;
		/// <summary>
		/// Shared scratch value. Several methods use it as a loop index, and mode 10 keeps the
		/// quick-tips page number in it, so any method that writes it while the tips are shown
		/// changes the page.
		/// </summary>
		int temp = 0;
		
		int trace_counter = 0;
		/// <summary>
		/// Frame of the running flash, 1 to 60.
		/// </summary>
		int flash_cycle_counter = 0;
		
		/// <summary>
		/// Counts explode_trace_pieces calls during a clear; marked blocks vanish at 125.
		/// </summary>
		int explode_time_counter = 0;
		/// <summary>
		/// 1 while a clear runs. It blocks firing and erasing lines, and keeps begin_detonate_trace
		/// from scoring the same clear twice.
		/// </summary>
		int explosion_in_progress = 0;
		
		/// <summary>
		/// Level 1 to 6; reaching 7 ends the game.
		/// </summary>
		int level = 1;
		/// <summary>
		/// Sublevel 1 to 10 within a level. It picks the song in set_song and the difficulty in
		/// load_level_data.
		/// </summary>
		int sublevel = 1;
		/// <summary>
		/// Value of linesTillBombCounter at which two bombs join the new row.
		/// </summary>
		int linesTillBomb = 5;
		int linesTillBombCounter = 0;
		
		/// <summary>
		/// Sublevel time split into minutes and seconds by explode_trace_pieces for the stats
		/// screen.
		/// </summary>
		int time_seconds = 0;
		int time_minutes = 0;
		/// <summary>
		/// Exclusive upper bound of Random.Next(1, n). A value of 3 gives colours 1 and 2, 4 gives
		/// 1 to 3 and 5 gives 1 to 4.
		/// </summary>
		int maxRandomPieces = 3;
		/// <summary>
		/// Seconds between new rows; see update_puzzle_locations.
		/// </summary>
		int addNewLineTimer = 4;
		
		/// <summary>
		/// Frame count that times the pause menu's blink and input gate; it wraps from 61 to 0.
		/// </summary>
		int pause_timer = 0;
		/// <summary>
		/// Frames since game over; drives the board wipe and when the menu appears.
		/// </summary>
		int gameover_timer = 0;
		/// <summary>
		/// Blocks cleared this sublevel. The stats screen adds 25 points for each to the score.
		/// </summary>
		int blocks_cleared = 0;
		
		/// <summary>
		/// XACT engine, wave bank and sound bank created in LoadContent. Draw updates the engine
		/// every frame.
		/// </summary>
		AudioEngine audioEngine;
		SoundBank soundBank;
		WaveBank waveBank;
		/// <summary>
		/// Current music cue. music_timer keys its pulse schedule on this cue's name.
		/// </summary>
		Cue engineSound = null;
		/// <summary>
		/// Last sound-effect cue; several callers dispose it before fetching a new one.
		/// </summary>
		Cue soundeffect = null;
		
		SpriteFont font;
		/// <summary>
		/// Title menu labels. draw_title_options rewrites slots 3 and 4 when the game is not in
		/// trial mode.
		/// </summary>
		string[] title_screen_menu_options;
		string[] pause_ingame_menu_options;
		string[] game_over_menu_options;
		
		/// <summary>
		/// Highlighted entry shared by the title, pause and game-over menus. It is reset by
		/// return_to_titlescreen, continue_game_cleanup and on game over.
		/// </summary>
		int options_index = 0;
		int score = 0;
		
		/// <summary>
		/// Set by draw_player when a shot is on the board and cleared at the end of each
		/// draw_player call.
		/// </summary>
		bool found_fire = false;
		/// <summary>
		/// D-pad debounce: one step per press, re-armed when both left and right are released.
		/// </summary>
		bool player_move_ok = true;
		/// <summary>
		/// False while a shot is travelling. It is re-armed when the shot becomes a line, reaches
		/// the top row, is removed by a clear, or the lines are erased.
		/// </summary>
		bool player_fire_ok = true;
		/// <summary>
		/// Number of shots found on the board by the last fire() call.
		/// </summary>
		int firefound_counter = 0;
		/// <summary>
		/// Equals level + 1 after load_level_data. After sublevel 10 it picks the frame and
		/// background previewed on the stats screen.
		/// </summary>
		int nextlevel = 0;
		
        public Game1()
        {
            graphics = new GraphicsDeviceManager(this);
            Content.RootDirectory = "Content";
            
			// XNA's default back buffer was 800x600, which every coordinate here assumes.
			graphics.PreferredBackBufferWidth = 800;
			graphics.PreferredBackBufferHeight = 600;
			
			
        }

        /// <summary>
        /// Allows the game to perform any initialization it needs to before starting to run.
        /// This is where it can query for any required services and load any non-graphic
        /// related content.  Calling base.Initialize will enumerate through any components
        /// and initialize them as well.
        /// </summary>
        protected override void Initialize()
        {
            // Gamer services back Guide.IsTrialMode and the marketplace call in the title menu.
            Components.Add(new Microsoft.Xna.Framework.GamerServices.GamerServicesComponent(this));
			// base.Initialize runs LoadContent, which creates soundBank, so the cue lookup below
			// must stay after it.
			base.Initialize();
			
			engineSound = soundBank.GetCue("title_a-list_22");
        }

        /// <summary>
        /// LoadContent will be called once per game and is the place to load
        /// all of your content.
        /// </summary>
        protected override void LoadContent()
        {
            // Create a new SpriteBatch, which can be used to draw textures.
            spriteBatch = new SpriteBatch(GraphicsDevice);
			
			viewportRect = new Rectangle(0, 0, graphics.GraphicsDevice.Viewport.Width, graphics.GraphicsDevice.Viewport.Height);
			
			graphics.GraphicsDevice.Clear(Color.Blue);
			
			font = Content.Load<SpriteFont>("Fonts\\GameFont");
			
			gameBackroundTexture = Content.Load<Texture2D>("Sprites\\game_board1p");
			
			blockYellowTexture = Content.Load<Texture2D>("Sprites\\block_yellow");
			blockBlueTexture = Content.Load<Texture2D>("Sprites\\block_blue");
			blockGreenTexture = Content.Load<Texture2D>("Sprites\\block_green");
			blockRedTexture = Content.Load<Texture2D>("Sprites\\block_red");
			blockBombTexture = Content.Load<Texture2D>("Sprites\\block_bomb");
			
			line_hTexture = Content.Load<Texture2D>("Sprites\\line_h");
			line_vTexture = Content.Load<Texture2D>("Sprites\\line_v");
			line_hvnTexture = Content.Load<Texture2D>("Sprites\\line_hvn");
			line_nvhTexture = Content.Load<Texture2D>("Sprites\\line_nvh");
			
			line_fire = Content.Load<Texture2D>("Sprites\\line_fire");
			
			line_nvh2Texture = Content.Load<Texture2D>("Sprites\\line_nvh2");
			line_hvn2Texture = Content.Load<Texture2D>("Sprites\\line_hvn2");
			line_hvhTexture = Content.Load<Texture2D>("Sprites\\line_hvh");
			line_hvn3Texture = Content.Load<Texture2D>("Sprites\\line_hvn3");
			line_nvh3Texture = Content.Load<Texture2D>("Sprites\\line_nvh3");
			
			title_screen_bkgTexture = Content.Load<Texture2D>("Sprites\\title_screen_bkg1");
			title_screen_logoTexture = Content.Load<Texture2D>("Sprites\\title_screen_logo");
			
			brd_bkg_lightning_f1 = Content.Load<Texture2D>("Sprites\\brd_bkg_lightning_f1");
			brd_bkg_lightning_f2 = Content.Load<Texture2D>("Sprites\\brd_bkg_lightning_f2");
			brd_bkg_lightning_f3 = Content.Load<Texture2D>("Sprites\\brd_bkg_lightning_f3");
			brd_bkg_lightning_f4 = Content.Load<Texture2D>("Sprites\\brd_bkg_lightning_f4");
			
			brd_bkg_stars_f1 = Content.Load<Texture2D>("Sprites\\brd_bkg_stars_f1");
			brd_bkg_stars_f2 = Content.Load<Texture2D>("Sprites\\brd_bkg_stars_f2");
			brd_bkg_stars_f3 = Content.Load<Texture2D>("Sprites\\brd_bkg_stars_f3");
			brd_bkg_stars_f4 = Content.Load<Texture2D>("Sprites\\brd_bkg_stars_f4");

			brd_bkg_checkered_f1 = Content.Load<Texture2D>("Sprites\\brd_bkg_checkered_f1");
			brd_bkg_checkered_f2 = Content.Load<Texture2D>("Sprites\\brd_bkg_checkered_f2");
			brd_bkg_checkered_f3 = Content.Load<Texture2D>("Sprites\\brd_bkg_checkered_f3");
			brd_bkg_checkered_f4 = Content.Load<Texture2D>("Sprites\\brd_bkg_checkered_f4");
			
			bkg_effect_to_draw = brd_bkg_lightning_f1;
			
			board_bkg1Texture = Content.Load<Texture2D>("Sprites\\board_bkg2");
			
			bkg1Texture = Content.Load<Texture2D>("Sprites\\bkg_screen1-1");
			
			tutorialTexture = Content.Load<Texture2D>("Sprites\\tutorial_page1");
			
			playerSprite = new GameObject(Content.Load<Texture2D>("Sprites\\player"));
			playerSprite.position = new Vector2(120.0f, (float)graphics.GraphicsDevice.Viewport.Height - 80.0f);
			
			playerCenterRed = new GameObject(Content.Load<Texture2D>("Sprites\\player_center_red"));
			playerCenterRed.position = new Vector2(120.0f, (float)graphics.GraphicsDevice.Viewport.Height - 80.0f);
			
			playerCenterGreen = new GameObject(Content.Load<Texture2D>("Sprites\\player_center_green"));
			playerCenterGreen.position = new Vector2(120.0f, (float)graphics.GraphicsDevice.Viewport.Height - 80.0f);
			
			playerCenterBlue = new GameObject(Content.Load<Texture2D>("Sprites\\player_center_blue"));
			playerCenterBlue.position = new Vector2(120.0f, (float)graphics.GraphicsDevice.Viewport.Height - 80.0f);
			
			playerCenterYellow = new GameObject(Content.Load<Texture2D>("Sprites\\player_center_yellow"));
			playerCenterYellow.position = new Vector2(120.0f, (float)graphics.GraphicsDevice.Viewport.Height - 80.0f);
			
			playerCenterWhite = new GameObject(Content.Load<Texture2D>("Sprites\\player_center_white"));
			playerCenterWhite.position = new Vector2(120.0f, (float)graphics.GraphicsDevice.Viewport.Height - 80.0f);
			
			playerCenterShine = new GameObject(Content.Load<Texture2D>("Sprites\\player_center_shine"));
			playerCenterShine.position = new Vector2(120.0f, (float)graphics.GraphicsDevice.Viewport.Height - 60.0f);
			
			playerSpriteDottedLine = new GameObject(Content.Load<Texture2D>("Sprites\\player_dot_line2"));
			playerSpriteDottedLine.position = new Vector2(120.0f, (float)graphics.GraphicsDevice.Viewport.Height - 80.0f);
			// Y is replaced by 295, the start of the guide's 10-pixel crawl in draw_player.
			playerSpriteDottedLine.position.Y = 295;
			
			puzzleFrame = new GameObject(Content.Load<Texture2D>("Sprites\\board_frame2-1"));
			puzzleFrame.position.X = 400;
			puzzleFrame.position.Y = 300;
			
			white_blockGameObject = new GameObject(Content.Load<Texture2D>("Sprites\\block_white"));
			
			puzzlePiecePulse = new GameObject(Content.Load<Texture2D>("Sprites\\block_pulse"));
			
			puzzleFramePulse = new GameObject(Content.Load<Texture2D>("Sprites\\board_bkg_pulse"));
			puzzleFramePulse.position.X = 385;
			puzzleFramePulse.position.Y = 300;
			
			circlePulse = new GameObject(Content.Load<Texture2D>("Sprites\\pulse_circle"));
			circlePulse.position.X = 385;
			circlePulse.position.Y = 300;
			
			glowing_lineGameObject = new GameObject(Content.Load<Texture2D>("Sprites\\glowing_line"));
			glowing_lineGameObject.position.X = 385;
			glowing_lineGameObject.position.Y = 300;
			
			score_imgGameObject = new GameObject(Content.Load<Texture2D>("Sprites\\score"));
			score_imgGameObject.position.X = 90;
			score_imgGameObject.position.Y = 55;
			
			level_imgGameObject = new GameObject(Content.Load<Texture2D>("Sprites\\level"));
			level_imgGameObject.position.X = 90;
			level_imgGameObject.position.Y = 300;
			
			level_clearedGameObject = new GameObject(Content.Load<Texture2D>("Sprites\\level_cleared"));
			level_clearedGameObject.position.X = 375;
			level_clearedGameObject.position.Y = 190;
			
			level_beginGameObject = new GameObject(Content.Load<Texture2D>("Sprites\\begin"));
			level_beginGameObject.position.X = 375;
			level_beginGameObject.position.Y = 230;
			
			option_menu_selectorGameObject = new GameObject(Content.Load<Texture2D>("Sprites\\option_menu_selector"));
			option_menu_selectorGameObject.position.X = 0;
			option_menu_selectorGameObject.position.Y = 0;
			
			game_overGameObject = new GameObject(Content.Load<Texture2D>("Sprites\\game_over"));
			game_overGameObject.position.X = 375;
			game_overGameObject.position.Y = 160;
			
			bkg_GameObject = new GameObject(Content.Load<Texture2D>("Sprites\\bkg_screen1-1"));
			bkg_GameObject.position.X = 20;
			bkg_GameObject.position.Y = 80;
			bkg_GameObject.center = new Vector2(0.0f,0.0f);
			
			ending_creditsGameObject = new GameObject(Content.Load<Texture2D>("Sprites\\ending_credits"));
			
			// Six slots, of which 0 to 4 are filled; draw_title_options reads at most index 4.
			title_screen_menu_options = new string[6];
			title_screen_menu_options[0] = "Start Game";
			title_screen_menu_options[1] = "How to Play";
			title_screen_menu_options[2] = "Credits";
			title_screen_menu_options[3] = "Unlock Full Game";
			title_screen_menu_options[4] = "Exit";
			
			pause_ingame_menu_options = new string[4];
			pause_ingame_menu_options[0] = "Resume Playing";
			pause_ingame_menu_options[1] = "Return to Title Screen";
			pause_ingame_menu_options[2] = "Exit Game";
			
			game_over_menu_options = new string[4];
			game_over_menu_options[0] = "Continue";
			game_over_menu_options[1] = "Title Screen";
			game_over_menu_options[2] = "Exit Game";
			
			
			// Every cell gets one PuzzlePiece object here. Afterwards only its piece code, alive
			// flag and position change, and draw_puzzle picks the sprite from the code.
			puzzlepieces = new PuzzlePiece[maxpuzzlepieces];
			
			traceArray = new int[maxpuzzlepieces];
			detonate_traceArray = new int[maxpuzzlepieces];
			tempArray = new int[maxpuzzlepieces];
			
			Random randomNumGen = new Random();
			
			int counter = 0;
			
			//First set all squares to empty
			while(counter < maxpuzzlepieces)
			{ 
				puzzlepieces[counter] = new PuzzlePiece(Content.Load<Texture2D>("Sprites\\block_red"));
				traceArray[counter] = 0;
				counter++;
			}
			
			counter = 0;
			
			//Then add rows of Random Colors to it
			while(counter < maxpuzzlepieces)
			{ 
				// Next(1, 3) yields 1 or 2, so the opening board holds only red and blue in cells
				// 0 to 40; cells 41 and above start empty.
				puzzlepieces[counter].piece = randomNumGen.Next(1, maxRandomPieces);
				
				if(counter >= 41)
				{
					puzzlepieces[counter].alive = false;
					puzzlepieces[counter].piece = 0;
				}
				
				counter++;
			}
			
			//Set up audio
			audioEngine = new AudioEngine("Content\\Audio\\xact_project1_title_music.xgs");
			// The wave and sound banks are bound to audioEngine, so they are created after it.
			waveBank = new WaveBank(audioEngine, "Content\\Audio\\Wave Bank.xwb");
			soundBank = new SoundBank(audioEngine, "Content\\Audio\\Sound Bank.xsb");
			
		}

        /// <summary>
        /// UnloadContent will be called once per game and is the place to unload
        /// all content.
        /// </summary>
        protected override void UnloadContent()
        {
        }

        /// <summary>
        /// Allows the game to run logic such as updating the world,
        /// checking for collisions, gathering input, and playing audio.
        /// </summary>
        /// <param name="gameTime">Provides a snapshot of timing values.</param>
        protected override void Update(GameTime gameTime)
        {
			//update cycle counter once every 1/60 of a second.  That's 60 FPS on the xbox 360 
			if(!(GameMode == 5 && controller_is_set_bool == false))
			{
				// The clock is skipped only when paused with no pad chosen. Once a pad is chosen,
				// it runs on every frame in every mode, pause included.
				update_cycle_counter();
			}
			
			//DRAW TITLE SCREEN
			if(GameMode == 1)
			{
				
				// Every screen is drawn here in Update; each mode clears or covers the screen
				// itself.
				graphics.GraphicsDevice.Clear(Color.Black);
				
				if(controller_is_set_bool == false)
				{
					
					// When pad one is the only pad connected, it is chosen without a button press.
					if( GamePad.GetCapabilities(PlayerIndex.One).IsConnected == true && 
						GamePad.GetCapabilities(PlayerIndex.Two).IsConnected == false &&
						GamePad.GetCapabilities(PlayerIndex.Three).IsConnected == false &&
						GamePad.GetCapabilities(PlayerIndex.Four).IsConnected == false)						
					{
						selected_controller = PlayerIndex.One;
						controller_is_set_bool = true;
					}
					
						// The prompt is drawn, the screen cleared and the prompt drawn again, so
						// the frame ends with the prompt on black.
						spriteBatch.Begin(SpriteBlendMode.AlphaBlend);		
						spriteBatch.DrawString(font,"Press the A button on the controller you wish to play with.",new Vector2(90,90), Color.White);	
						spriteBatch.End();
						
						//keep everything black
						graphics.GraphicsDevice.Clear(Color.Black);
						
						spriteBatch.Begin(SpriteBlendMode.AlphaBlend);
						spriteBatch.DrawString(font,"Press the A button on the controller you wish to play with.",new Vector2(90,90), Color.White);	
						spriteBatch.End();
					
					// Any pad may claim play with A. The pads are checked One to Four, so if
					// several press A in one frame, the last one checked wins.
					if(GamePad.GetState(PlayerIndex.One).Buttons.A == ButtonState.Pressed)
					{
						selected_controller = PlayerIndex.One;
						controller_is_set_bool = true;
					}
					if(GamePad.GetState(PlayerIndex.Two).Buttons.A == ButtonState.Pressed)
					{
						selected_controller = PlayerIndex.Two;
						controller_is_set_bool = true;
					}
					if(GamePad.GetState(PlayerIndex.Three).Buttons.A == ButtonState.Pressed)
					{
						selected_controller = PlayerIndex.Three;
						controller_is_set_bool = true;
					}
					if(GamePad.GetState(PlayerIndex.Four).Buttons.A == ButtonState.Pressed)
					{
						selected_controller = PlayerIndex.Four;
						controller_is_set_bool = true;
					}
					
					// Pinned to -100 each waiting frame, so cycle_counter never reaches 60 and
					// time_counter cannot advance before a pad is chosen.
					cycle_counter = -100;
					
					if(controller_is_set_bool == true)
					{
						//Start Music
						engineSound = soundBank.GetCue("title_a-list_22");
            			engineSound.Play();
						// Restarting from 0 starts the intro timeline on the frame the pad is
						// chosen.
						cycle_counter = 0;
					}
				}
				
				// Intro timeline in seconds: 0 to 4 show the credit lines and 6 to 9 the caution.
				// At 11 the count jumps to 60, and the title shows from 61, so one blank second
				// follows. Start jumps straight to 60.
				if(time_counter <=4 && controller_is_set_bool == true)
				{
					//Display Credits
					spriteBatch.Begin(SpriteBlendMode.AlphaBlend);
			
					spriteBatch.DrawString(font,"2008 Alex Morgan",new Vector2(285,200), Color.White);	
					spriteBatch.DrawString(font,"All Music Licenced by",new Vector2(270,290), Color.White);	
					spriteBatch.DrawString(font,"DAWN MUSIC",new Vector2(310,315), Color.White);	
				
					spriteBatch.End();
					if (GamePad.GetState(selected_controller).Buttons.Start == ButtonState.Pressed) 
					{
						time_counter = 60;
					}
				}
				if(time_counter > 5 && time_counter < 10)
				{
					//Display Caution message
					spriteBatch.Begin(SpriteBlendMode.AlphaBlend);
				
					spriteBatch.DrawString(font,"This game generates pulsing and flashing",new Vector2(180,250), Color.White);	
					spriteBatch.DrawString(font,"effects. Please be advised if you are",new Vector2(220,280), Color.White);	
					spriteBatch.DrawString(font,"sensitive to these kind of effects.",new Vector2(230,310), Color.White);	
				
					spriteBatch.End();
					if (GamePad.GetState(selected_controller).Buttons.Start == ButtonState.Pressed) 
					{
						time_counter = 60;
					}
				}
				if(time_counter == 11)
				{
					time_counter = 60;
				}
				
				//Display Title screen
				if(time_counter > 60)
				{
					
					// Title drawing order is backdrop, additive effect layer, then logo and menu
					// on top.
					spriteBatch.Begin(SpriteBlendMode.AlphaBlend);
					spriteBatch.Draw(title_screen_bkgTexture, viewportRect, Color.White);
					spriteBatch.End();
				
					// From the middle of second 64, level is set to 2 so the effect layer uses the
					// checkered frames, and both pulses turn on. draw_title_options sets level
					// back to 1 when play starts.
					if(time_counter >= 64 && cycle_counter >= 30)
					{
						level = 2;
						board_pulse = 1;
						puzzle_pulse = 1;
					}
				
					//Pulse Board
					update_brd_bkg_effects();
					draw_brd_bkg_effects();
				
					//Draw Title options
					spriteBatch.Begin(SpriteBlendMode.AlphaBlend);
					spriteBatch.Draw(title_screen_logoTexture, viewportRect, Color.White);
				
					draw_title_options();
					spriteBatch.End();
				}
	        
			}
			
			//DRAW GAME SCREEN
			if(GameMode == 3)
			{
				// Play frame: board logic first (new rows, input, line growth and tracing), then
				// drawing. draw_board_frame clears the screen, so every draw in this branch must
				// come after it.
				update_puzzle_locations();
	            update_player_location();
			    update_connection_lines();
				update_brd_bkg_effects();
				draw_board_frame();
				
				spriteBatch.Begin(SpriteBlendMode.AlphaBlend);
				spriteBatch.End();
				
				//Draw 10 x 15 Blocks of Puzzle
				draw_player();
				draw_puzzle();
				// Explosions are drawn after the board so they sit on top, and a finished bomb
				// chain switches to mode 4 from inside this call. flashScreen comes last so its
				// circle covers everything.
				explode_trace_pieces();
				flashScreen();
				
				//Display Level Begin
				if(time_counter >= 0 && time_counter <= 2)
				{
					// The banner shows while time_counter is 0 to 2, the first three seconds of a
					// sublevel.
					spriteBatch.Begin(SpriteBlendMode.AlphaBlend);
					spriteBatch.Draw(level_beginGameObject.sprite,level_beginGameObject.position, null, Color.White, 0.0f, level_beginGameObject.center, 0.72f, SpriteEffects.None, 0.0f);
			
					spriteBatch.End();
				}
				
			}
			
			//DRAW END OF STAGE STATS
			if(GameMode == 4)
			{
				// Stats screen. This branch calls update_cycle_counter a second time per frame, so
				// every time_counter step below lasts 30 frames.
				board_pulse = 0;
				
				draw_board_frame();
				string temp;
				
				// After sublevel 10, from count 8 to 22, the next level's frame and background are
				// loaded by nextlevel and slid in over the board.
				if(time_counter > 7 && time_counter <= 22 && sublevel == 10)
				{
				
					flashScreenToggle = 1;
					if(nextlevel == 1)
					{
						puzzleFrame = new GameObject(Content.Load<Texture2D>("Sprites\\board_frame1-3"));
						puzzleFrame.position.X = 400;
						puzzleFrame.position.Y = 300;
						
						nextbkg1Texture = Content.Load<Texture2D>("Sprites\\bkg_screen1-1");
					}
				
					if(nextlevel == 2)
					{
						puzzleFrame = new GameObject(Content.Load<Texture2D>("Sprites\\board_frame2-1"));
						puzzleFrame.position.X = 400;
						puzzleFrame.position.Y = 300;
						
						nextbkg1Texture = Content.Load<Texture2D>("Sprites\\bkg_screen2-1");
					}
					if(nextlevel == 3)
					{
						puzzleFrame = new GameObject(Content.Load<Texture2D>("Sprites\\board_frame3-1"));
						puzzleFrame.position.X = 400;
						puzzleFrame.position.Y = 300;
						
						nextbkg1Texture = Content.Load<Texture2D>("Sprites\\bkg_screen3-1");
					}
					if(nextlevel == 4)
					{
						puzzleFrame = new GameObject(Content.Load<Texture2D>("Sprites\\board_frame1-3"));
						puzzleFrame.position.X = 400;
						puzzleFrame.position.Y = 300;
						
						nextbkg1Texture = Content.Load<Texture2D>("Sprites\\bkg_screen4-1");
					}
					if(nextlevel == 5)
					{
						puzzleFrame = new GameObject(Content.Load<Texture2D>("Sprites\\board_frame2-1"));
						puzzleFrame.position.X = 400;
						puzzleFrame.position.Y = 300;
						
						nextbkg1Texture = Content.Load<Texture2D>("Sprites\\bkg_screen5-1");
					}
					if(nextlevel == 6)
					{
						puzzleFrame = new GameObject(Content.Load<Texture2D>("Sprites\\board_frame3-1"));
						puzzleFrame.position.X = 400;
						puzzleFrame.position.Y = 300;
						
						nextbkg1Texture = Content.Load<Texture2D>("Sprites\\bkg_screen6-1");
					}
					
					if (time_counter == 8)
					{
						// During count 8 the left edge moves in from 1280 by 20 pixels per cycle
						// count; cycle_counter 30 gives x = 680 and 60 gives x = 80. From count 9
						// the background fills the viewport.
						temp_rect = new Rectangle(1280-(20*cycle_counter), 0, 1280, 720);
					}
					if(time_counter > 8)
					{
						temp_rect = viewportRect;
					
					}
					
					// The preview is shown after levels 1 to 5; after the last sublevel of level 6
					// the congratulation text is drawn instead.
					if(level < 6)
					{
						spriteBatch.Begin(SpriteBlendMode.AlphaBlend);
				
						spriteBatch.Draw(nextbkg1Texture, temp_rect, Color.White);
					
						spriteBatch.Draw(puzzleFrame.sprite, viewportRect, Color.White);
						spriteBatch.End();
					
					}
					
					if(level == 6 && sublevel == 10)
					{
						spriteBatch.Begin(SpriteBlendMode.AlphaBlend);
						spriteBatch.DrawString(font,"Congratulations.",new Vector2(292,55), Color.White);
						spriteBatch.DrawString(font,"You Finished the game",new Vector2(255,95), Color.White);
						
						spriteBatch.End();	
					}
				
				}
				
				update_brd_bkg_effects();
				update_cycle_counter();
				// The tally builds in stages: the heading from count 8, the time from 10 and the
				// block count from 13.
				if(time_counter > 7 && time_counter <= 23)
				{
					spriteBatch.Begin(SpriteBlendMode.AlphaBlend);
					spriteBatch.DrawString(font,"Time to Complete:",new Vector2(280,300), Color.Red);	
					temp = time_minutes.ToString();
					temp += " Min ";
					temp += time_seconds.ToString();
					temp += " Secs ";
					if(time_counter > 9 && time_counter <= 23)
					{
						spriteBatch.DrawString(font,temp,new Vector2(294,330), Color.Red);	
					}
					
					if(time_counter > 12 && time_counter <=23)
					{
						spriteBatch.DrawString(font,"Blocks Cleared: ",new Vector2(290,380), Color.White);
						if(time_counter <= 18)
						{
							spriteBatch.DrawString(font,blocks_cleared.ToString(),new Vector2(360,410), Color.White);
						}
					
						// From count 19, each time cycle_counter % 3 is 1, up to 25 blocks move
						// into the score at 25 points each. For example, 60 blocks add 625, 625
						// and 250, 1500 in all.
						if(time_counter >= 19 && blocks_cleared > 0 && cycle_counter%3 == 1)
						{
							if(blocks_cleared >= 25)
							{
								blocks_cleared = blocks_cleared - 25;
								score = score + (25*25);	
							}
							else
							{
								score = score + (blocks_cleared*25);
								blocks_cleared = 0;
							}
						
							spriteBatch.DrawString(font,blocks_cleared.ToString(),new Vector2(360,410), Color.White);
						
							soundeffect.Dispose();
							soundeffect = soundBank.GetCue("_beep-06");
            				soundeffect.Play();
						}
						
					}
					
					spriteBatch.End();
				}
				if(time_counter > 0 && time_counter <= 23)
				{
					spriteBatch.Begin(SpriteBlendMode.AlphaBlend);
					spriteBatch.Draw(level_clearedGameObject.sprite,level_clearedGameObject.position, null, Color.White, 0.0f, level_clearedGameObject.center, 0.72f, SpriteEffects.None, 0.0f);
			
					spriteBatch.End();
				}
			
				// At count 23 the next sublevel starts, and after sublevel 10 the level advances.
				// linesTillBomb is adjusted here, but load_level_data overwrites it at sublevel 1
				// of levels 1 to 6, so within a level it grows by one per sublevel: level 2 starts
				// at 10 and reaches 14 at sublevel 5.
				if(time_counter >= 23)
				{
					sublevel++;
					if(sublevel >= 11)
					{
						sublevel = 1;
						level++;
						linesTillBomb = linesTillBomb - 8;
						if(linesTillBomb < 1)
						{
							linesTillBomb = 7;
						}
					}
				
					// Match and explosion state are cleared so the new board starts with no held
					// colour and no pending clear.
					time_counter = 0;
	
					linesTillBombCounter = 0;
					linesTillBomb++;
					colorToMatch = 0;
					explosion_in_progress = 0;
					puzzle_pulse = 0;
					board_pulse = 0;
					explode_time_counter = 0;
					masterConnectionPiece = 0;
					slaveConnectionPiece = 0;
					soundeffect.Dispose();
		
					// load_level_data reads the level and sublevel just advanced, so it must
					// follow the increments above.
					load_level_data();
					GameMode = 3;
				
					// set_song chooses the cue from the new sublevel.
					set_song();
				
					// Five rows seed the board. Each one increments linesTillBombCounter, so play
					// begins with the counter at 5; with linesTillBomb 8 the bombs arrive on the
					// third timed row. The inner loop only counts and changes no state.
					int counter = 0;
					int counter1 = 0;
					while(counter <= 4)
					{ 
						add_new_line_to_puzzle();
						counter1 = 0;
						while(counter1 <= 99999)
						{
							counter1++;
						}
						counter++;
					}
				}
				
				// Finishing level 6 makes level 7, which switches to mode 9 in this same frame,
				// after mode 3 and the song were set.
				if(level == 7)
				{
					GameMode = 9;
				}
				
			}
			
			//DRAW PAUSE SCREEN
			if(GameMode == 5)
			{
				pause_mode_active();
				
			}
			
			//DRAW GAME OVER SCREEN
			if(GameMode == 6)
			{
				game_over();
			}
			
			//Credits Screen
			if(GameMode == 7)
			{
				// Runs for one frame. It swaps to the ending music, resets the clock and places
				// the credits image below the screen, then mode 71 scrolls it.
				engineSound.Dispose();
				engineSound = soundBank.GetCue("ending_11");
            	engineSound.Play();
				time_counter = 0;
				cycle_counter = 0;
				ending_creditsGameObject.position.X = 400;
				ending_creditsGameObject.position.Y = 2080;
				
				GameMode = 71;
			}
			
			// Mode 71 also ticks the clock a second time, so each time_counter step takes 30
			// frames. Back or Start jumps to 221, which returns to the title in this same frame.
			if(GameMode == 71)
			{
				update_cycle_counter();
			
				if(GamePad.GetState(selected_controller).Buttons.Back == ButtonState.Pressed || GamePad.GetState(selected_controller).Buttons.Start == ButtonState.Pressed)
				{
					time_counter = 221;
				}
			
				graphics.GraphicsDevice.Clear(Color.Black);
				// The image rises 0.575 pixels per frame until y reaches -1020: (2080 + 1020) /
				// 0.575 is about 5391 frames, about 180 counts. The title returns after count 220.
				if(ending_creditsGameObject.position.Y > -1020)
				{
					ending_creditsGameObject.position.Y = ending_creditsGameObject.position.Y - 0.575f;	
				}
				
				if(time_counter > 220)
				{
					return_to_titlescreen();
				}
				
				spriteBatch.Begin(SpriteBlendMode.AlphaBlend);
				spriteBatch.Draw(ending_creditsGameObject.sprite,ending_creditsGameObject.position, null, Color.White, 0.0f, ending_creditsGameObject.center, 0.72f, SpriteEffects.None, 0.0f);
				spriteBatch.End();	

				// A single flash at count 186.
				if(time_counter == 186)
				{
					flashScreenToggle = 1;
					flashScreen();	
				}
				
				
			}
			
			//Display Tutorial
			if(GameMode == 8)
			{
				// Tutorial page; A starts level 1, sublevel 1.
				spriteBatch.Begin(SpriteBlendMode.AlphaBlend);
				spriteBatch.Draw(tutorialTexture,viewportRect, Color.White);
				spriteBatch.End();
				
				if(GamePad.GetState(selected_controller).Buttons.A == ButtonState.Pressed)
				{
					GameMode = 3;
					level = 1;
					sublevel = 1;
			
					load_level_data();
			
					// continue_game_cleanup resets play state, seeds the board, reloads the level
					// data and starts the sublevel's song.
					continue_game_cleanup();
				}
			}
			
			//Player Beat Game
			if(GameMode == 9)
			{
				engineSound.Dispose();
				soundeffect.Dispose();
				// Winning disposes both cues and runs the credits from the next frame on.
				GameMode = 7;
			}
			
			//How to Play
			if(GameMode == 10)
			{
				// Quick tips. temp holds the page number, set to 1 by the title menu, and the
				// shoulder buttons turn pages. The clamp below to 1..2 means a held button rests
				// on the first or last page.
				if (GamePad.GetState(selected_controller).Buttons.LeftShoulder == ButtonState.Pressed && player_move_ok == true)
	            {
					temp = temp - 1;
				}
			
				if (GamePad.GetState(selected_controller).Buttons.RightShoulder == ButtonState.Pressed && player_move_ok == true)
	            {
					temp = temp + 1;
				}
				if (GamePad.GetState(selected_controller).DPad.Right == ButtonState.Released &&  GamePad.GetState(selected_controller).DPad.Left == ButtonState.Released)
	            {
					player_move_ok = true;
				}
				else
				{
					player_move_ok = false;
				}
				
				if (temp < 1)
				{
					temp = 1;
				}
				if (temp > 2)
				{
					temp = 2;
				}
			
				if(temp == 1)
				{
					// Page textures are loaded by name on every frame; ContentManager returns its
					// cached asset after the first load.
					tutorialTexture = Content.Load<Texture2D>("Sprites//quick_tips_page1-2");
				}
				if(temp == 2)
				{
					tutorialTexture = Content.Load<Texture2D>("Sprites//quick_tips_page2-1");
				}
				
				spriteBatch.Begin(SpriteBlendMode.AlphaBlend);
				spriteBatch.Draw(tutorialTexture,viewportRect, Color.White);
				spriteBatch.End();
				
				// X leaves the tips. The tutorial texture goes back to its first page, and
				// return_to_titlescreen resets everything, including the intro timeline.
				if(GamePad.GetState(selected_controller).Buttons.X == ButtonState.Pressed)
				{
					GameMode = 1;
					level = 1;
					sublevel = 1;
			
					load_level_data();
					
					tutorialTexture = Content.Load<Texture2D>("Sprites//tutorial_page1");

					return_to_titlescreen();
					
				}
			}
			
            base.Update(gameTime);
        }

        /// <summary>
        /// This is called when the game should draw itself.
        /// </summary>
        /// <param name="gameTime">Provides a snapshot of timing values.</param>
        protected override void Draw(GameTime gameTime)
        {
            // Nothing is drawn here; the framework finishes the frame, and the XACT engine is
            // updated so queued cues keep playing.
            base.Draw(gameTime);
			audioEngine.Update();
        }
		
		
		/// <summary>
		/// Game-over screen. For 150 frames one cell per frame is emptied, with a beep and a flash
		/// every tenth frame. The effect layer, board, frame and banner are redrawn each frame, and
		/// the menu appears after frame 225.
		/// </summary>
		public void game_over()
		{
			gameover_timer++;
			
			if(gameover_timer > 0 && gameover_timer < 151)
			{
				// Index 150 - timer: timer 1 empties cell 149 and timer 150 empties cell 0. Cell
				// 150 is not touched here, but draw_puzzle empties it as a tenth-column cell.
				puzzlepieces[150-gameover_timer].piece = 0;
				puzzlepieces[150-gameover_timer].alive = false;
				
				if(gameover_timer%10 == 1)
				{
					soundeffect.Dispose();
					soundeffect = soundBank.GetCue("_beep-06");
            		soundeffect.Play();
					flashScreenToggle = 1;
				}
			}
			
			update_brd_bkg_effects();
			draw_brd_bkg_effects();
			draw_board_frame();
			draw_puzzle();
			flashScreen();
			
			spriteBatch.Begin(SpriteBlendMode.AlphaBlend);
			spriteBatch.Draw(game_overGameObject.sprite,game_overGameObject.position, null, Color.White, 0.0f, game_overGameObject.center, 0.72f, SpriteEffects.None, 0.0f);
			
			spriteBatch.End();
			
			// flashScreenToggle is forced to 0 so no flash runs under the menu.
			if(gameover_timer > 225)
			{
				flashScreenToggle = 0;
				
				spriteBatch.Begin(SpriteBlendMode.AlphaBlend);
				game_over_menu();
				spriteBatch.End();
			}
		}
		
		/// <summary>
		/// Resets score, clock, level and every match, explosion and timer field. It empties cells
		/// 0 to 150 and both mark arrays, seeds five rows for level 1 and restarts the title music.
		/// With time_counter 0 and a pad already chosen, the intro credits and caution play again
		/// before the menu.
		/// </summary>
		public void return_to_titlescreen()
		{
			//Display Title Screen
			GameMode = 1;
			score = 0;
			time_counter = 0;
			cycle_counter = 0;
			level = 1;
			sublevel = 1;
			options_index = 0;
			masterConnectionPiece = 0;
			slaveConnectionPiece = 0;
			linesTillBomb = 5;
			linesTillBombCounter = 0;
			player1_puzzle_location = 5;
			colorToMatch = 0;
			puzzle_pulse = 0;
			board_pulse = 0;
			newConnectionPiece = 0;
			effects_counter = 0;
			flashScreenToggle = 0;
			trace_counter = 0;
			flash_cycle_counter = 0;
			explode_time_counter = 0;
			explosion_in_progress = 0;
			pause_timer = 0;
			gameover_timer = 0;
			blocks_cleared = 0;
			player_fire_ok = true;
			
			// The field temp is the loop index here and ends at 0.
			temp = 0;
			while(temp <= 150)
			{
				puzzlepieces[temp].piece = 0;
				puzzlepieces[temp].alive = false;
				traceArray[temp] = 0;
				detonate_traceArray[temp] = 0;
				temp++;
			}
			
			load_level_data();
			
			temp = 0;
			int temp1 = 0;
			// Same five-row seeding as the stats screen. linesTillBombCounter was reset above, so
			// it ends at 5.
			while(temp <= 4)
			{ 
				add_new_line_to_puzzle();
				temp1 = 0;
				while(temp1 <= 99999)
				{
					temp1++;
				}
				temp++;
			}
			
			temp = 0;
			
			//Start Music
			engineSound.Dispose();
			engineSound = soundBank.GetCue("title_a-list_22");
            engineSound.Play();
		}
		
		/// <summary>
		/// Restarts the current level and sublevel from scratch. It resets the same fields as
		/// return_to_titlescreen but keeps level, sublevel and linesTillBomb, then reseeds the
		/// board, reloads the level data and starts the sublevel's song. The score goes back to 0.
		/// </summary>
		public void continue_game_cleanup()
		{
			//Return to Game
			GameMode = 3;
			score = 0;
			time_counter = 0;
			cycle_counter = 0;
			options_index = 0;
			
			masterConnectionPiece = 0;
			slaveConnectionPiece = 0;
			linesTillBombCounter = 0;
			player1_puzzle_location = 5;
			
			colorToMatch = 0;
			puzzle_pulse = 0;
			board_pulse = 0;
			
			newConnectionPiece = 0;
			
			effects_counter = 0;
			flashScreenToggle = 0;
			
			trace_counter = 0;
			flash_cycle_counter = 0;
			
			explode_time_counter = 0;
			explosion_in_progress = 0;
			pause_timer = 0;
			gameover_timer = 0;
			
			blocks_cleared = 0;
			
			player_fire_ok = true;
			
			temp = 0;
			while(temp <= 150)
			{
				puzzlepieces[temp].piece = 0;
				puzzlepieces[temp].alive = false;
				traceArray[temp] = 0;
				detonate_traceArray[temp] = 0;
				temp++;
			}
			
			
			temp = 0;
			int temp1 = 0;
			while(temp <= 4)
			{ 
				add_new_line_to_puzzle();
				temp1 = 0;
				while(temp1 <= 99999)
				{
					temp1++;
				}
				temp++;
			}
			
			temp = 0;
			
			//Start Music
			engineSound.Dispose();
			// Seeding runs before this reload, so the seed rows use the maxRandomPieces already
			// set. Both callers keep the same level, so the values match.
			load_level_data();
			set_song();
		}
		
		/// <summary>
		/// Draws the three game-over entries, a red copy of the highlighted one and the selector.
		/// It must run between the caller's Begin and End, which game_over provides. The red copy
		/// shows when cycle_counter % 4 is 1, 15 of every 60 counts.
		/// </summary>
		public void game_over_menu()
		{
			
			//Draw Options
			int temp = 0;
			
			while(temp <= 2)
			{
				spriteBatch.DrawString(font,game_over_menu_options[temp],new Vector2(335,240+(temp*30)), Color.White);
				temp++;
			}
			
			if(cycle_counter%4 == 1)
			{
				spriteBatch.DrawString(font,game_over_menu_options[options_index],new Vector2(335,240+(options_index*30)), Color.Red);
			}
			option_menu_selectorGameObject.position.X = 300;
			option_menu_selectorGameObject.position.Y = 255+(options_index*30);
			
			spriteBatch.Draw(option_menu_selectorGameObject.sprite, option_menu_selectorGameObject.position, null, Color.White, 0.0f, option_menu_selectorGameObject.center, 0.72f, SpriteEffects.None, 0.0f);
			// cycle_counter % 8 == 1 holds at counts 1, 9, ..., 57, eight times per wrap, which
			// slows a held D-pad to that rate. A is read on every frame.
			if(cycle_counter%8 == 1)
			{
			
				if (GamePad.GetState(selected_controller).DPad.Down == ButtonState.Pressed)
	            {
					options_index++;
					soundeffect = soundBank.GetCue("_beep-02");
            		soundeffect.Play();
				}
				
				if (GamePad.GetState(selected_controller).DPad.Up == ButtonState.Pressed)
	            {
					options_index--;
					soundeffect = soundBank.GetCue("_beep-02");
            		soundeffect.Play();
				}
			
				if (options_index < 0)
				{
					options_index = 0;
				}
				if (options_index > 2)
				{
					options_index = 2;
				}
			
			}
			
			if (GamePad.GetState(selected_controller).Buttons.A == ButtonState.Pressed && options_index == 0)
	        {
				engineSound.Dispose();
				soundeffect = soundBank.GetCue("_beep-02");
            	soundeffect.Play();
				
				// Waits after the confirm beep until A is let go, so the press does not fire a shot.
				while(GamePad.GetState(selected_controller).Buttons.A != ButtonState.Released)
				{
					VirtualPad.SDL_PumpEvents();
				}
				
				// continue_game_cleanup keeps level and sublevel, so the same sublevel restarts
				// with score 0.
				continue_game_cleanup();
			}
			
			if (GamePad.GetState(selected_controller).Buttons.A == ButtonState.Pressed && options_index == 1)
	        {
				return_to_titlescreen();
			}
			
			if (GamePad.GetState(selected_controller).Buttons.A == ButtonState.Pressed && options_index == 2)
	        {
				this.Exit();
			}
		}
		
		/// <summary>
		/// Draws and runs the title menu inside the caller's Begin and End. In trial mode five
		/// entries show (Start to Exit at 4). Otherwise entry 3 becomes Exit, entry 4 is blanked
		/// and top_menu_limit drops to 3, so the cursor stops there.
		/// </summary>
		public void draw_title_options()
		{
			
			int top_menu_limit = 4;
			
			if(!Guide.IsTrialMode)
			{
				top_menu_limit = 3;
				title_screen_menu_options[3] = "Exit";
				title_screen_menu_options[4] = "";
			}
			
			
			//Draw Options
			int counter = 0;
			
			while(counter <= top_menu_limit)
			{
				spriteBatch.DrawString(font,title_screen_menu_options[counter],new Vector2(525,340+(counter*30)), Color.White);
				counter++;
			}
			
			if(cycle_counter%4 == 1)
			{
				spriteBatch.DrawString(font,title_screen_menu_options[options_index],new Vector2(525,340+(options_index*30)), Color.Red);
			}
			
			option_menu_selectorGameObject.position.X = 490;
			option_menu_selectorGameObject.position.Y = 355+(options_index*30);
			
			spriteBatch.Draw(option_menu_selectorGameObject.sprite, option_menu_selectorGameObject.position, null, Color.White, 0.0f, option_menu_selectorGameObject.center, 0.72f, SpriteEffects.None, 0.0f);
			
			if(cycle_counter%8 == 1)
			{
				
				if (GamePad.GetState(selected_controller).DPad.Down == ButtonState.Pressed)
	            {
					options_index++;
					soundeffect = soundBank.GetCue("_beep-02");
            		soundeffect.Play();
				}
				
				if (GamePad.GetState(selected_controller).DPad.Up == ButtonState.Pressed)
	            {
					options_index--;
					soundeffect = soundBank.GetCue("_beep-02");
            		soundeffect.Play();
				}
			
				if (options_index < 0)
				{
					options_index = 0;
				}
				if (options_index > top_menu_limit)
				{
					options_index = top_menu_limit;
				}
			
			}
			
			// Start Game: beeps, waits for A to be released, then sets level 1, sublevel 1.
			if (GamePad.GetState(selected_controller).Buttons.A == ButtonState.Pressed && options_index == 0)
	        {
				soundeffect = soundBank.GetCue("_beep-02");
            	soundeffect.Play();
				
				// Blocks here until A is released. Otherwise the same press would reach the
				// tutorial screen on the next frame, where A starts play.
				while(GamePad.GetState(selected_controller).Buttons.A != ButtonState.Released)
				{
					VirtualPad.SDL_PumpEvents();
				}
				
				level = 1;
				
				//Start Game
				level = 1;
				sublevel = 1;
			
				// level and sublevel were just set to 1, so the tutorial, mode 8, is shown next.
				if(level == 1 && sublevel == 1)
				{
					//Show tutorial
					GameMode = 8;
				}
				else
				{
					engineSound.Dispose();
					soundeffect = soundBank.GetCue("_beep-02");
            		soundeffect.Play();
					load_level_data();
					GameMode = 3;
					graphics.GraphicsDevice.Clear(Color.Black);
					//Start Music
					set_song();
					
					time_counter = 0;
					cycle_counter = 0;
					board_pulse = 0;
					puzzle_pulse = 0;
					score = 0;
				}
			}
			
			// temp = 1 is the first quick-tips page read by mode 10.
			if (GamePad.GetState(selected_controller).Buttons.A == ButtonState.Pressed && options_index == 1)
	        {
				GameMode = 10;
				temp = 1;
				time_counter = 0;
				cycle_counter = 0;
			}
			
			if (GamePad.GetState(selected_controller).Buttons.A == ButtonState.Pressed && options_index == 2)
	        {
				//show credits
				GameMode = 7;
			}
			
			 // In trial mode entry 3 opens the marketplace for the chosen pad and entry 4 exits;
			 // in the full game entry 3 exits.
			 if (Guide.IsTrialMode == true && GamePad.GetState(selected_controller).Buttons.A == ButtonState.Pressed && options_index == 3)
	         {
             	    Guide.ShowMarketplace(selected_controller);
             }
             
			 if (GamePad.GetState(selected_controller).Buttons.A == ButtonState.Pressed && options_index == 4)
	         {
				    this.Exit();
			 }
			
			if (Guide.IsTrialMode == false && GamePad.GetState(selected_controller).Buttons.A == ButtonState.Pressed && options_index == 3)
	         {
				    this.Exit();
			 }
		}
		
		/// <summary>
		/// Same menu logic as the game-over menu, run inside the caller's Begin and End, but timed
		/// by pause_timer, which counts only in pause_mode_active.
		/// </summary>
		public void draw_pause_ingame_options()
		{
			
			//Draw Options
			
			if(pause_timer > 60)
			{
				// The wrap keeps the blink and input gates cycling like cycle_counter.
				pause_timer = 0;
			}
			
			int temp = 0;
			
			while(temp <= 2)
			{
				spriteBatch.DrawString(font,pause_ingame_menu_options[temp],new Vector2(525,340+(temp*30)), Color.White);
				temp++;
			}
			
			if(pause_timer%4 == 1)
			{
				spriteBatch.DrawString(font,pause_ingame_menu_options[options_index],new Vector2(525,340+(options_index*30)), Color.Red);
			}
			

			option_menu_selectorGameObject.position.X = 490;
			option_menu_selectorGameObject.position.Y = 355+(options_index*30);
			
			spriteBatch.Draw(option_menu_selectorGameObject.sprite, option_menu_selectorGameObject.position, null, Color.White, 0.0f, option_menu_selectorGameObject.center, 0.72f, SpriteEffects.None, 0.0f);
			
			if(pause_timer%8 == 1)
			{
				
				if (GamePad.GetState(selected_controller).DPad.Down == ButtonState.Pressed)
	            {
					options_index++;
					soundeffect = soundBank.GetCue("_beep-02");
            		soundeffect.Play();
				}
				
				if (GamePad.GetState(selected_controller).DPad.Up == ButtonState.Pressed)
	            {
					options_index--;
					soundeffect = soundBank.GetCue("_beep-02");
            		soundeffect.Play();
				}
			
				if (options_index < 0)
				{
					options_index = 0;
				}
				if (options_index > 2)
				{
					options_index = 2;
				}
			
			}
			
			if (GamePad.GetState(selected_controller).Buttons.A == ButtonState.Pressed && options_index == 0)
	        {
				soundeffect = soundBank.GetCue("_beep-02");
            	soundeffect.Play();
				
				// Waiting for release keeps the press from firing a shot on the first play frame,
				// where A calls fire().
				while(GamePad.GetState(selected_controller).Buttons.A != ButtonState.Released)
				{
					VirtualPad.SDL_PumpEvents();
				}
			
				// The music paused in update_player_location resumes where it stopped.
				engineSound.Resume();
				pause_timer = 0;
				GameMode = 3;
			}
			
			if (GamePad.GetState(selected_controller).Buttons.A == ButtonState.Pressed && options_index == 1)
	        {
				return_to_titlescreen();
			}
			
			if (GamePad.GetState(selected_controller).Buttons.A == ButtonState.Pressed && options_index == 2)
	        {
				this.Exit();
			}
		}
			
		/// <summary>
		/// Starts the music for the current sublevel. Sublevels 1, 5 and 6 share a song; 2 and 7, 3
		/// and 8, and 4 and 9 share one each; 10 has its own. music_timer matches these exact cue
		/// names, so a name changed here must also change there.
		/// </summary>
		public void set_song()
		{
			string temp_song = "";
			
			Random randomNumGen = new Random();
			
			temp = randomNumGen.Next(1, 4);
			
			// Sublevel 10 overrides the random pick; the song itself depends only on sublevel.
			if(sublevel == 10)
			{
				temp = 4;
			}
				
			if(sublevel == 1 || sublevel == 6)
			{
				temp_song = "ingame_in-the-big-house-full_22";
			}
			if(sublevel == 2 || sublevel == 7)
			{
				temp_song = "ingame-party-party-party-full_22";
			}
			if(sublevel == 3 || sublevel == 8)
			{
				temp_song = "ingame_failure-is-not-an-option-full_16";
			}
			if(sublevel == 4 || sublevel == 9)
			{
				temp_song = "ingame_in-hot-house-full_22";
			}
			if(sublevel == 5)
			{
				temp_song = "ingame_in-the-big-house-full_22";
			}
			if(sublevel == 10)
			{
				temp_song = "ingame_no-time-to-lose_22";
			}
			
			// The previous engineSound reference is replaced without being disposed here; callers
			// such as continue_game_cleanup dispose it first.
			engineSound = soundBank.GetCue(temp_song);
            engineSound.Play();
			
		}
		
		
		
		
        /// <summary>
        /// Adds one row when time_counter is one less than a multiple of addNewLineTimer, on the
        /// first frame of that second. A timer of 6 adds rows at seconds 5, 11 and 17; a timer of 1
        /// adds one every second.
        /// </summary>
        public void update_puzzle_locations()
		{
			//Move pieces 		
			//Every "addNewLine" seconds add a new row to Puzzle
			if (time_counter % addNewLineTimer == (addNewLineTimer-1) && cycle_counter == 1) 
			{
				add_new_line_to_puzzle();
			}
		}
		
		/// <summary>
		/// Picks the effect frame from pulserThisPiece (frames 1 to 4) and level % 3: 1 lightning,
		/// 2 checkered, 0 stars. So levels 1 and 4 use lightning, 2 and 5 checkered, and 3 and 6
		/// stars.
		/// </summary>
		public void update_brd_bkg_effects()
		{
			
			if(pulserThisPiece == 1)
			{
				if(level%3 == 1)
				{
					bkg_effect_to_draw = brd_bkg_lightning_f1;
				}
				if(level%3 == 0)
				{
					bkg_effect_to_draw = brd_bkg_stars_f1;
				}
				if(level%3 == 2)
				{
					bkg_effect_to_draw = brd_bkg_checkered_f1;
				}
			}
			if(pulserThisPiece == 2)
			{
				if(level%3 == 1)
				{
					bkg_effect_to_draw = brd_bkg_lightning_f2;
				}
				if(level%3 == 0)
				{
					bkg_effect_to_draw = brd_bkg_stars_f2;
				}
				if(level%3 == 2)
				{
					bkg_effect_to_draw = brd_bkg_checkered_f2;
				}
			}
			if(pulserThisPiece == 3)
			{
				if(level%3 == 1)
				{
					bkg_effect_to_draw = brd_bkg_lightning_f3;
				}
				if(level%3 == 0)
				{
					bkg_effect_to_draw = brd_bkg_stars_f3;
				}
				if(level%3 == 2)
				{
					bkg_effect_to_draw = brd_bkg_checkered_f3;
				}
			}
			if(pulserThisPiece == 4)
			{
				if(level%3 == 1)
				{
					bkg_effect_to_draw = brd_bkg_lightning_f4;
				}
				if(level%3 == 0)
				{
					bkg_effect_to_draw = brd_bkg_stars_f4;
				}
				if(level%3 == 2)
				{
					bkg_effect_to_draw = brd_bkg_checkered_f4;
				}
			}
			
			// effects_counter cycles 0 to 14. The tint is the pulse colour for 0 to 4, white for 5
			// to 9, white smoke for 10 to 13 and transparent at 14.
			effects_counter++;
			if(effects_counter > 14)
			{
				effects_counter = 0;
			}
			if(effects_counter >= 0 && effects_counter <= 4){effectColor = pulseColor;}
			if(effects_counter >= 5 && effects_counter <= 9){effectColor = Color.White;}
			if(effects_counter >= 10 && effects_counter <= 13){effectColor = Color.WhiteSmoke;}
			if(effects_counter >= 14 && effects_counter <= 16){effectColor = Color.TransparentWhite;}
			
			
		}
		
		/// <summary>
		/// Draws the chosen frame additively over the whole screen, only while puzzle_pulse is 1.
		/// </summary>
		public void draw_brd_bkg_effects()
		{
			if(puzzle_pulse == 1)
			{
					//Draw Background Pulse
				spriteBatch.Begin(SpriteBlendMode.Additive);
				spriteBatch.Draw(bkg_effect_to_draw, viewportRect, effectColor);
				spriteBatch.End();	
			}
		}
		
		/// <summary>
		/// Draws each live cell from 1 to 150 at its grid position. It first empties the tenth
		/// column and removes shots that reached the top row, then pulses matching cells and beeps
		/// for blocks near the bottom. Cell i is drawn at x = 246 + 25 * column and y = 56 + 30 *
		/// row; cell 23 (row 2, column 3) lands at (321, 116).
		/// </summary>
		public void draw_puzzle()
		{
				//Begin 50x75 block Draw
				int x_pixels = 246;
				int y_pixels = 56;
				
				int x_coord = x_pixels;
				int y_coord = y_pixels;
				
				int column_counter = 0;
				int i = 1;
				
				while(i <= 150)
				{
					//if top most level, delete piece
					if(i%10 == 0)
					{
						// Cells 10, 20, ..., 150 are the tenth column. Emptying them every frame
						// leaves nine playable columns, matching the launcher's 1..9 range.
						puzzlepieces[i].piece = 0;
						puzzlepieces[i].alive = false;
					}
					
					//If top most player fire, delete it.
					if(i > 0 && i < 10)
					{
						// A shot that climbs into the top row, cells 1 to 9, without stopping is
						// removed, and firing is re-armed.
						if(puzzlepieces[i].piece == 20)
						{
							puzzlepieces[i].piece = 0;
							puzzlepieces[i].alive = false;
							player_fire_ok = true;
						}
					}
												
					column_counter = column_counter + 1;
					
					// After column 10, x returns to column 1 and y moves down 30 pixels.
					if(column_counter > 10)
					{
						x_coord = (int)(pixelAspectRatio)+x_pixels;
						y_coord = (int)(y_coord) + (int)(pixelAspectRatio) + (int)(5);
						column_counter = 1;
					}
					else
					{
						x_coord = (int)(column_counter)*(int) pixelAspectRatio+x_pixels;
					}
					
					// Positions are refreshed only for live cells; empty cells keep their last
					// position.
					if(puzzlepieces[i].alive == true)
					{
						puzzlepieces[i].position.X = (int) x_coord;
						puzzlepieces[i].position.Y = (int) y_coord;
						
						// The sprite is chosen from the piece code each frame, so changing a code
						// is enough to change how a cell looks.
						if(puzzlepieces[i].piece == 1){puzzlepieces[i].sprite = blockRedTexture;}
						if(puzzlepieces[i].piece == 2){puzzlepieces[i].sprite = blockBlueTexture;}
						if(puzzlepieces[i].piece == 3){puzzlepieces[i].sprite = blockGreenTexture;}
						if(puzzlepieces[i].piece == 4){puzzlepieces[i].sprite = blockYellowTexture;}
						if(puzzlepieces[i].piece == 5){puzzlepieces[i].sprite = blockBombTexture;}
				
						if(puzzlepieces[i].piece == 20){puzzlepieces[i].sprite = line_fire;}
				
						if(puzzlepieces[i].piece == 21){puzzlepieces[i].sprite = line_vTexture;}
						if(puzzlepieces[i].piece == 22){puzzlepieces[i].sprite = line_hTexture;}
						if(puzzlepieces[i].piece == 23){puzzlepieces[i].sprite = line_hvnTexture;}
						if(puzzlepieces[i].piece == 24){puzzlepieces[i].sprite = line_nvhTexture;}
						
						if(puzzlepieces[i].piece == 25){puzzlepieces[i].sprite = line_nvh2Texture;}
						if(puzzlepieces[i].piece == 26){puzzlepieces[i].sprite = line_hvn2Texture;}
						if(puzzlepieces[i].piece == 27){puzzlepieces[i].sprite = line_hvhTexture;}
						
						if(puzzlepieces[i].piece == 28){puzzlepieces[i].sprite = line_hvn3Texture;}
						if(puzzlepieces[i].piece == 29){puzzlepieces[i].sprite = line_nvh3Texture;}
						
						// Each cell opens its own batch, so the draw order follows the cell order.
						spriteBatch.Begin(SpriteBlendMode.AlphaBlend);
				
						spriteBatch.Draw(puzzlepieces[i].sprite, 
							puzzlepieces[i].position, 
							null, 
							Color.White, 
							(float) puzzlepieces[i].rotation, 
							(Vector2) puzzlepieces[i].center, 
							vector_puzzle_piece_scale, 
							SpriteEffects.None, 
							1.0f);
					
						spriteBatch.End();
						
						// Bombs get the spinning shine, tinted with the current pulse colour.
						if(puzzlepieces[i].piece == 5)
						{
							//Update bomb shine
							spriteBatch.Begin(SpriteBlendMode.Additive);
							
							spriteBatch.Draw(playerCenterShine.sprite, 
								puzzlepieces[i].position, 
								null, 
								pulseColor, 
								bombShineRotation, 
								(Vector2) playerCenterShine.center, 
								0.65f, 
								SpriteEffects.None, 
								1.0f);
					
							spriteBatch.End();
						}
					}
					
					// Runs for every cell, live or not. update_piece_pulser only acts where the
					// code equals pulserThisPiece.
					update_piece_pulser(i);
				
					i = i + 1;
				}
			
					
				bombShineRotation = bombShineRotation + 1.1f;
				//end 50x75 block draw
				
				//Play sound for moving bomb
				temp = 121;
				// Any block (codes 1 to 5) in cells 121 to 140, the two rows above the bottom,
				// beeps once a second at cycle count 1. In the bottom row, cells 141 to 150, it
				// beeps twice, at counts 1 and 30. The shared field temp is the loop index.
				while(temp <= 140)
				{
					if(puzzlepieces[temp].piece > 0 && puzzlepieces[temp].piece <= 5)
					{
						if(cycle_counter == 1)
						{
							soundeffect.Dispose();
							soundeffect = soundBank.GetCue("_beep-06");
            				soundeffect.Play();
						}
					}
					temp++;
				}
				
				//Play sound for bombs hitting bottom line
				temp = 141;
				while(temp <= 150)
				{
					if(puzzlepieces[temp].piece > 0 && puzzlepieces[temp].piece <= 5)
					{
						if(cycle_counter == 1 || cycle_counter == 30)
						{
							soundeffect.Dispose();
							soundeffect = soundBank.GetCue("_beep-06");
            				soundeffect.Play();
						}
					}
					temp++;
				}
	}
	
	/// <summary>
	/// Draws the aiming guide, launcher, shine and centre gem in one batch. X is column * 25 + (268
	/// - 25 + 3) = column * 25 + 246, the same x as that column's blocks; column 5 gives 371.
	/// </summary>
	public void draw_player()
	{
		spriteBatch.Begin(SpriteBlendMode.AlphaBlend);
				//draw player sprite
				playerSprite.position.X = (float) (int) (player1_puzzle_location) * (float) pixelAspectRatio + (float) ((int) player1_X_pos-(int) pixelAspectRatio+(int)(3));
				playerSprite.position.Y = (float) player1_Y_pos;
				
				playerSpriteDottedLine.position.X = (float) (int) (player1_puzzle_location) * (float) pixelAspectRatio + (float) ((int) player1_X_pos-(int) pixelAspectRatio+(int)(3));
				
				// Every tenth frame count the guide moves up one pixel. When it reaches 285 it
				// jumps back to 295, a 10-step loop.
				if(cycle_counter%10 == 9)
				{
					playerSpriteDottedLine.position.Y = playerSpriteDottedLine.position.Y-(float)1;
					if(playerSpriteDottedLine.position.Y == 285)
					{
						playerSpriteDottedLine.position.Y = 295;
					}
				}
				
				Vector2 lineScale = new Vector2(0.45f,0.79f);
				
				// Scans for any shot (code 20) to decide whether the guide is hidden.
				temp = 0;
				while(temp <= 150)
				{
					if(puzzlepieces[temp].piece == 20)
					{
						found_fire = true;
					}
					temp++;
				}
					
				if(found_fire == false)
				{
					spriteBatch.Draw(playerSpriteDottedLine.sprite, playerSpriteDottedLine.position, null, Color.White, playerSpriteDottedLine.rotation, playerSpriteDottedLine.center, lineScale, SpriteEffects.None, 0f);
				}
				
				spriteBatch.Draw(playerSprite.sprite, playerSprite.position, null, Color.White, playerSprite.rotation, playerSprite.center, playerScale, SpriteEffects.None, 0f);
				
				// The gem is white with no colour held and also for a bomb chain (5), which has no
				// gem of its own. The shine turns 0.2 per frame while any colour is held.
				centerGemColor = playerCenterWhite.sprite;
				if(colorToMatch == 1){centerGemColor = playerCenterRed.sprite;}
				if(colorToMatch == 2){centerGemColor = playerCenterBlue.sprite;}
				if(colorToMatch == 3){centerGemColor = playerCenterGreen.sprite;}
				if(colorToMatch == 4){centerGemColor = playerCenterYellow.sprite;}
				
				//Update player Center Shine
				if(colorToMatch > 0)
				{
					playerCenterShine.rotation = playerCenterShine.rotation+(float)0.2;
					playerCenterShine.position.X = playerSprite.position.X;
					playerCenterShine.position.Y = playerSprite.position.Y+10;
					spriteBatch.Draw(playerCenterShine.sprite, playerCenterShine.position, null, Color.White, playerCenterShine.rotation, playerSprite.center, playerScale, SpriteEffects.None, 0f);
				}
				
				spriteBatch.Draw(centerGemColor, playerSprite.position, null, Color.White, playerSprite.rotation, playerSprite.center, playerScale, SpriteEffects.None, 0f);
		
				spriteBatch.End();
				
				found_fire = false;
	}
		
		/// <summary>
		/// Pause screen. Counts pause_timer and draws board_bkg1Texture at (500, 200) at twice its
		/// size, centred on its middle, with the pause menu on top, all in one batch.
		/// </summary>
		public void pause_mode_active()
		{
			
			pause_timer++;
			
			Vector2 center = new Vector2((float)(board_bkg1Texture.Width / 2), (float)(board_bkg1Texture.Height / 2));
			Vector2 pos = new Vector2(500f, 200f);
			
			spriteBatch.Begin(SpriteBlendMode.AlphaBlend);

			spriteBatch.Draw(board_bkg1Texture,pos, null, Color.White, playerSprite.rotation, center, 2.0f, SpriteEffects.None, 0f);

			draw_pause_ingame_options();

			spriteBatch.End();
		}
		
		/// <summary>
		/// Reads the chosen pad on each play frame. The D-pad steps the launcher one column per
		/// press, clamped to 1..9. Start pauses. A fires and X erases all lines, both only while no
		/// clear is running.
		/// </summary>
		public void update_player_location()
		{
			
			GamePadState gamepadstate = GamePad.GetState(selected_controller);
            
			if (GamePad.GetState(selected_controller).DPad.Right == ButtonState.Pressed && player_move_ok == true)
            {
				player1_puzzle_location++;
				player_move_ok = false;
			}
			
			if (GamePad.GetState(selected_controller).DPad.Left == ButtonState.Pressed && player_move_ok == true)
            {
				player1_puzzle_location--;
				player_move_ok = false;
			}
				
			if(player1_puzzle_location > 9)
			{
				player1_puzzle_location = 9;
			}
			if(player1_puzzle_location < 1)
			{
				player1_puzzle_location = 1;
			}
			if (GamePad.GetState(selected_controller).DPad.Right == ButtonState.Released &&  GamePad.GetState(selected_controller).DPad.Left == ButtonState.Released)
            {
				player_move_ok = true;
			}
			
            // Busy-waits until Start is released so the same press does not toggle pause again.
            // The game loop is frozen while the button is held; SDL's events are pumped so that
            // the pad's state is read anew.
            if (GamePad.GetState(selected_controller).Buttons.Start == ButtonState.Pressed) 
            {
					// Bodies of this loop are the only work done until Start is let go.
					while(GamePad.GetState(selected_controller).Buttons.Start != ButtonState.Released)
					{	
						VirtualPad.SDL_PumpEvents();
					};
						
					// Pausing beeps, pauses the music and switches to mode 5;
					// draw_pause_ingame_options resumes both.
					soundeffect = soundBank.GetCue("_beep-02");
            		soundeffect.Play();
				
					engineSound.Pause();
					GameMode = 5;
            }
			
			
			// Holding A is harmless, since fire() acts only while player_fire_ok is true.
			if (GamePad.GetState(selected_controller).Buttons.A == ButtonState.Pressed && explosion_in_progress == 0) 
            {
				fire();
            }
			
			if (GamePad.GetState(selected_controller).Buttons.X == ButtonState.Pressed && explosion_in_progress == 0) 
            {
				erase_connection_lines();
				soundeffect = soundBank.GetCue("_beep-06");
            	soundeffect.Play();
            }
		}
		
		/// <summary>
		/// When cycle_counter % 3 is 2 (20 times per wrap), scans cells 0 to 150 in ascending
		/// order. Each non-empty cell moves one row up into an empty cell above it, and shot cells
		/// become line pieces. Because the scan ascends, a piece moves at most one row per pass.
		/// While a colour is held, trace_routes then runs on every frame.
		/// </summary>
		public void update_connection_lines()
		{
			int counter;
			
			if(cycle_counter%3 == 2)
			{
				counter = 0;
				while(counter <= 150)
				{
					if(counter > 9)
					{
						// For example, a shot at 145 with 135 empty moves to 135 in this pass and
						// to 125 in the next.
						if(puzzlepieces[counter-10].piece == 0 && puzzlepieces[counter].piece > 0)
	 					{
							puzzlepieces[counter-10].piece = puzzlepieces[counter].piece;
							puzzlepieces[counter-10].alive = true;
							puzzlepieces[counter].piece = 0;
							puzzlepieces[counter].alive = false;
						}
					}
					
					if(puzzlepieces[counter].piece >= 20 && puzzlepieces[counter].piece <= 33)
					{
						//turn new connection pieces into game board pieces
						if(counter > 10)
						{
							// Handles a shot directly below a block. The first such hit with no
							// colour held takes that block's colour and records the cell as the
							// master. Every hit records the cell as newConnectionPiece, and the
							// shot is removed so the next check can place a line there.
							if(puzzlepieces[counter-10].piece > 0 && puzzlepieces[counter-10].piece <= 5 &&
								puzzlepieces[counter].piece == 20)
							{
								if(colorToMatch == 0)
								{
									colorToMatch = puzzlepieces[counter-10].piece;
									masterConnectionPiece = counter;
								}
							
								newConnectionPiece = counter;
								puzzlepieces[counter].piece = 0;
								puzzlepieces[counter].alive = false;
								player_fire_ok = true;
						
							}
						}
						
						//turn 20 pieces and 21,22 pieces into 23,24
						if(newConnectionPiece == counter && puzzlepieces[counter].piece == 0 && colorToMatch > 0)
						{
							// The stopped shot becomes 21 when the block above matches the held
							// colour and 22 otherwise, and fixConnections reshapes the lines
							// around it. On the first hit, the block above is the colour just
							// taken, so that cell becomes 21.
							if(puzzlepieces[counter-10].piece == colorToMatch)
							{
								puzzlepieces[counter].piece = 21;
								puzzlepieces[counter].alive = true;
								newConnectionPiece = 0;
								fixConnections();
							}
						
							if(puzzlepieces[counter-10].piece != colorToMatch)
							{
								puzzlepieces[counter].piece = 22;
								puzzlepieces[counter].alive = true;
								newConnectionPiece = 0;
								fixConnections();
							}
						}
						
						// Handles a shot stopped under a line piece; blocks were handled above. It
						// becomes 21 when any of its six neighbours at ±1, ±9 or ±11 is a block,
						// and vanishes otherwise. Either way firing is re-armed.
						if(counter > 10)
						{
							if(colorToMatch > 0 && puzzlepieces[counter].piece == 20 && puzzlepieces[counter-10].piece > 0)
							{
								if(
								(puzzlepieces[counter-11].piece > 0 && puzzlepieces[counter-11].piece <= 5) ||
								(puzzlepieces[counter-9].piece > 0 && puzzlepieces[counter-9].piece <= 5) ||
								(puzzlepieces[counter-1].piece > 0 && puzzlepieces[counter-1].piece <= 5) ||
								(puzzlepieces[counter+1].piece > 0 && puzzlepieces[counter+1].piece <= 5) ||
								(puzzlepieces[counter+9].piece > 0 && puzzlepieces[counter+9].piece <= 5) ||
								(puzzlepieces[counter+11].piece > 0 && puzzlepieces[counter+11].piece <= 5))
								{
									puzzlepieces[counter].piece = 21;
									puzzlepieces[counter].alive = true;
									newConnectionPiece = 0;
									fixConnections();
									player_fire_ok = true;
								}
								else
								{
									puzzlepieces[counter].piece = 0;
									puzzlepieces[counter].alive = false;
									player_fire_ok = true;
								}
								
							}
						}
					}
					counter = counter+1;
				}
			}
			
			//Trace Connection Lines
			if(colorToMatch > 0)
			{
				// Walks run every frame while a colour is held, not only on the third-frame
				// passes.
				trace_routes();
			}
		}
		
		/// <summary>
		/// Rewrites line codes over cells 10 to 150 so each piece matches its neighbours, checks
		/// whether the master cell sits between two blocks of one colour, and finally reruns
		/// trace_routes. Rules apply in order within a cell, so a later rule sees the codes an
		/// earlier one wrote. For example, a 21 between two 22s becomes 27, and the following rules
		/// that test for 21 no longer match it.
		/// </summary>
		public void fixConnections()
		{
			int counter = 10;
			
			while(counter <= 150)
			{
				if((puzzlepieces[counter].piece == 21 ||
				puzzlepieces[counter].piece == 23 ||
				puzzlepieces[counter].piece == 24) &&
				puzzlepieces[counter-1].piece == 22 &&
				puzzlepieces[counter+1].piece == 22 
				)
				{
					puzzlepieces[counter].piece = 27;
					puzzlepieces[counter].alive = true;
				}
				
				// A 21 with a 22 on its left becomes 23; the next rule turns a 21 with a 22 on its
				// right into 24.
				if(puzzlepieces[counter].piece == 21 &&
				puzzlepieces[counter-1].piece == 22 
				)
				{
					puzzlepieces[counter].piece = 23;
					puzzlepieces[counter].alive = true;
				}
				
				if(puzzlepieces[counter].piece == 21 &&
				puzzlepieces[counter+1].piece == 22 
				)
				{
					puzzlepieces[counter].piece = 24;
					puzzlepieces[counter].alive = true;
				}
				
				// Two side-by-side 21s under a block of the held colour, with a line piece above
				// the right one, become the pair 24 and 23. The next rule is the mirror case with
				// a line above the left one.
				if(
				puzzlepieces[counter].piece == 21 &&
				puzzlepieces[counter-10].piece == colorToMatch &&
				puzzlepieces[counter+1].piece == 21 &&
				puzzlepieces[counter-9].piece > 20 &&
				puzzlepieces[counter-9].piece < 33
				)
				{
					puzzlepieces[counter].piece = 24;
					puzzlepieces[counter].alive = true;
					puzzlepieces[counter+1].piece = 23;
					puzzlepieces[counter+1].alive = true;
				}
				
				if(
				puzzlepieces[counter].piece == 21 &&
				puzzlepieces[counter-10].piece == colorToMatch &&
				puzzlepieces[counter-1].piece == 21 &&
				puzzlepieces[counter-11].piece > 20 &&
				puzzlepieces[counter-11].piece < 33
				)
				{
					puzzlepieces[counter].piece = 23;
					puzzlepieces[counter].alive = true;
					puzzlepieces[counter-1].piece = 24;
					puzzlepieces[counter-1].alive = true;
				}
				// A 22 sitting on a 21 becomes 25 when its right neighbour is a line or its left
				// neighbour a block, and 26 in the mirror cases. When several of the four tests
				// hold, the later one wins.
				if(
				puzzlepieces[counter-10].piece == 22 &&
				puzzlepieces[counter].piece == 21 &&
				puzzlepieces[counter-9].piece > 20 &&
				puzzlepieces[counter-9].piece < 33
				)
				{
					puzzlepieces[counter-10].piece = 25;
					puzzlepieces[counter-10].alive = true;
				}
				if(
				puzzlepieces[counter-10].piece == 22 &&
				puzzlepieces[counter].piece == 21 &&
				puzzlepieces[counter-11].piece > 20 &&
				puzzlepieces[counter-11].piece < 33
				)
				{
					puzzlepieces[counter-10].piece = 26;
					puzzlepieces[counter-10].alive = true;
				}
				if(
				puzzlepieces[counter-10].piece == 22 &&
				puzzlepieces[counter].piece == 21 &&
				puzzlepieces[counter-11].piece >= 1 &&
				puzzlepieces[counter-11].piece <= 5
				)
				{
					puzzlepieces[counter-10].piece = 25;
					puzzlepieces[counter-10].alive = true;
				}
				if(
				puzzlepieces[counter-10].piece == 22 &&
				puzzlepieces[counter].piece == 21 &&
				puzzlepieces[counter-9].piece >= 1 &&
				puzzlepieces[counter-9].piece <= 5
				)
				{
					puzzlepieces[counter-10].piece = 26;
					puzzlepieces[counter-10].alive = true;
				}
				
				// The same 25 or 26 choice for a 22 sitting on a corner piece (23 or 24) next to a
				// block.
				if(
				puzzlepieces[counter].piece == 23 &&
				puzzlepieces[counter-10].piece == 22 &&
				puzzlepieces[counter-11].piece >= 1 &&
				puzzlepieces[counter-11].piece <= 5
				)
				{
					puzzlepieces[counter-10].piece = 25;
					puzzlepieces[counter-10].alive = true;
				}
				if(
				puzzlepieces[counter].piece == 24 &&
				puzzlepieces[counter-10].piece == 22 &&
				puzzlepieces[counter-9].piece >= 1 &&
				puzzlepieces[counter-9].piece <= 5
				)
				{
					puzzlepieces[counter-10].piece = 26;
					puzzlepieces[counter-10].alive = true;
				}
				
				if(
				puzzlepieces[counter-1].piece == 25 &&
				puzzlepieces[counter].piece == 21 &&
				puzzlepieces[counter-10].piece == colorToMatch
				)
				{
					puzzlepieces[counter].piece = 23;
					puzzlepieces[counter].alive = true;
				}if(
				puzzlepieces[counter].piece == 26 &&
				puzzlepieces[counter-1].piece == 21 &&
				puzzlepieces[counter-11].piece == colorToMatch
				)
				{
					puzzlepieces[counter-1].piece = 24;
					puzzlepieces[counter-1].alive = true;
				}
				if(
				puzzlepieces[counter].piece == 21 &&
				puzzlepieces[counter-1].piece == 25 &&
				(puzzlepieces[counter-10].piece == 21 || puzzlepieces[counter-10].piece == 25)
				)
				{
					puzzlepieces[counter].piece = 23;
					puzzlepieces[counter].alive = true;
				}
				if(
				puzzlepieces[counter-1].piece == 21 &&
				puzzlepieces[counter].piece == 26 &&
				(puzzlepieces[counter-11].piece == 21 || puzzlepieces[counter-11].piece == 26)
				)
				{
					puzzlepieces[counter-1].piece = 24;
					puzzlepieces[counter-1].alive = true;
				}
				
				
				
				// Stacked opposite corners: a 24 above a 23 turns into 29, and a 23 above a 24
				// turns into 28.
				if(
				puzzlepieces[counter].piece == 23 &&
				puzzlepieces[counter-10].piece == 24
				)
				{
					puzzlepieces[counter-10].piece = 29;
					puzzlepieces[counter-10].alive = true;
				}
				if(
				puzzlepieces[counter].piece == 24 &&
				puzzlepieces[counter-10].piece == 23
				)
				{
					puzzlepieces[counter-10].piece = 28;
					puzzlepieces[counter-10].alive = true;
				}
				
				if(
				puzzlepieces[counter].piece == 21 &&
				puzzlepieces[counter-10].piece == colorToMatch &&
				puzzlepieces[counter+1].piece == 21 &&
				puzzlepieces[counter-9].piece == colorToMatch
				)
				{
					puzzlepieces[counter].piece = 24;
					puzzlepieces[counter].alive = true;
					puzzlepieces[counter+1].piece = 23;
					puzzlepieces[counter+1].alive = true;
				}
				
				if(
				puzzlepieces[counter].piece == 23 &&
				puzzlepieces[counter+1].piece == 26
				)
				{
					puzzlepieces[counter].piece = 27;
					puzzlepieces[counter].alive = true;
				}	
				if(
				puzzlepieces[counter].piece == 23 &&
				puzzlepieces[counter+1].piece == 22
				)
				{
					puzzlepieces[counter].piece = 27;
					puzzlepieces[counter].alive = true;
				}	
				if(
				puzzlepieces[counter].piece == 22 &&
				puzzlepieces[counter+1].piece == 24
				)
				{
					puzzlepieces[counter+1].piece = 27;
					puzzlepieces[counter].alive = true;
				}	
				if(
				puzzlepieces[counter].piece == 21 &&
				puzzlepieces[counter+1].piece == 26
				)
				{
					puzzlepieces[counter].piece = 29;
					puzzlepieces[counter].alive = true;
				}		
				if(
				puzzlepieces[counter].piece == 25 &&
				puzzlepieces[counter+1].piece == 24
				)
				{
					puzzlepieces[counter+1].piece = 22;
					puzzlepieces[counter].alive = true;
				}
				
				// A 21 beside a block of the held colour, with the cell below it empty, turns into
				// 29 (block to its right) or 28 (block to its left). The three rules that follow
				// turn 28/29 and 21/29 pairs into a 24 and 23 pair.
				if(puzzlepieces[counter].piece == colorToMatch &&
				puzzlepieces[counter-1].piece == 21 &&
				puzzlepieces[counter+9].piece == 0)
				{
					puzzlepieces[counter-1].piece = 29;
				}
				
				if(puzzlepieces[counter].piece == colorToMatch &&
				puzzlepieces[counter+1].piece == 21 &&
				puzzlepieces[counter+11].piece == 0)
				{
					puzzlepieces[counter+1].piece = 28;
				}
				if(puzzlepieces[counter].piece == 28 &&
				puzzlepieces[counter+1].piece == 29)
				{
					puzzlepieces[counter].piece = 24;
					puzzlepieces[counter+1].piece = 23;
				}
				if(puzzlepieces[counter].piece == 21 &&
				puzzlepieces[counter+1].piece == 29)
				{
					puzzlepieces[counter].piece = 24;
					puzzlepieces[counter+1].piece = 23;
				}
				if(puzzlepieces[counter].piece == 28 &&
				puzzlepieces[counter+1].piece == 21)
				{
					puzzlepieces[counter].piece = 24;
					puzzlepieces[counter+1].piece = 23;
				}
				
				// If the cells left and right of the master hold the same block colour, that
				// colour becomes the held one, the master turns into 22, and
				// detonate_connection(master + 9, master + 1) runs. The new master is master + 9,
				// so begin_detonate_trace floods from (master + 9) - 10 = master - 1 and from
				// master + 1. Master 75 floods from 74 and 76.
				if(masterConnectionPiece > 0)
				{
					if(puzzlepieces[masterConnectionPiece-1].piece == puzzlepieces[masterConnectionPiece+1].piece
					&& puzzlepieces[masterConnectionPiece-1].piece > 0
					&& puzzlepieces[masterConnectionPiece-1].piece <= 5)
					{
						colorToMatch = puzzlepieces[masterConnectionPiece-1].piece;
						puzzlepieces[masterConnectionPiece].piece = 22;
						detonate_connection(masterConnectionPiece+9,masterConnectionPiece+1);
					}
				}
				
				// A 21 directly under a 22, 23 or 24 is removed.
				if((puzzlepieces[counter-10].piece == 22 ||
					puzzlepieces[counter-10].piece == 23 ||
					puzzlepieces[counter-10].piece == 24 ) &&
					puzzlepieces[counter].piece == 21)
				{
					puzzlepieces[counter].piece = 0;
					puzzlepieces[counter].alive = false;
				}
				
				counter++;
			}
			
			// The walk reruns on the reshaped lines.
			trace_routes();
		}
		
		/// <summary>
		/// Flood walk over line pieces, starting at the master cell. traceArray holds 0 for a
		/// block or an empty cell, 1 for an unvisited line and 2 for a visited line. It stops
		/// when a cell of colorToMatch is next to the walk, other than the block directly above
		/// the master that started the match.
		/// </summary>
		public void trace_routes()
		{
			
			// Walk state: flag 0 keeps walking, 1 means a match was detonated and 2 means the walk
			// ended. counter1 counts steps, and expand_current_pos holds the next cell, which
			// stays equal to current_pos when no unvisited neighbour exists.
			int flag = 0;
			int current_pos;
			int counter1;
			int counter;
			int expand_current_pos = 0;
			
			if(masterConnectionPiece > 0)
			{
				counter = 0;
				while(counter <= 150)
				{
					// Codes 0 to 5 become 0 and codes 21 to 30 become 1. Shots (20) and codes
					// above 30 keep the mark they had.
					if(puzzlepieces[counter].piece >=0 && puzzlepieces[counter].piece <= 5)
					{
						traceArray[counter] = 0;
					}
					
					if(puzzlepieces[counter].piece >=21 && puzzlepieces[counter].piece <= 30)
					{
						traceArray[counter] = 1;
					}
					
					counter++;
				}
				
				current_pos = masterConnectionPiece;
				counter1 = 0;
				flag = 0;
				
				while (flag == 0)
				{ 
					// Cells 11 to 151 serve only as a step budget. For each scanned cell holding a
					// line, one walk step is taken; a scanned cell without a line sets flag 2,
					// which ends the outer loop once the scan finishes. Flag 1 stops the scan at
					// once.
					counter = 11;
					while(counter <= 151 && flag != 1)
					{
						
						if(traceArray[counter] == 1 || traceArray[counter] == 2)
						{
							counter1++;
							
							traceArray[current_pos] = 2;
							
							if(current_pos > 10)
							{
								// Neighbours are tested right, up, left and down, and the last
								// unvisited one found is taken, so down is preferred over left,
								// left over up, and up over right.
								if(traceArray[current_pos + 1] == 1)
								{
									expand_current_pos = current_pos + 1;
									traceArray[current_pos + 1] = 1;
								}
								if(traceArray[current_pos - 10] == 1)
								{
									expand_current_pos = current_pos - 10;
									traceArray[current_pos - 10] = 1;
								}
								if(traceArray[current_pos - 1] == 1)
								{
									expand_current_pos = current_pos - 1;
									traceArray[current_pos - 1] = 1;
								}
								if(traceArray[current_pos + 10] == 1)
								{
									expand_current_pos = current_pos + 10;
									traceArray[current_pos + 10] = 1;
								}
							}
							
							// From the second step on, a block of the held colour beside the walk
							// triggers detonate_connection, except the block directly above the
							// master, which started the line.
							if(counter1 > 1 && current_pos > 10)
							{
								if(puzzlepieces[current_pos + 1].piece == colorToMatch && masterConnectionPiece-10 != current_pos+1)
								{
									detonate_connection(masterConnectionPiece,current_pos+1);
									flag = 1;
								}
								if(puzzlepieces[current_pos - 10].piece == colorToMatch && masterConnectionPiece-10 != current_pos-10)
								{
									detonate_connection(masterConnectionPiece,current_pos-10);
									flag = 1;
								}
								if(puzzlepieces[current_pos - 1].piece == colorToMatch && masterConnectionPiece-10 != current_pos-1)
								{
									detonate_connection(masterConnectionPiece,current_pos-1);
									flag = 1;
								}
								if(puzzlepieces[current_pos + 10].piece == colorToMatch && masterConnectionPiece-10 != current_pos+10)
								{
									detonate_connection(masterConnectionPiece,current_pos+10);
									flag = 1;
								}
							}
							
							// When no unvisited neighbour was found, expand_current_pos still
							// equals the current cell, and the walk ends.
							if(expand_current_pos == current_pos)
							{
								flag = 2;
							}
							else
							{
								current_pos = expand_current_pos;
							}
						}
						else
						{
							flag = 2;	
						}
						counter++;
					}
				}
			}
			// The slave walk runs after every master walk, whether it detonated or not.
			trace_routes_slave();
		}
		
		/// <summary>
		/// Same walk as trace_routes, but neighbours are tested left, up, right and down, so right
		/// is preferred over left. Where the line branches, the two walks can reach different ends.
		/// </summary>
		public void trace_routes_slave()
		{
			
			int flag = 0;
			int current_pos;
			int counter1;
			int counter;
			int expand_current_pos = 0;
			
			if(masterConnectionPiece > 0)
			{
				counter = 0;
				while(counter <= 150)
				{
					if(puzzlepieces[counter].piece >=0 && puzzlepieces[counter].piece <= 5)
					{
						traceArray[counter] = 0;
					}
					
					if(puzzlepieces[counter].piece >=21 && puzzlepieces[counter].piece <= 30)
					{
						traceArray[counter] = 1;
					}
					
					counter++;
				}
				
				current_pos = masterConnectionPiece;
				counter1 = 0;
				flag = 0;
				
				while (flag == 0)
				{  
					counter = 11;
					while(counter <= 151 && flag != 1)
					{
						if(traceArray[counter] == 1 || traceArray[counter] == 2)
						{
							counter1++;
							
							traceArray[current_pos] = 2;
							
							if(current_pos > 10)
							{
								if(traceArray[current_pos - 1] == 1)
								{
									expand_current_pos = current_pos - 1;
									traceArray[current_pos - 1] = 1;
								}
								if(traceArray[current_pos - 10] == 1)
								{
									expand_current_pos = current_pos - 10;
									traceArray[current_pos - 10] = 1;
								}
								if(traceArray[current_pos + 1] == 1)
								{
									expand_current_pos = current_pos + 1;
									traceArray[current_pos + 1] = 1;
								}
								if(traceArray[current_pos + 10] == 1)
								{
									expand_current_pos = current_pos + 10;
									traceArray[current_pos + 10] = 1;
								}
							}
							
							if(counter1 > 1 && current_pos > 10)
							{
								if(puzzlepieces[current_pos - 1].piece == colorToMatch && masterConnectionPiece-10 != current_pos-1)
								{
									detonate_connection(masterConnectionPiece,current_pos-1);
									flag = 1;
								}
								if(puzzlepieces[current_pos - 10].piece == colorToMatch && masterConnectionPiece-10 != current_pos-10)
								{
									detonate_connection(masterConnectionPiece,current_pos-10);
									flag = 1;
								}
								if(puzzlepieces[current_pos + 1].piece == colorToMatch && masterConnectionPiece-10 != current_pos+1)
								{
									detonate_connection(masterConnectionPiece,current_pos+1);
									flag = 1;
								}
								if(puzzlepieces[current_pos + 10].piece == colorToMatch && masterConnectionPiece-10 != current_pos+10)
								{
									detonate_connection(masterConnectionPiece,current_pos+10);
									flag = 1;
								}
							}
							
							if(expand_current_pos == current_pos)
							{
								flag = 2;
							}
							else
							{
								current_pos = expand_current_pos;
							}
						}
						else
						{
							flag = 2;	
						}
						counter++;
					}
				}
			}
		}
		
		/// <summary>
		/// Records the pair and starts a clear only when master is at least 10, because
		/// begin_detonate_trace reads cell master - 10. explode_trace_pieces then runs its first
		/// count at once.
		/// </summary>
		public void detonate_connection(int master, int slave)
		{
			//Mark trace to be destroyed
			masterConnectionPiece = master;
			slaveConnectionPiece = slave;
			
			if(master >= 10)
			{
				begin_detonate_trace();
			
				explode_trace_pieces();
			}
		}
		
		/// <summary>
		/// Floods from the block above the master and from the slave block, each across touching
		/// blocks of the held colour, into detonate_traceArray. The first flood is copied to
		/// tempArray before the second and merged back after. A newly started clear scores 50 per
		/// marked cell and counts each in blocks_cleared: 8 cells give 400 points now and 200 more
		/// on the stats screen. Any shot still on the board is removed.
		/// </summary>
		public void begin_detonate_trace()
		{
			
			int counter = 0;
			
			
			//do this for top part of trace
			detonate_traceArray[masterConnectionPiece-10] = 1;
			trace_pieces_to_detonate(masterConnectionPiece-10);
			
			//first create trace array
			counter = 0;
			while(counter <= 150)
			{
				tempArray[counter] = detonate_traceArray[counter];
				counter++;
			}
			
			detonate_traceArray[slaveConnectionPiece] = 1;
			trace_pieces_to_detonate(slaveConnectionPiece);
			
			counter = 0;
			while(counter <= 150)
			{
				if(tempArray[counter] == 1 || tempArray[counter] == 2)
				{
					detonate_traceArray[counter] = tempArray[counter];
				}
				
				counter++;
			}
			
			// This method is reached again by later walks while a clear runs, so points are only
			// counted when none is in progress.
			if(explosion_in_progress == 0)
			{
				counter = 0;
				while(counter <= 150)
				{
					if(detonate_traceArray[counter] == 1 || detonate_traceArray[counter] == 2)
					{
						score = score + 50;
						blocks_cleared++;
					}
					counter++;
				}
				soundeffect = soundBank.GetCue("_beep-02");
            	soundeffect.Play();
			}
			
			explosion_in_progress = 1;
			
			// Shots are removed so none keeps rising into the area being cleared.
			counter = 0;
			while(counter <= 150)
			{
			if(puzzlepieces[counter].piece == 20)
				{
					puzzlepieces[counter].piece = 0;
					puzzlepieces[counter].alive = false;
				}
			
				counter++;
			}
			
		}
		
		/// <summary>
		/// Flood fill from starting_pos over the up, right, down and left neighbours that hold
		/// colorToMatch; the caller marks the start with 1 first. Nothing happens for a start of 0
		/// or below.
		/// </summary>
		public void trace_pieces_to_detonate(int starting_pos)
		{
		int flag = 0;
		int current_pos;
		int counter1;
		int expand_current_pos = 0;
		
		current_pos = starting_pos;
		
		if(current_pos > 0)
		{
			counter1 = 0;
		
			while (flag == 0)
			{
				if(detonate_traceArray[current_pos] == 1)
				{
					counter1++;
				
					detonate_traceArray[current_pos] = 2;
				
					if(counter1 > 0)
					{
			
						// Up and left are tested only where the index stays at 0 or above.
						if(current_pos >= 10)
						{
							if(puzzlepieces[current_pos-10].piece == colorToMatch && detonate_traceArray[current_pos-10] != 2)
							{
								detonate_traceArray[current_pos - 10] = 1;
							}
						}
						if(puzzlepieces[current_pos+1].piece == colorToMatch && detonate_traceArray[current_pos+1] != 2)
						{
							detonate_traceArray[current_pos + 1] = 1;
						}
						
						if(puzzlepieces[current_pos+10].piece == colorToMatch && detonate_traceArray[current_pos+10] != 2)
						{
							detonate_traceArray[current_pos + 10] = 1;
						}
						
						if(current_pos >= 1)
						{
							if(puzzlepieces[current_pos-1].piece == colorToMatch && detonate_traceArray[current_pos-1] != 2)
							{
								detonate_traceArray[current_pos - 1] = 1;
							}
						}
					}
				
				
					// Finds the next cell to expand by scanning 10 to 150 for any neighbour still
					// marked 1, keeping the last one found. The scan leaves current_pos at 151 for
					// the comparison below. When no cell is left at 1, expand_current_pos still
					// names the cell just expanded, now marked 2, so the next pass takes the else
					// branch and stops.
					current_pos = 10;
					while(current_pos <= 150)
					{
					if(detonate_traceArray[current_pos-10] == 1)
						{
							expand_current_pos = current_pos-10;
						}
						if(detonate_traceArray[current_pos+1] == 1)
						{
							expand_current_pos = current_pos+1;
						}
						if(detonate_traceArray[current_pos+10] == 1)
						{
							expand_current_pos = current_pos+10 ;
						}
						if(detonate_traceArray[current_pos-1] == 1)
						{
							expand_current_pos = current_pos-1 ;
						}
				
						current_pos++;
					}
				
					if(expand_current_pos == current_pos)
					{
						flag = 2;
					}
					else
					{
						current_pos = expand_current_pos;
					}
				}
				else
				{
					flag = 2;	
				}
			}
		}
	}
		
		
		
		
		/// <summary>
		/// Runs the clear set up by begin_detonate_trace, one count per call. For counts 1 to 120
		/// it draws flashes over each marked cell; at 125 it empties them, resets the marks and
		/// erases the lines. A bomb chain (colorToMatch 5) swaps to the stage-clear music at count
		/// 10. Its count is not reset, so it ends the sublevel at 125.
		/// </summary>
		public void explode_trace_pieces()
		{
		if(explosion_in_progress == 1)
		{
			// In a bomb chain every block on the board is marked on each call, so the whole board
			// clears.
			if(colorToMatch == 5)
			{
				int bomb_counter = 0;
				while(bomb_counter <= 150)
				{
					if(puzzlepieces[bomb_counter].piece > 0 && puzzlepieces[bomb_counter].piece <= 5)
					{
						detonate_traceArray[bomb_counter] = 1;
					}
					bomb_counter++;
				}
			}
			
			explode_time_counter++;
			
			int x_pixels = 246;
			int y_pixels = 56;
			
			int x_coord;
			int y_coord;
			
			float randomscale = 0.0f;
			
			int column_counter;
			int counter;
			
			column_counter = 0;
			
			//first create board grid on detonate_traceArray
			x_coord = x_pixels;
			y_coord = y_pixels;
			
			column_counter = 0;
			counter = 1;
			
			// Cell positions come from the same grid as draw_puzzle.
			if(explode_time_counter <= 120)
			{
			while(counter <= 150)
			{
				column_counter = column_counter + 1;
				if(column_counter > 10)
				{
					x_coord = (int)(pixelAspectRatio) + (int)(x_pixels);
				
					y_coord = (int)(y_coord) + (int)(pixelAspectRatio)+(int)(5);
				
					column_counter = 1;
				}
				else
				{
					x_coord = (int)(column_counter) * (int)(pixelAspectRatio) + (int)(x_pixels);
				}
			
				if(detonate_traceArray[counter] == 1 || detonate_traceArray[counter] == 2)
				
				{
					puzzlepieces[counter].position.X = x_coord;
					puzzlepieces[counter].position.Y = y_coord;
					
					explodecenter = new Vector2((float)(circlePulse.sprite.Width / 2), (float)(circlePulse.sprite.Height / 2));
					
					// Circles are drawn at randomscale * count * 2; at count 50 that is 0.01 * 50
					// * 2 = 1.0. Past count 100, randomscale starts from 0 and is only multiplied,
					// so the circles draw at scale 0.
					if(explode_time_counter > 100 && explode_time_counter <= 120)
					{
						randomscale = randomscale * (float)explode_time_counter/20;
					}
					else
					{
						randomscale = 0.01f;
					}
					
						spriteBatch.Begin(SpriteBlendMode.AlphaBlend);
						
						// The white overlay shows when cycle_counter % 3 is 1 or 2, giving a
						// flicker.
						if(cycle_counter%3 == 1 || cycle_counter%3 == 2)
						{
							spriteBatch.Draw(white_blockGameObject.sprite, puzzlepieces[counter].position, null, Color.White, white_blockGameObject.rotation, (Vector2) puzzlepieces[counter].center, vector_puzzle_piece_scale, SpriteEffects.None,  1.0f);
						}
						
						if(colorToMatch == 5)
						{
							spriteBatch.Draw(playerCenterShine.sprite, puzzlepieces[counter].position, null, Color.White, cycle_counter*30, (Vector2) playerCenterShine.center, 0.92f, SpriteEffects.None,  1.0f);
						}
						
						// Only every fourth cell index gets a circle, and every third a glowing
						// line.
						if(counter%4 == 1)
						{
							spriteBatch.Draw(circlePulse.sprite,
							puzzlepieces[counter].position,
							null,
							Color.White,
							puzzlepieces[counter].rotation,
							explodecenter,
							randomscale*explode_time_counter*2,
							SpriteEffects.None,
							1.0f);
						}
				
						spriteBatch.End();
					
					
						explodecenter = new Vector2((float)(glowing_lineGameObject.sprite.Width / 2), (float)(glowing_lineGameObject.sprite.Height / 2));
					
						if(colorToMatch != 5)
						{
							if(counter%3 == 1)
							{
								spriteBatch.Begin(SpriteBlendMode.Additive);
								// Three copies at rotations 90, 180 and 270 radians plus a drift
								// that grows with cell index and count; cell 31 at count 60 adds
								// 31 * 315 / 40000, about 0.24.
								spriteBatch.Draw(glowing_lineGameObject.sprite,
								puzzlepieces[counter].position,
								null,
								pulseColor,
								90.0f+(counter*(5.25f*explode_time_counter)/40000),
								explodecenter,
								1.0f,
								SpriteEffects.None,
								1.0f);
						
								spriteBatch.Draw(glowing_lineGameObject.sprite,
								puzzlepieces[counter].position,
								null,
								pulseColor,
								180.0f+(counter*(5.25f*explode_time_counter)/40000),
								explodecenter,
								1.0f,
								SpriteEffects.None,
								1.0f);
							
								spriteBatch.Draw(glowing_lineGameObject.sprite,
								puzzlepieces[counter].position,
								null,
								pulseColor,
								270.0f+(counter*(5.25f*explode_time_counter)/40000),
								explodecenter,
								1.0f,
								SpriteEffects.None,
								1.0f);
								spriteBatch.End();
							}
						}
				}
				counter = counter + 1;
			}}
			
			// At count 125 the marked cells are emptied, the mark arrays cleared and the lines
			// erased, which also drops the held colour.
			if(explode_time_counter >= 125)
			{
				//remove pieces from trace that are on detonate_traceArray marked as 1 and 2
				counter = 0;
				while(counter <= 150)
				{
					if(detonate_traceArray[counter] == 2 || detonate_traceArray[counter] == 1)
					{
						puzzlepieces[counter].piece = 0;
						puzzlepieces[counter].alive = false;
					}
					counter++;
				}
			
				counter = 0;
				while(counter <= 150)
				{
					detonate_traceArray[counter] = 0;
					tempArray[counter] = 0;
					counter++;
				}
				
				// Only a bomb chain keeps its count at 125, which the last block below turns into
				// the end of the sublevel.
				if(colorToMatch != 5)
				{
					explode_time_counter = 0;
				}
				explosion_in_progress = 0;
				
				erase_connection_lines();	
			}
			
			if(colorToMatch == 5 && explode_time_counter == 10)
			{
				engineSound.Dispose();
				engineSound = soundBank.GetCue("stageclear_numero-ocho_22_short");
            	engineSound.Play();
			}
			
			// The board is drawn once more. The sublevel's seconds are split for the stats
			// (time_counter 135 gives 2 min 15 s), and mode 4 starts with the clock at 0.
			if(explode_time_counter >= 125)
			{
				draw_board_frame();
				draw_puzzle();
			
				time_minutes = (int)(time_counter/60);
				time_seconds = (int)(time_counter%60);
			
				// LEVEL COMPLETE
				// SHOW STATS
				GameMode = 4;
				time_counter = 0;
			}
			
		}
		}
		
		/// <summary>
		/// Empties every shot and line cell (codes 20 to 32) and their marks, drops the held colour
		/// and the master and slave cells, stops the gem shine and re-arms firing. Blocks stay in
		/// place.
		/// </summary>
		public void erase_connection_lines()
		{
			int counter = 0;
			while(counter <= 150)
			{
				if(puzzlepieces[counter].piece > 19 && puzzlepieces[counter].piece < 33)
				{
					puzzlepieces[counter].piece = 0;
					puzzlepieces[counter].alive = false;
					detonate_traceArray[counter] = 0;
					traceArray[counter] = 0;
				}
				counter++;
			}
			colorToMatch = 0;
			masterConnectionPiece = 0;
			slaveConnectionPiece = 0;
			playerCenterShine.rotation = 0;
			player_fire_ok = true;
		}
		
		/// <summary>
		/// Fires only when re-armed. The shot goes into the bottom-row cell under the launcher, 140
		/// + column, when that cell holds 0 or a code above 29 and fewer than three shots are on
		/// the board.
		/// </summary>
		public void fire()
		{
			if(player_fire_ok == true)
			{
				player_fire_ok = false;
				
				soundeffect.Dispose();
				soundeffect = soundBank.GetCue("beep-02_short");
            	soundeffect.Play();
			
				firefound_counter = 0;
			
				int temp = 0;
			
				while(temp <= 150)
				{
					if(puzzlepieces[temp].piece == 20)
					{
						firefound_counter++;	
					}
				
					temp++;
				}
			
				// Shots are counted first, so at most three travel at once.
				if(firefound_counter < 3)
				{
					//create fire for player
					if(puzzlepieces[140+player1_puzzle_location].piece < 1 
						|| puzzlepieces[140+player1_puzzle_location].piece > 29)
					{
						puzzlepieces[140+player1_puzzle_location].piece = 20;
						puzzlepieces[140+player1_puzzle_location].alive = true;
					}
				
				}
			}
		}
		
		/// <summary>
		/// While puzzle_pulse is on and cell i holds pulserThisPiece, redraws the cell additively,
		/// draws the pulse overlay at pulse_calc_scale * 1.308 and sets pulseColor from the code.
		/// The scale grows 0.0005 per matching cell drawn, so it depends on how many blocks share
		/// the colour: 20 red blocks over the 15 frames of one step reach 0.5 + 20 * 15 * 0.0005 =
		/// 0.65.
		/// </summary>
		public void update_piece_pulser(int i)
		{
			if(puzzle_pulse == 1)
			{
				if(puzzlepieces[i].piece == pulserThisPiece)
				{	
					pulse_calc_scale = pulse_calc_scale+0.0005f;
				
					if(puzzlepieces[i].piece == 1)
					{
						pulseColor = Color.LightPink;
					}
					if(puzzlepieces[i].piece == 2)
					{
						pulseColor = Color.LightBlue;
					}
					if(puzzlepieces[i].piece == 3)
					{
						pulseColor = Color.LightGreen;
					}
					if(puzzlepieces[i].piece == 4)
					{
						pulseColor = Color.Yellow;
					}
					
					spriteBatch.Begin(SpriteBlendMode.Additive);
					spriteBatch.Draw(puzzlepieces[i].sprite,
						puzzlepieces[i].position,
						null,
						Color.White,
						puzzlepieces[i].rotation,
						puzzlepieces[i].center,
						vector_puzzle_piece_scale,
						SpriteEffects.None,
						0f);
					spriteBatch.End();
				
					spriteBatch.Begin(SpriteBlendMode.AlphaBlend);
				
					spriteBatch.Draw(puzzlePiecePulse.sprite,
						puzzlepieces[i].position,
						null,
						Color.White,
						puzzlePiecePulse.rotation,
						puzzlePiecePulse.center,
						pulse_calc_scale*1.308f,
						SpriteEffects.None,
						0f);
					
					spriteBatch.End();
				}
			}
		}
		
		/// <summary>
		/// Pushes the board one row down the screen and fills the top row with new blocks. If any
		/// block is in the bottom row when this runs, mode 6 starts, and the shift and refill still
		/// happen in the same call.
		/// </summary>
		public void add_new_line_to_puzzle()
		{
			int counter;
			
			Random randomNumGen = new Random();
			Random randomNumGen1;
			Random randomNumGen2;
			// XNA's Random() took its seed from the clock, so the bomb generators built on every pass
			// below all repeated one sequence; one clock reading keeps that on .NET.
			int bombSeed = Environment.TickCount;
			
			// Counts rows since the last reset; bombs appear only on the call where the count
			// equals linesTillBomb.
			linesTillBombCounter++;
			
			//first check if there is anything in the bottom row, if so, game over
			counter = 141;
			// Only blocks (1 to 5) in cells 141 to 150 end the game; lines and shots there do not.
			while(counter <= 150)
			{
				if(puzzlepieces[counter].piece > 0 && puzzlepieces[counter].piece <= 5)
				{
					engineSound.Dispose();
					GameMode = 6; //game over
					gameover_timer = 0;
					options_index = 0;
				}
				counter = counter + 1;
			}
			
			//than move everything up 1
			counter = 150;
			// Walks from 150 down to 11 so each cell is copied before its own source is
			// overwritten. Every live cell, with its marks, moves 10 cells, one row down the
			// screen.
			while(counter > 10)
			{
				if(puzzlepieces[counter-10].alive == true)
				{
					puzzlepieces[counter].piece = puzzlepieces[counter-10].piece;
					puzzlepieces[counter].alive = true;
					puzzlepieces[counter-10].piece = 0;
					puzzlepieces[counter-10].alive = false;
					detonate_traceArray[counter] = detonate_traceArray[counter-10];
					detonate_traceArray[counter-10] = 0;
					traceArray[counter] = traceArray[counter-10];
					traceArray[counter-10] = 0;
				}
				counter = counter-1;
			}
			
			
			
			//generate new blocks into squares
			counter = 0;
			// Cells 0 to 10 get colours from Random.Next(1, maxRandomPieces). Cell 10 is in the
			// tenth column, which draw_puzzle empties.
			while(counter <= 10)
			{
				puzzlepieces[counter].piece = randomNumGen.Next(1, maxRandomPieces);
				puzzlepieces[counter].alive = true;
				
				// On the bomb row, two generators with the same seed place bombs, one in a cell
				// from 1 to 4 and one from 5 to 9. The placement repeats for each of the 11 passes
				// with the same cells.
				if(linesTillBombCounter == linesTillBomb)
				{
					randomNumGen1 = new Random(bombSeed);
					temp = randomNumGen1.Next(1, 5);
					puzzlepieces[temp].piece = 5;
					
					randomNumGen2 = new Random(bombSeed);
					temp = randomNumGen2.Next(5, 10);
					puzzlepieces[temp].piece = 5;
				}
				
				counter = counter + 1;
			}
			
			// Cells remembered by index move with the board, so they are shifted by the same 10.
			if(newConnectionPiece > 0)
			{
				newConnectionPiece = newConnectionPiece+10;
			}
			if(masterConnectionPiece > 0)
			{
				masterConnectionPiece = masterConnectionPiece+10;
			}
			
		}
		
		/// <summary>
		/// Clears the screen and draws the play backdrop layers in order: background (dimmed while
		/// puzzle_pulse is on), frame glow, effect layer, board, level frame, score and level text,
		/// then the headings. Every later play-screen draw in a frame must follow this call.
		/// </summary>
		public void draw_board_frame()
		{
			graphics.GraphicsDevice.Clear(Color.Black);
			if(puzzle_pulse == 1)
			{
				spriteBatch.Begin(SpriteBlendMode.AlphaBlend);
				spriteBatch.Draw(bkg1Texture,viewportRect,Color.DimGray);
				spriteBatch.End();
			}
			else
			{
				spriteBatch.Begin(SpriteBlendMode.AlphaBlend);
				spriteBatch.Draw(bkg1Texture,viewportRect,Color.White);
				spriteBatch.End();
			}
			
		//Pulse Board Frame
			pulse_frame();
			
			//Draw Effect Background Layer
			draw_brd_bkg_effects();
			// Drawing the additive layer twice adds its colour twice, so it shows brighter.
			draw_brd_bkg_effects();
			
			spriteBatch.Begin(SpriteBlendMode.AlphaBlend);
			spriteBatch.Draw(board_bkg1Texture,viewportRect, Color.White);	
			//Draw Level Frame
			spriteBatch.Draw(puzzleFrame.sprite, viewportRect, Color.White);
			
			//Draw Score
			spriteBatch.DrawString(font,score.ToString(),new Vector2(50,70), Color.Red);	
			// The level shows as level, a dash and the sublevel, for example "3 - 7".
			string temp = level.ToString();
			temp += " - ";
			temp += sublevel.ToString();
			spriteBatch.DrawString(font,temp,new Vector2(50,320), Color.Red);	
			
			spriteBatch.End();
			
			//Draw Score Heading
			spriteBatch.Begin(SpriteBlendMode.AlphaBlend);
			
			spriteBatch.Draw(score_imgGameObject.sprite,
								score_imgGameObject.position,
								null,
								Color.White,
								score_imgGameObject.rotation,
								score_imgGameObject.center,
								0.68f,
								SpriteEffects.None,
								0f);

			//Draw Level Heading
			spriteBatch.Draw(level_imgGameObject.sprite,
								level_imgGameObject.position,
								null,
								Color.White,
								level_imgGameObject.rotation,
								level_imgGameObject.center,
								0.68f,
								SpriteEffects.None,
								0f);
			
			spriteBatch.End();
		}
		/// <summary>
		/// While board_pulse is on, grows the glow by 0.1 and turns it by 0.1 on each call, drawing
		/// three copies: turned one way, turned the other way, and unrotated. update_cycle_counter
		/// resets the scale to 0.55 every 15 frames, so it sweeps from 0.55 to 2.05.
		/// </summary>
		public void pulse_frame()
		{
			if(board_pulse == 1)
			{
				vector_pulse_frame_scale.X = vector_pulse_frame_scale.X+0.1f;
				vector_pulse_frame_scale.Y = vector_pulse_frame_scale.Y+0.1f;
				puzzleFramePulse.rotation = puzzleFramePulse.rotation+0.1f;
				
				spriteBatch.Begin(SpriteBlendMode.Additive);
				
				spriteBatch.Draw(puzzleFramePulse.sprite,
							puzzleFramePulse.position,
							null,
							pulseColor,
							puzzleFramePulse.rotation,
							puzzleFramePulse.center,
							vector_pulse_frame_scale,
							SpriteEffects.None,
							0f);
				
				spriteBatch.Draw(puzzleFramePulse.sprite,
							puzzleFramePulse.position,
							null,
							pulseColor,
							(puzzleFramePulse.rotation)*-1,
							puzzleFramePulse.center,
							vector_pulse_frame_scale,
							SpriteEffects.None,
							0f);
				
				spriteBatch.Draw(puzzleFramePulse.sprite,
							puzzleFramePulse.position,
							null,
							pulseColor,
							(0),
							puzzleFramePulse.center,
							vector_pulse_frame_scale*2/2,
							SpriteEffects.None,
							0f);
							
				spriteBatch.End();
			}
			
		}
		
		/// <summary>
		/// Advances the frame clock. cycle_counter runs 1 to 60, and each wrap adds one to
		/// time_counter. At counts 10, 25, 40 and 55, pulserThisPiece steps through 1..4 and the
		/// pulse and glow scales reset, so each colour pulses for 15 frames. music_timer then
		/// checks the schedule against the new count.
		/// </summary>
		public void update_cycle_counter()
		{
			if(cycle_counter%15 == 10)
			{
				pulserThisPiece = pulserThisPiece+1;
				pulse_calc_scale = 0.5f;
				
				vector_pulse_frame_scale.X = 0.55f;
				vector_pulse_frame_scale.Y = 0.55f;
			}
			if(pulserThisPiece > 4)
			{
				pulserThisPiece = 1;
			}
					
			if(cycle_counter >= 60)
			{
				cycle_counter = 1;
				time_counter = time_counter+1;
			}	
			else
			{
				cycle_counter = cycle_counter+1;
			}
			
			music_timer();
			
		}
		
		/// <summary>
		/// While flashScreenToggle is 1, draws the pulse circle at the board centre, growing by
		/// 0.07 per call from 0.07 to 4.2 over 60 calls, then clears both fields.
		/// </summary>
		public void flashScreen()
		{
			if(flashScreenToggle == 1)
			{
				flash_cycle_counter++;
				if(flash_cycle_counter > 0 && flash_cycle_counter <= 60)
				{
					Vector2 scale = new Vector2(0.07f*flash_cycle_counter,0.07f*flash_cycle_counter);
					
					spriteBatch.Begin(SpriteBlendMode.AlphaBlend);
					
					spriteBatch.Draw(circlePulse.sprite,
							circlePulse.position,
							null,
							Color.White,
							0.0f,
							circlePulse.center,
							scale,
							SpriteEffects.None,
							0f);
					spriteBatch.End();
			
				}
				else
				{
					flash_cycle_counter = 0;
					flashScreenToggle = 0;
				}
			}
		}
		
		/// <summary>
		/// Switches pulses and flashes at fixed seconds of each in-game song, chosen by the current
		/// cue's name; title, ending and stage-clear cues match none. A test on time_counter alone
		/// holds for the whole second, so it fires on each frame of that second; a flash started on
		/// the first frame runs 60 frames and ends as the next second starts. Tests that also bound
		/// cycle_counter start part-way into the second.
		/// </summary>
		public void music_timer()
		{
			
			if(engineSound.Name == "ingame_in-the-big-house-full_22")
			{
				
				// In this song the block pulse runs from second 28 to 112 and from 147 to 233,
				// with flashes at each switch.
				if(time_counter == 28)
				{
					puzzle_pulse = 1;
					flashScreenToggle = 1;
				}
				
				if(time_counter == 112)
				{
					puzzle_pulse = 0;
					flashScreenToggle = 1;
				}
				
				if(time_counter == 147)
				{
					puzzle_pulse = 1;
					flashScreenToggle = 1;
				}
				
				if(time_counter == 233)
				{
					puzzle_pulse = 0;
					flashScreenToggle = 1;
				}
				
				if(time_counter == 14)
				{
					board_pulse = 1;
				}
					
				if(time_counter == 25)
				{
					board_pulse = 0;
				}
				
				if(time_counter == 28)
				{
					board_pulse = 1;
				}
				
				if(time_counter == 114)
				{
					board_pulse = 0;
				}
				if(time_counter == 133)
				{
					board_pulse = 1;
				}
				if(time_counter == 144)
				{
					board_pulse = 0;
				}
				if(time_counter == 147)
				{
					board_pulse = 1;
				}
				if(time_counter == 233)
				{
					board_pulse = 0;
				}
				
				if(time_counter == 57)
				{
					flashScreenToggle = 1;
				}
				if(time_counter == 64)
				{
					flashScreenToggle = 1;
				}
				if(time_counter == 71)
				{
					flashScreenToggle = 1;
				}
				if(time_counter == 75)
				{
					flashScreenToggle = 1;
				}
				if(time_counter == 78)
				{
					flashScreenToggle = 1;
				}
				
			}
			
			if(engineSound.Name == "ingame-party-party-party-full_22")
			{
				// Block pulse turns on at 14, 41, 91 and 111 and off at 34, 61, 104 and 131. The
				// frame glow turns on at 78 and stays on until the sublevel ends.
				if(time_counter == 14)
				{
					puzzle_pulse = 1;
					flashScreenToggle = 1;
				}
				if(time_counter == 34)
				{
					puzzle_pulse = 0;
					flashScreenToggle = 1;
				}
				if(time_counter == 41)
				{
					puzzle_pulse = 1;
					flashScreenToggle = 1;
				}
				if(time_counter == 61)
				{
					puzzle_pulse = 0;
					flashScreenToggle = 1;
				}
				if(time_counter == 91)
				{
					puzzle_pulse = 1;
					flashScreenToggle = 1;
				}
				if(time_counter == 104)
				{
					puzzle_pulse = 0;
					flashScreenToggle = 1;
				}
				if(time_counter == 111)
				{
					puzzle_pulse = 1;
					flashScreenToggle = 1;
				}
				if(time_counter == 131)
				{
					puzzle_pulse = 0;
					flashScreenToggle = 1;
				}
				
				if(time_counter == 11)
				{
					board_pulse = 1;
				}
				if(time_counter == 34)
				{
					board_pulse = 0;
				}
				if(time_counter == 41)
				{
					board_pulse = 1;
				}
				if(time_counter == 61)
				{
					board_pulse = 0;
				}
				if(time_counter == 78)
				{
					board_pulse = 1;
				}
				
				if(time_counter == 68)
				{
					flashScreenToggle = 1;
				}
				if(time_counter == 77 && cycle_counter >= 25)
				{
					flashScreenToggle = 1;
				}
			}
			
			if(engineSound.Name == "ingame_no-time-to-lose_22")
			{
				// time_counter is 0 during a sublevel's first second, so here the frame glow
				// starts at once.
				if(time_counter == 11)
				{
					puzzle_pulse = 1;
					flashScreenToggle = 1;
				}
				if(time_counter == 34)
				{
					puzzle_pulse = 0;
					flashScreenToggle = 1;
				}
				if(time_counter == 105)
				{
					puzzle_pulse = 1;
					flashScreenToggle = 1;
				}
				if(time_counter == 135)
				{
					puzzle_pulse = 0;
					flashScreenToggle = 1;
				}
				if(time_counter == 0)
				{
					board_pulse = 1;
				}
				if(time_counter == 56)
				{
					board_pulse = 0;
				}
				if(time_counter == 68)
				{
					board_pulse = 1;
				}
				if(time_counter == 94)
				{
					board_pulse = 0;
				}
				if(time_counter == 105)
				{
					board_pulse = 1;
				}
				if(time_counter == 135)
				{
					board_pulse = 0;
				}
				if(time_counter == 21)
				{
					flashScreenToggle = 1;
				}
				if(time_counter == 43 && cycle_counter >= 24)
				{
					flashScreenToggle = 1;
				}
				if(time_counter == 55 && cycle_counter >= 24)
				{
					flashScreenToggle = 1;
				}
				if(time_counter == 68)
				{
					flashScreenToggle = 1;
				}
				if(time_counter == 81)
				{
					flashScreenToggle = 1;
				}
				if(time_counter == 82 && cycle_counter >= 39)
				{
					flashScreenToggle = 1;
				}
				if(time_counter == 84 && cycle_counter >= 24)
				{
					flashScreenToggle = 1;
				}
				if(time_counter == 87 && cycle_counter >= 24)
				{
					flashScreenToggle = 1;
				}
				if(time_counter == 89)
				{
					flashScreenToggle = 1;
				}
				if(time_counter == 90 && cycle_counter >= 24)
				{
					flashScreenToggle = 1;
				}
				if(time_counter == 94)
				{
					flashScreenToggle = 1;
				}
			}
			
			if(engineSound.Name == "ingame_in-hot-house-full_22")
			{
				if(time_counter == 15)
				{
					puzzle_pulse = 1;
					flashScreenToggle = 1;
				}
				if(time_counter == 76)
				{
					puzzle_pulse = 0;
					flashScreenToggle = 1;
				}
				if(time_counter == 107)
				{
					puzzle_pulse = 1;
					flashScreenToggle = 1;
				}
				if(time_counter == 167)
				{
					puzzle_pulse = 0;
					flashScreenToggle = 1;
				}
				if(time_counter == 14)
				{
					board_pulse = 1;
				}
				if(time_counter == 76)
				{
					board_pulse = 0;
				}
				if(time_counter == 84)
				{
					board_pulse = 1;
				}
				if(time_counter == 91)
				{
					board_pulse = 0;
				}
				if(time_counter == 105)
				{
					board_pulse = 1;
				}
				if(time_counter == 167)
				{
					board_pulse = 0;
				}
				if(time_counter == 175)
				{
					board_pulse = 1;
				}
				if(time_counter == 183)
				{
					board_pulse = 0;
				}
				
				if(time_counter == 31)
				{
					flashScreenToggle = 1;
				}
				if(time_counter == 46)
				{
					flashScreenToggle = 1;
				}
				if(time_counter == 53)
				{
					flashScreenToggle = 1;
				}
				if(time_counter == 60)
				{
					flashScreenToggle = 1;
				}
				if(time_counter == 68)
				{
					flashScreenToggle = 1;
				}
			}
			
			if(engineSound.Name == "ingame_failure-is-not-an-option-full_16")
			{
				// The block pulse starts half-way through second 22.
				if(time_counter == 22 && cycle_counter > 30)
				{
					puzzle_pulse = 1;
					flashScreenToggle = 1;
				}
				if(time_counter == 55)
				{
					puzzle_pulse = 0;
					flashScreenToggle = 1;
				}
				if(time_counter == 109)
				{
					puzzle_pulse = 1;
					flashScreenToggle = 1;
				}
				if(time_counter == 175)
				{
					puzzle_pulse = 0;
					flashScreenToggle = 1;
				}
				if(time_counter == 1)
				{
					board_pulse = 1;
				}
				if(time_counter == 175)
				{
					board_pulse = 0;
				}
				
				
				if(time_counter == 33)
				{
					flashScreenToggle = 1;
				}
				if(time_counter == 44)
				{
					flashScreenToggle = 1;
				}
				if(time_counter == 58)
				{
					flashScreenToggle = 1;
				}
				if(time_counter == 60)
				{
					flashScreenToggle = 1;
				}
				if(time_counter == 63)
				{
					flashScreenToggle = 1;
				}
				if(time_counter == 66)
				{
					flashScreenToggle = 1;
				}
				if(time_counter == 71)
				{
					flashScreenToggle = 1;
				}
				if(time_counter == 77)
				{
					flashScreenToggle = 1;
				}
				
			}
			
		}
		
		/// <summary>
		/// Sets difficulty and art for the current level and sublevel. linesTillBomb is set only at
		/// sublevel 1 (and at level 6, sublevel 7); maxRandomPieces and addNewLineTimer are set for
		/// every sublevel; then the level's frame, background and nextlevel. Levels outside 1 to 6
		/// change nothing. Level 3, sublevel 4 gives colours 1 to 3 and a row every 5 seconds.
		/// </summary>
		public void load_level_data()
		{
			
			if(level == 1)
			{
				if(level == 1 && sublevel == 1)
				{
					linesTillBomb = 7;
				}
				
			
				maxRandomPieces = 3;
				addNewLineTimer = 6;
				
				if(sublevel >= 5)
				{
					maxRandomPieces = 4;
					addNewLineTimer = 7;
				}
				
			}
			if(level == 2)
			{
				if(level == 2 && sublevel == 1)
				{
					linesTillBomb = 10;
				}
				
				maxRandomPieces = 3;
				addNewLineTimer = 5;
				
				if(sublevel >= 5)
				{
					maxRandomPieces = 4;
					addNewLineTimer = 6;
				}
			}
			if(level == 3)
			{
				if(level == 3 && sublevel == 1)
				{
					linesTillBomb = 12;
				}
				
				maxRandomPieces = 3;
				addNewLineTimer = 5;
				
				if(sublevel >= 3)
				{
					maxRandomPieces = 4;
					addNewLineTimer = 5;
				}
			}
			if(level == 4)
			{
				if(level == 4 && sublevel == 1)
				{
					linesTillBomb = 15;
				}
				
				maxRandomPieces = 4;
				addNewLineTimer = 5;
				
				if(sublevel >= 5)
				{
					maxRandomPieces = 4;
					addNewLineTimer = 4;
				}
			}
			if(level == 5)
			{
				if(level == 5 && sublevel == 1)
				{
					linesTillBomb = 20;
				}
				
				maxRandomPieces = 4;
				addNewLineTimer = 5;
				
				if(sublevel >= 5)
				{
					maxRandomPieces = 5;
					addNewLineTimer = 7;
				}
			}
			if(level == 6)
			{
				if(level == 6 && sublevel == 1)
				{
					linesTillBomb = 23;
				}
				
				maxRandomPieces = 4;
				addNewLineTimer = 5;
				
				if(sublevel >= 5)
				{
					maxRandomPieces = 5;
					addNewLineTimer = 4;
				}
				
				// Level 6, sublevel 7 uses only colours 1 and 2, adds a row every second and
				// places bombs when the row count reaches 30.
				if(sublevel == 7)
				{
					linesTillBomb = 30;
					maxRandomPieces = 3;
					addNewLineTimer = 1;
				}
			}
			
			// Frames repeat every three levels, each level has its own background, and nextlevel
			// is level + 1 for the stats-screen preview.
			if(level == 1)
			{
				nextlevel = 2;
				//LOAD UP THIS BACKGROUND
				puzzleFrame = new GameObject(Content.Load<Texture2D>("Sprites\\board_frame1-3"));
				puzzleFrame.position.X = 400;
				puzzleFrame.position.Y = 300;
			
				bkg1Texture = Content.Load<Texture2D>("Sprites\\bkg_screen1-1");
			}
			
			if(level == 2)
			{
				nextlevel = 3;
				//LOAD UP THIS BACKGROUND
				puzzleFrame = new GameObject(Content.Load<Texture2D>("Sprites\\board_frame2-1"));
				puzzleFrame.position.X = 400;
				puzzleFrame.position.Y = 300;
				
				bkg1Texture = Content.Load<Texture2D>("Sprites\\bkg_screen2-1");
			}
			
			if(level == 3)
			{
				nextlevel = 4;
				//LOAD UP THIS BACKGROUND
				puzzleFrame = new GameObject(Content.Load<Texture2D>("Sprites\\board_frame3-1"));
				puzzleFrame.position.X = 400;
				puzzleFrame.position.Y = 300;
			
				bkg1Texture = Content.Load<Texture2D>("Sprites\\bkg_screen3-1");
			}
			
			if(level == 4)
			{
				nextlevel = 5;
				//LOAD UP THIS BACKGROUND
				puzzleFrame = new GameObject(Content.Load<Texture2D>("Sprites\\board_frame1-3"));
				puzzleFrame.position.X = 400;
				puzzleFrame.position.Y = 300;
				
				bkg1Texture = Content.Load<Texture2D>("Sprites\\bkg_screen4-1");
			}
			
			if(level == 5)
			{
				nextlevel = 6;
				//LOAD UP THIS BACKGROUND
				puzzleFrame = new GameObject(Content.Load<Texture2D>("Sprites\\board_frame2-1"));
				puzzleFrame.position.X = 400;
				puzzleFrame.position.Y = 300;
				
				bkg1Texture = Content.Load<Texture2D>("Sprites\\bkg_screen5-1");
			}
			
			if(level == 6)
			{
				nextlevel = 7;
				//LOAD UP THIS BACKGROUND
				puzzleFrame = new GameObject(Content.Load<Texture2D>("Sprites\\board_frame3-1"));
				puzzleFrame.position.X = 400;
				puzzleFrame.position.Y = 300;
				
				bkg1Texture = Content.Load<Texture2D>("Sprites\\bkg_screen6-1");
			}
		}
    }
}
