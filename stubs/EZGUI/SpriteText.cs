// Replacement for the UI kit: a text label that holds its text and colour and measures it with a fixed character size.
using UnityEngine;

public class SpriteText : MonoBehaviour
{
    // Fixed metrics of this stand-in, in world units.
    private const float CharacterWidth = 0.01f;
    private const float LineHeight = 0.02f;

    public Color Color = Color.white;

    [SerializeField]
    private string text = "";

    public string Text
    {
        get { return text; }
        set { text = value; }
    }

    /// <summary>
    /// Width of the longest line.
    /// </summary>
    public float TotalWidth
    {
        get
        {
            int longest = 0;
            if (text != null)
            {
                foreach (string line in text.Split('\n'))
                {
                    if (line.Length > longest) longest = line.Length;
                }
            }
            return longest * CharacterWidth;
        }
    }

    /// <summary>
    /// Distance from one line to the next.
    /// </summary>
    public float LineSpan
    {
        get { return LineHeight; }
    }

    public int GetDisplayLineCount()
    {
        if (text == null) return 1;

        int lines = 1;
        foreach (char c in text)
        {
            if (c == '\n') lines++;
        }
        return lines;
    }
}
