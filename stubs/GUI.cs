// Stand-in for the engine's immediate-mode GUI: nothing is drawn; each label and control of the
// frame is recorded in GUI.drawn for the host to print, and a control answers the host's click.
using System.Collections.Generic;

namespace UnityEngine
{
    public class GUI
    {
        public delegate void WindowFunction(int id);

        /// <summary>What this frame's OnGUI calls drew, in order.</summary>
        public static readonly List<string> drawn = new List<string>();
        /// <summary>Set by the host: the label of the control clicked, and the text typed, in the next frame.</summary>
        public static string click, typed;

        internal static bool Clicked(string text)
        {
            if (text != click) return false;
            click = null;
            return true;
        }

        public static void Label(Rect position, string text) { drawn.Add(text); }
        public static void DrawTexture(Rect position, Texture image) { drawn.Add("<" + image.name + ">"); }
        public static void DragWindow() { }
    }

    public sealed class GUILayoutOption { }

    public static class GUILayout
    {
        public static Rect Window(int id, Rect screenRect, GUI.WindowFunction func, string text)
        {
            GUI.drawn.Add("== " + text + " ==");
            func(id);
            return screenRect;
        }

        public static bool Button(string text, params GUILayoutOption[] options)
        {
            GUI.drawn.Add("[" + text + "]");
            return GUI.Clicked(text);
        }

        public static bool Toggle(bool value, string text, params GUILayoutOption[] options)
        {
            value ^= GUI.Clicked(text);
            GUI.drawn.Add((value ? "[x] " : "[ ] ") + text);
            return value;
        }

        public static void Label(string text, params GUILayoutOption[] options) { GUI.drawn.Add(text); }

        public static string TextField(string text, params GUILayoutOption[] options)
        {
            if (null != GUI.typed) text = GUI.typed;
            GUI.typed = null;
            GUI.drawn.Add("{" + text + "}");
            return text;
        }

        public static GUILayoutOption Width(float width) { return new GUILayoutOption(); }
        public static GUILayoutOption Height(float height) { return new GUILayoutOption(); }
        public static void BeginHorizontal(params GUILayoutOption[] options) { }
        public static void EndHorizontal() { }
    }
}
