// Stand-in for the Unity engine's immediate-mode GUI (not the engine or its renderer). The host's
// output shows a label's text when it first appears on screen, not again each frame it is drawn;
// labels that appear in the same frame are shown from the top of the screen down.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class GUIStyle
    {
        public bool richText;
        public int fontSize;
    }

    public class GUISkin
    {
        public GUIStyle label = new();
    }

    public static class GUI
    {
        private static HashSet<string> _onScreen = new(), _drawn = new();
        private static readonly List<(float y, string text)> Appeared = new();

        public static GUISkin skin { get; } = new();

        public static Color color { get; set; } = new(1, 1, 1);

        /// <summary>The labels' texts drawn in the last frame: what the screen shows.</summary>
        public static IReadOnlyCollection<string> OnScreen => _onScreen;

        public static void Box(Rect position, string text)
        {
        }

        public static void Label(Rect position, string text, GUIStyle style)
        {
            if (_drawn.Add(text) && !_onScreen.Contains(text))
                Appeared.Add((position.y, text));
        }

        internal static void EndFrame()
        {
            foreach (var label in Appeared.OrderBy(l => l.y))
                System.Console.WriteLine("[Screen] " + label.text);
            Appeared.Clear();
            (_onScreen, _drawn) = (_drawn, _onScreen);
            _drawn.Clear();
        }
    }
}
