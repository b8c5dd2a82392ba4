// Replacement for the UI kit: the base of sprites drawn from an image; it adds nothing to SpriteRoot here.

public class SpriteBase : SpriteRoot
{
}
