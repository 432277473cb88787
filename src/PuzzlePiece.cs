using Microsoft.Xna.Framework.Graphics;

namespace PuzzleDeFusionXbox360
{
	/// <summary>
	/// One cell of the board. piece is the cell's code: 0 empty, 1-4 colours, 5 bomb, 20 a shot
	/// and 21-29 line shapes. Only alive cells are drawn.
	/// </summary>
	public class PuzzlePiece : GameObject
	{
		public int piece;
		public bool alive;

		public PuzzlePiece(Texture2D loadedTexture)
			: base(loadedTexture)
		{
			piece = 0;
			alive = true;
		}
	}
}
