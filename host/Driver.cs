using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using UnityEngine;

namespace VietnamHost
{
    /// <summary>
    /// Plays the engine's part for a player at a keyboard: each typed command becomes what the
    /// engine would see (a scene button's method, a tap on a control, a click through Input, a key),
    /// then frames run until the game is idle.
    /// </summary>
    public static class Driver
    {
        public const int MaxFrames = 1800;

        public static void Start(string scene)
        {
            Scenes.RegisterAll();
            // The pointer rests mid-screen (not in a corner, where the game's camera pans) until a command moves it.
            Engine.SetMousePosition(new Vector3(Screen.width / 2f, Screen.height / 2f, 0));
            Application.LoadLevel(scene);
            RunUntilIdle();
        }

        /// <summary>Runs one command line; false when the game is to end.</summary>
        public static bool Execute(string line)
        {
            string[] words = line.Trim().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0)
                return true;
            string rest = words.Length > 1 ? line.Trim().Substring(words[0].Length).Trim() : "";
            try
            {
                switch (words[0].ToLowerInvariant())
                {
                    case "click": Click(rest); break;
                    case "press": Press(rest); break;
                    case "tap": Pointer(words, 0); break;
                    case "rclick": Pointer(words, 1); break;
                    case "move": Pointer(words, -1); break;
                    case "scroll": Scroll(float.Parse(words[1], CultureInfo.InvariantCulture)); break;
                    case "key": Key(KeyByName(words[1])); break;
                    case "type": TypeText(words[1], rest.Substring(words[1].Length).Trim()); break;
                    case "wait": Wait(float.Parse(words[1], CultureInfo.InvariantCulture)); break;
                    case "look": Console.Write(Look()); break;
                    case "quit": return false;
                    default: Console.WriteLine("Unknown command: " + words[0]); break;
                }
            }
            catch (HostException e)
            {
                Console.WriteLine(e.Message);
            }
            return !Engine.QuitRequested;
        }

        /// <summary>Runs frames until no scene load or coroutine is pending and nothing has moved for a while.</summary>
        public static void RunUntilIdle()
        {
            int quiet = 0;
            double before = Motion();
            for (int frame = 0; frame < MaxFrames && !Engine.QuitRequested; ++frame)
            {
                Engine.Step();
                double after = Motion();
                bool still = !Engine.SceneLoadPending && Engine.RunningCoroutines == 0 && after == before;
                before = after;
                quiet = still ? quiet + 1 : 0;
                if (quiet >= 10)
                    break;
            }
        }

        public static void Wait(float seconds)
        {
            int frames = Mathf.CeilToInt(seconds / Engine.FrameTime);
            for (int i = 0; i < frames && !Engine.QuitRequested; ++i)
                Engine.Step();
            RunUntilIdle();
        }

        /// <summary>click Type.Method: what a scene button does.</summary>
        public static void Click(string typeDotMethod)
        {
            int dot = typeDotMethod.LastIndexOf('.');
            if (dot < 0)
                throw new HostException("click takes Type.Method");
            string typeName = typeDotMethod.Substring(0, dot);
            string methodName = typeDotMethod.Substring(dot + 1);
            Component target = ActiveComponents<Component>().FirstOrDefault(c => c.GetType().Name == typeName || c.GetType().FullName == typeName);
            if (target == null)
                throw new HostException("No active " + typeName);
            MethodInfo method = null;
            for (Type t = target.GetType(); t != null && method == null; t = t.BaseType)
                method = t.GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
            if (method == null)
                throw new HostException(typeName + " has no method " + methodName);
            try
            {
                method.Invoke(target, null);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogError(e.InnerException);
            }
            RunUntilIdle();
        }

        /// <summary>press NAME: a tap on the active UI control of that name or label text.</summary>
        public static void Press(string name)
        {
            Component control = FindControl(name);
            if (control == null)
                throw new HostException("No active control " + name);
            if (control is AutoSpriteControlBase asControl)
                asControl.Tap();
            else
                ((UIListItemContainer)control).Tap();
            RunUntilIdle();
        }

