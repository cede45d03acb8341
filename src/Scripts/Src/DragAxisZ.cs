	/*
	 * Axis handle limited to world z. Pressing and releasing it report its step to GridManager,
	 * and each drag frame moves it to the cursor's z at the handle's own screen depth before
	 * reporting again.
	 */
	using UnityEngine;

	public class DragAxisZ : DragAxis
	{
	    void OnMouseDrag()
	    {
	        Vector3 screenPoint = Camera.main.WorldToScreenPoint(transform.position);
	        Vector3 offset = transform.position - Camera.main.ScreenToWorldPoint(new Vector3(Input.mousePosition.x, Input.mousePosition.y, screenPoint.z));
	        transform.position = transform.position - new Vector3(0, 0, offset.z);

	        GridManager.instance.HandleDragZ(step);
	    }

	    void OnMouseDown()
	    {
	        GridManager.instance.HandleAxisZ(step, true);
	        MouseDownColour();
	    }

	    void OnMouseUp()
	    {
	        GridManager.instance.HandleAxisZ(step, false);
	        MouseUpColour();
	    }
	}
