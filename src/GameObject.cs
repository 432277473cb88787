using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace PuzzleDeFusionXbox360
{
	/// <summary>
	/// A sprite on the screen: its texture, where it is, how far it is turned and the point it
	/// is drawn and turned around, which is the middle of the sprite.
	/// </summary>
	public class GameObject
	{
		public Texture2D sprite;
		public Vector2 position;
		public float rotation;
		public Vector2 center;

		public GameObject(Texture2D loadedTexture)
		{
			rotation = 0.0f;
			position = Vector2.Zero;
			sprite = loadedTexture;
			center = new Vector2(sprite.Width / 2, sprite.Height / 2);
		}
	}
}
