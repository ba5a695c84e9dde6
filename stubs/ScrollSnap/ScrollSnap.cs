// Replacement for the ScrollSnap UI component (outside code, not available), written from its callers:
// the pages are the content's active children, side by side one page width apart; a drag of more than
// a fifth of a page moves one page, a shorter one snaps back; the content eases toward the snapped page.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ScrollSnap : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
{
    public RectTransform content;
    public float snapSpeed = 10;
    public int CurrentIndex { get; private set; }
    float dragStart;
    bool dragging;
    Vector2 target;

    List<RectTransform> Pages
    {
        get
        {
            var pages = new List<RectTransform>();
            foreach (RectTransform page in content)
                if (page.gameObject.activeSelf)
                    pages.Add(page);
            return pages;
        }
    }

    float PageWidth
    {
        get
        {
            var pages = Pages;
            return pages.Count > 0 ? pages[0].sizeDelta.x : 1;
        }
    }

    public void Initiliaze()
    {
        SnapToIndex(CurrentIndex);
        content.anchoredPosition = target;
    }

    public void SnapToIndex(int index)
    {
        CurrentIndex = Mathf.Clamp(index, 0, Mathf.Max(Pages.Count - 1, 0));
        target = new Vector2(-CurrentIndex * PageWidth, content.anchoredPosition.y);
    }

    public void PushLayoutElement(LayoutElement element)
    {
        element.transform.SetParent(content, false);
        element.gameObject.SetActive(true);
        SnapToIndex(CurrentIndex);
    }

    public void PopLayoutElement()
    {
        var pages = Pages;
        if (pages.Count == 0)
            return;
        pages[pages.Count - 1].gameObject.SetActive(false);
        Destroy(pages[pages.Count - 1].gameObject);
        SnapToIndex(CurrentIndex);
    }

    public void OnBeginDrag(PointerEventData eventData)
    {
        dragging = true;
        dragStart = content.anchoredPosition.x;
    }

    public void OnDrag(PointerEventData eventData)
    {
        content.anchoredPosition += new Vector2(eventData.delta.x, 0);
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        dragging = false;
        float moved = content.anchoredPosition.x - dragStart;
        if (Mathf.Abs(moved) > PageWidth / 5)
            SnapToIndex(CurrentIndex + (moved < 0 ? 1 : -1));
        else
            SnapToIndex(CurrentIndex);
    }

    void Update()
    {
        if (!dragging)
            content.anchoredPosition = Vector3.Lerp(content.anchoredPosition, target, Time.deltaTime * snapSpeed);
    }
}
