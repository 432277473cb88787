// Stand-in for an XNA 3.1 member that MonoGame lacks: SpriteBlendMode and
// SpriteBatch.Begin(SpriteBlendMode). XNA 4 and MonoGame name the blending with a BlendState.
namespace Microsoft.Xna.Framework.Graphics
{
	public enum SpriteBlendMode
	{
		AlphaBlend,
		Additive
	}

	public static class SpriteBatchBlendModeExtensions
	{
		/// <summary>Begins a deferred batch that blends as the given mode says.</summary>
		public static void Begin(this SpriteBatch spriteBatch, SpriteBlendMode blendMode)
		{
			BlendState blendState = BlendState.AlphaBlend;
			if(blendMode == SpriteBlendMode.Additive)
			{
				blendState = BlendState.Additive;
			}
			spriteBatch.Begin(SpriteSortMode.Deferred, blendState);
		}
	}
}
