/*
 * Drags the window with the pointer, reapplying the offset recorded at drag start so the grabbed
 * point stays under the cursor.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class GUIMoveableWindow : GUIWindow, IBeginDragHandler, IDragHandler
{
    Vector2 _dragOffset;

    public void OnBeginDrag(PointerEventData eventData)
    {
        _dragOffset = (Vector2)transform.position - eventData.position;
    }

    public void OnDrag(PointerEventData eventData)
    {
        transform.position = eventData.position + _dragOffset;
    }
}
