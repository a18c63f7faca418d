// Stand-in for the UI Extensions HorizontalScrollSnap: a paged carousel whose pages are the children of its content.
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI.Extensions
{
    public class HorizontalScrollSnap : MonoBehaviour
    {
        public Transform content;
        public float pageWidth = 934;
        public float dragThreshold = 50;
        public UnityEvent<int> OnSelectionPageChangedEvent = new UnityEvent<int>();
        int page;
        float drag;

        public int CurrentScreen() { return page; }

        // Lays the pages side by side and shows the current one again.
        public void SetContentSpread()
        {
            for (int i = 0; i < content.childCount; i++) content.GetChild(i).localPosition = new Vector3(i * pageWidth, 0, 0);
            GoToScreen(page);
        }

        public void GoToScreen(int screenIndex)
        {
            page = Mathf.Clamp(screenIndex, 0, Mathf.Max(content.childCount - 1, 0));
            content.localPosition = new Vector3(-page * pageWidth, content.localPosition.y, content.localPosition.z);
            OnSelectionPageChangedEvent.Invoke(page);
        }

        public void OnBeginDrag(PointerEventData eventData) { drag = 0; }
        public void OnDragVertical(PointerEventData eventData) { drag += eventData.delta.x; }

        // A drag left of more than dragThreshold goes to the next page, one right to the previous.
        public void OnEndDrag(PointerEventData eventData)
        {
            if (drag < -dragThreshold) GoToScreen(page + 1);
            else if (drag > dragThreshold) GoToScreen(page - 1);
            drag = 0;
        }
    }
}
