// Stand-in for an XNA 3.1 member that MonoGame lacks: Color.TransparentWhite, white with alpha 0.
namespace Microsoft.Xna.Framework
{
	public static class ColorTransparentWhiteExtension
	{
		extension(Color)
		{
			public static Color TransparentWhite => new Color(255, 255, 255, 0);
		}
	}
}
