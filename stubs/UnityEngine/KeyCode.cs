// Stand-in for the Unity engine: KeyCode, the keys that the scripts read.
namespace UnityEngine
{
    public enum KeyCode
    {
        Tab = 9,
        Return = 13,
        Escape = 27,
        Space = 32,
        Alpha0 = 48,
        Alpha1 = 49,
        Alpha2 = 50,
        A = 97,
        B = 98,
        C = 99,
        F = 102,
        H = 104,
        I = 105,
        J = 106,
        L = 108,
        M = 109,
        R = 114,
        S = 115,
        T = 116,
        V = 118,
        X = 120,
        /// <summary>
        /// Unity numbers these keys differently: Keypad0 is 256 and UpArrow 273 there.
        /// </summary>
        Keypad0 = 300,
        Keypad1 = 301,
        Keypad2 = 302,
        UpArrow = 303,
        DownArrow = 304,
        RightArrow = 305,
        LeftArrow = 306,
        Home = 307,
        End = 308,
        PageUp = 309,
        PageDown = 310
    }
}
