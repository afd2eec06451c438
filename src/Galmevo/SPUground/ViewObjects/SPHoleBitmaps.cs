using Galmevo.EVLibrary;

namespace Galmevo.SPUground.ViewObjects
{
	// Hole-symbol textures of a view (the textures themselves come with the drawing of holes).
	public class SPHoleBitmaps : ITextureProvider
	{
		public SPHoleBitmaps(EVOpenGLControl control) { }
	}
}
