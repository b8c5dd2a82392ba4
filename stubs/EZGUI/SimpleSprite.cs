// Replacement for the UI kit: a single-image sprite that holds its size and UVs and draws nothing.
using UnityEngine;

public class SimpleSprite : SpriteBase
{
    // Fixed scale of this stand-in: one screen pixel is this many world units.
    private const float WorldUnitsPerPixel = 0.001f;

    [SerializeField]
    private float width;
    [SerializeField]
    private float height;
    [SerializeField]
    private Rect uvs = new Rect(0f, 0f, 1f, 1f);

    /// <summary>
    /// Size in screen pixels.
    /// </summary>
    public Vector2 PixelSize
    {
        get { return new Vector2(width / WorldUnitsPerPixel, height / WorldUnitsPerPixel); }
    }

    public void Start()
    {
        // Nothing to set up: the size and UVs are held as set, and nothing is drawn.
    }

    public void SetSize(float width, float height)
    {
        this.width = width;
        this.height = height;
    }

    public void SetUVs(Rect uvs)
    {
        this.uvs = uvs;
    }

    public Vector2 GetWorldUnitsForPixels(Vector2 pixels)
    {
        return new Vector2(pixels.x * WorldUnitsPerPixel, pixels.y * WorldUnitsPerPixel);
    }
}
