	/*
	 * Axis handle limited to world x. Pressing and releasing it report its step to GridManager,
	 * and each drag frame moves it to the cursor's x at the handle's own screen depth before
	 * reporting again.
	 */
	using UnityEngine;

	public class DragAxisX : DragAxis
	{
	    void OnMouseDrag()
	    {
	        Vector3 screenPoint = Camera.main.WorldToScreenPoint(transform.position);
	        Vector3 offset = transform.position - Camera.main.ScreenToWorldPoint(new Vector3(Input.mousePosition.x, Input.mousePosition.y, screenPoint.z));
	        transform.position = transform.position - new Vector3(offset.x, 0, 0);

	        GridManager.instance.HandleDragX(step);
	    }

	    void OnMouseDown()
	    {
	        GridManager.instance.HandleAxisX(step, true);
	        MouseDownColour();
	    }

	    void OnMouseUp()
	    {
	        GridManager.instance.HandleAxisX(step, false);
	        MouseUpColour();
	    }
	}
