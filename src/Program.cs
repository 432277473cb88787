namespace PuzzleDeFusionXbox360
{
	/// <summary>
	/// The start: joins the game with the stand-in pad (stubs/VirtualPad.cs) and runs it.
	/// </summary>
	public static class Program
	{
		/// <summary>The game as the start runs it: Game1 with the stand-in pad.</summary>
		public static Game1 CreateGame()
		{
			Game1 game = new Game1();
			game.Components.Add(new VirtualPad(game));
			// Game1 draws in Update, so every catch-up update draws a whole frame more. On a slow
			// software renderer that runs the game at two frames a second, reading the pad twice a
			// second; one update a frame keeps it answering.
			game.MaxElapsedTime = game.TargetElapsedTime;
			return game;
		}

		static void Main(string[] args)
		{
			using (Game1 game = CreateGame())
			{
				game.Run();
			}
		}
	}
}
