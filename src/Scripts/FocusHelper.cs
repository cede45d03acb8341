/*
 * Raises onFocus when the pointer is pressed on this UI object; Clear drops every subscriber by
 * replacing the event with an empty delegate.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class FocusHelper : MonoBehaviour, IPointerDownHandler
{ 
    public event System.Action onFocus = delegate { };

    public void OnPointerDown(PointerEventData eventData)
    {
        if(onFocus!=null)
        {
            onFocus();
        }
    }

    public void Clear()
    {
        onFocus = delegate { };
    }
}
