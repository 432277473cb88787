// Stand-in for XNA 3.1's Microsoft.Xna.Framework.GamerServices, which MonoGame lacks. The Xbox LIVE
// marketplace is a billing service that is not rebuilt here: this stand-in answers unpaid, so the
// game stays in trial mode. Only a test's own call sets IsTrialMode to false.
using System;

namespace Microsoft.Xna.Framework.GamerServices
{
	/// <summary>The component a game adds to use gamer services; here it does nothing.</summary>
	public class GamerServicesComponent : GameComponent
	{
		public GamerServicesComponent(Game game)
			: base(game)
		{
		}
	}

	public static class Guide
	{
		/// <summary>True: the game has not been bought.</summary>
		public static bool IsTrialMode { get; set; } = true;

		/// <summary>Buys nothing: there is no marketplace here.</summary>
		public static void ShowMarketplace(PlayerIndex player)
		{
			Console.WriteLine("The marketplace is not available here; the game stays in trial mode.");
		}
	}
}
