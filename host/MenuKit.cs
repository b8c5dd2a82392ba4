using UnityEngine;

namespace VietnamHost
{
    /// <summary>
    /// Small layout helpers for the menu scenes: groups, labels and controls that call a method
    /// of a scene script when tapped (what a scene's button would be wired to).
    /// </summary>
    internal static class MenuKit
    {
        public static GameObject Group(GameObject parent, string name)
        {
            return Scenes.Child(parent.transform, name);
        }

        public static T Add<T>(GameObject parent, string name) where T : Component
        {
            return Scenes.Child<T>(parent.transform, name);
        }

        public static SpriteText Label(GameObject parent, string name, string text)
        {
            SpriteText label = Add<SpriteText>(parent, name);
            label.Text = text;
            return label;
        }

        /// <summary>A control of type T labelled with text; a tap calls method on target (none if null).</summary>
        public static T Control<T>(GameObject parent, string name, string text, MonoBehaviour target, string method) where T : AutoSpriteControlBase
        {
            T control = Add<T>(parent, name);
            if (text != null)
                Label(control.gameObject, "Label", text);
            if (target != null)
            {
                control.scriptWithMethodToInvoke = target;
                control.methodToInvoke = method;
            }
            return control;
        }

        public static UIButton Button(GameObject parent, string name, string text, MonoBehaviour target, string method)
        {
            return Control<UIButton>(parent, name, text, target, method);
        }

        public static Transform Point(GameObject parent, string name, float x, float y)
        {
            Transform point = Group(parent, name).transform;
            point.position = new Vector3(x, y, 0);
            return point;
        }
    }
}