        public static Component FindControl(string name)
        {
            List<Component> controls = ActiveComponents<AutoSpriteControlBase>().Cast<Component>()
                .Concat(ActiveComponents<UIListItemContainer>()).ToList();
            return controls.FirstOrDefault(c => c.gameObject.name == name)
                ?? controls.FirstOrDefault(c => Label(c) == name)
                ?? controls.FirstOrDefault(c => string.Equals(Label(c), name, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>tap X Y, tap NAME (button 0), rclick X Y, rclick NAME (button 1), move X Y, move NAME (no button).</summary>
        private static void Pointer(string[] words, int button)
        {
            Vector3 point;
            if (words.Length >= 3 && float.TryParse(words[1], NumberStyles.Float, CultureInfo.InvariantCulture, out float x))
                point = new Vector3(x, float.Parse(words[2], CultureInfo.InvariantCulture), 0);
            else if (words.Length >= 2)
                point = ScreenPointOf(string.Join(" ", words.Skip(1)));
            else
                point = Input.mousePosition;
            if (button < 0)
                MoveTo(point);
            else
                Click(point, button);
        }

        /// <summary>scroll AMOUNT: the mouse wheel turns by AMOUNT for a frame.</summary>
        public static void Scroll(float amount)
        {
            Engine.SetScroll(amount);
            Engine.Step();
            Engine.SetScroll(0f);
            RunUntilIdle();
        }

        public static Vector3 ScreenPointOf(string name)
        {
            GameObject target = Engine.AllGameObjects.FirstOrDefault(g => g.activeInHierarchy && g.name == name);
            if (target == null)
                throw new HostException("No active object " + name);
            return ScreenPointOf(target.transform.position);
        }

        public static Vector3 ScreenPointOf(Vector3 world)
        {
            Camera camera = Camera.main;
            if (camera == null)
                throw new HostException("No camera");
            Vector3 screen = camera.WorldToScreenPoint(world);
            return new Vector3(screen.x, screen.y, 0);
        }

        /// <summary>A click through Input: the pointer moves there, the button goes down for a frame, then up.</summary>
        public static void Click(Vector3 screenPoint, int button)
        {
            Engine.SetMousePosition(screenPoint);
            Engine.Step();
            Engine.SetMouseButton(button, true);
            Engine.Step();
            Engine.SetMouseButton(button, false);
            RunUntilIdle();
        }

        /// <summary>Moves the pointer without a click (hover).</summary>
        public static void MoveTo(Vector3 screenPoint)
        {
            Engine.SetMousePosition(screenPoint);
            RunUntilIdle();
        }

        private static KeyCode KeyByName(string name)
        {
            if (!Enum.GetNames(typeof(KeyCode)).Contains(name, StringComparer.OrdinalIgnoreCase))
                throw new HostException("Unknown key: " + name);
            return (KeyCode)Enum.Parse(typeof(KeyCode), name, true);
        }

        public static void Key(KeyCode key)
        {
            Engine.SetKey(key, true);
            Engine.Step();
            Engine.SetKey(key, false);
            RunUntilIdle();
        }

        /// <summary>type NAME TEXT: fill a text field and commit it (or set a slider to a value).</summary>
        public static void TypeText(string name, string text)
        {
            UITextField field = ActiveComponents<UITextField>().FirstOrDefault(f => f.gameObject.name == name);
            UISlider slider = ActiveComponents<UISlider>().FirstOrDefault(s => s.gameObject.name == name);
            if (field == null && slider != null)
            {
                // A slider takes a value from 0 to 1: it is dragged there and let go (a tap).
                if (!slider.controlIsEnabled)
                    throw new HostException(name + " is disabled");
                slider.Value = float.Parse(text, CultureInfo.InvariantCulture);
                slider.Tap();
                RunUntilIdle();
                return;
            }
            if (field == null)
                throw new HostException("No active text field " + name);
            field.Text = text;
            field.Commit();
            RunUntilIdle();
        }

        /// <summary>The screen as text: the active labels and controls.</summary>
        public static string Look()
        {
            StringBuilder screen = new StringBuilder();
            screen.AppendLine("Scene: " + Application.loadedLevelName);
            foreach (GameObject go in Engine.AllGameObjects.Where(g => g.activeInHierarchy).ToList())
            {
                Component control = (Component)go.GetComponent<AutoSpriteControlBase>() ?? go.GetComponent<UIListItemContainer>();
                if (control != null)
                {
                    bool enabled = control is AutoSpriteControlBase a ? a.controlIsEnabled : ((UIListItemContainer)control).controlIsEnabled;
                    string label = Label(control);
                    string state = control is UIStateToggleBtn toggle ? " state " + toggle.StateNum : "";
                    state += control is UISlider slider ? " value " + slider.Value.ToString("0.##", CultureInfo.InvariantCulture) : "";
                    state += control is UIProgressBar bar ? " value " + bar.Value.ToString("0.##", CultureInfo.InvariantCulture) : "";
                    state += control is UITextField textField ? " text \"" + textField.Text + "\"" : "";
                    screen.AppendLine("[" + go.name + "]" + (label != null && label != go.name ? " \"" + label + "\"" : "") + state + (enabled ? "" : " (disabled)"));
                }
                SpriteText text = go.GetComponent<SpriteText>();
                if (text != null && !string.IsNullOrEmpty(text.Text) && go.transform.parent?.GetComponent<AutoSpriteControlBase>() == null)
                    screen.AppendLine(go.name + ": " + text.Text.Replace("\n", " / "));
            }
            return screen.ToString();
        }

        private static string Label(Component control)
        {
            SpriteText text = control.GetComponent<SpriteText>() ?? control.GetComponentsInChildren<SpriteText>().FirstOrDefault();
            return text?.Text;
        }

        public static IEnumerable<T> ActiveComponents<T>() where T : class
        {
            foreach (GameObject root in Engine.AllGameObjects.Where(g => g.transform.parent == null && g.activeInHierarchy).ToList())
            {
                foreach (Component c in root.GetComponentsInChildren<Component>())
                {
                    if (c is T match && (!(c is Behaviour b) || b.enabled))
                        yield return match;
                }
            }
        }

        /// <summary>A sum over the positions of the active root objects and their children: changes when anything moves.</summary>
        private static double Motion()
        {
            double sum = 0;
            int i = 0;
            foreach (GameObject root in Engine.AllGameObjects)
            {
                if (root.transform.parent != null || !root.activeInHierarchy)
                    continue;
                sum += Weigh(root.transform.position, ++i);
                for (int c = 0; c < root.transform.childCount; ++c)
                {
                    Transform child = root.transform.GetChild(c);
                    if (child.gameObject.activeSelf)
                        sum += Weigh(child.position, ++i);
                }
            }
            return sum + i;
        }

        private static double Weigh(Vector3 p, int i)
        {
            return (p.x * 3.1 + p.y * 7.3 + p.z * 11.7) * (1 + (i % 13));
        }
    }

    public class HostException : Exception
    {
        public HostException(string message) : base(message) { }
    }
}
