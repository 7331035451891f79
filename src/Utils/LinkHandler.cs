using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;

namespace AppearancePlus.Utils {
    /// <summary>
    /// Sits on the chat text and opens the link the player clicks.
    /// </summary>
    public class LinkHandler : MonoBehaviour, IPointerClickHandler {
        public void OnPointerClick(PointerEventData eventData) {
            TMP_Text text = GetComponent<TMP_Text>();
            int linkIndex = TMP_TextUtilities.FindIntersectingLink(text, eventData.position, null);
            if (linkIndex == -1) {
                return;
            }
            Application.OpenURL(text.textInfo.linkInfo[linkIndex].GetLinkID());
        }
    }
}
