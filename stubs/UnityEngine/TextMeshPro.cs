// Stand-in for TextMesh Pro and the engine's event system (not the text renderer): a text
// component, an input field, and the link under a point. Text is laid out on a plain grid of
// fixed-size character cells from the top left, one line per '\n'; rich-text tags take no cell.
using System.Collections.Generic;
using UnityEngine;

namespace UnityEngine.EventSystems
{
    public interface IPointerClickHandler
    {
        void OnPointerClick(PointerEventData eventData);
    }

    public class PointerEventData
    {
        public Vector2 position;
    }
}

namespace TMPro
{
    public class TMP_Text : MonoBehaviour
    {
        public string text = "";

        public TMP_TextInfo textInfo
        {
            get
            {
                var links = new List<TMP_LinkInfo>();
                bool inLink = false;
                int line = 0, column = 0;
                for (int i = 0; i < text.Length; i++)
                {
                    int tagEnd = text.IndexOf('>', i);
                    if (text[i] == '<' && tagEnd > i)
                    {
                        string tag = text.Substring(i + 1, tagEnd - i - 1);
                        if (tag.StartsWith("link="))
                            links.Add(new TMP_LinkInfo { id = tag.Substring(5).Trim('"') });
                        inLink = tag.StartsWith("link=") || inLink && tag != "/link";
                        i = tagEnd;
                    }
                    else if (text[i] == '\n')
                        (line, column) = (line + 1, 0);
                    else
                    {
                        if (inLink)
                            links[^1].cells.Add((line, column));
                        column++;
                    }
                }
                return new TMP_TextInfo { linkInfo = links.ToArray() };
            }
        }
    }

    public class TMP_InputField : MonoBehaviour
    {
        public string text = "";
    }

    public class TMP_TextInfo
    {
        public TMP_LinkInfo[] linkInfo;
    }

    public class TMP_LinkInfo
    {
        internal string id;
        internal readonly List<(int line, int column)> cells = new();

        public string GetLinkID() => id;
    }

    public static class TMP_TextUtilities
    {
        public const float CharacterWidth = 10, LineHeight = 20;

        public static int FindIntersectingLink(TMP_Text text, Vector3 position, Camera camera)
        {
            var cell = ((int)(position.y / LineHeight), (int)(position.x / CharacterWidth));
            return System.Array.FindIndex(text.textInfo.linkInfo, link => link.cells.Contains(cell));
        }
    }
}
