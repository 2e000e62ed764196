/*
 * Lets a UI panel be dragged with the pointer and stores where it was dropped in the plugin's
 * UIAnchor setting, restoring that position when the component starts.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace BetterProgression
{
    public class DragControl : MonoBehaviour, IDragHandler, IEndDragHandler
    {
        [SerializeField] private RectTransform dragRectTransform;
        private void Start()
        {
            dragRectTransform = GetComponent<RectTransform>();
            dragRectTransform.anchoredPosition = BetterProgressionPlugin.UIAnchor.Value;
        }
        public void OnDrag(PointerEventData eventData)
        {
            dragRectTransform.anchoredPosition += eventData.delta;
        }
        public void OnEndDrag(PointerEventData eventData)
        {
            // Saving only when the drag ends writes the setting once per drag instead of on every
            // pointer move.
            BetterProgressionPlugin.UIAnchor.Value = dragRectTransform.anchoredPosition;
        }
    }
}
