// Replacement for the UI kit: the base of every sprite; it holds a tint colour and draws nothing.
using UnityEngine;

public class SpriteRoot : MonoBehaviour
{
    public Color Color = Color.white;
}
