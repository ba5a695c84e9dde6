/*
 * Forwards EventSystem begin-drag and end-drag callbacks to the OnDragBegin and OnDragEnd
 * UnityEvents, so drag reactions can be wired in the Inspector.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;

public class DragListener : MonoBehaviour, IBeginDragHandler, IEventSystemHandler, IEndDragHandler
{
    public UnityEvent OnDragBegin;
    public UnityEvent OnDragEnd;

    public void OnBeginDrag(PointerEventData eventData)
    {
        OnDragBegin?.Invoke();
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        OnDragEnd?.Invoke();
    }
}
