	/*
	 * Base behaviour for an axis handle that turns green while pressed, blue on hover and white
	 * otherwise. The selected flag, set by MouseDownColour and cleared by MouseUpColour, keeps the
	 * handle green through Unity's hover and exit callbacks during a drag. Initialise must run
	 * before any of these, since it fetches the renderer.
	 */
	using UnityEngine;

	public class DragAxis : MonoBehaviour
	{
	    private bool selected;

	    protected Renderer meshRenderer;
	    public static Color originalColor;

	    public int step;

	    public void Initialise()
	    {
	        meshRenderer = GetComponent<Renderer>();

	        meshRenderer.material.color = originalColor = Color.white;
	    }

	    public void MouseDownColour()
	    {
	        selected = true;

	        meshRenderer.material.color = Color.green;
	    }

	    public void MouseUpColour()
	    {
	        selected = false;

	        meshRenderer.material.color = originalColor;
	    }

	    void OnMouseOver()
	    {
	        if (selected)
	        {
	            meshRenderer.material.color = Color.green;
	        }
	        else
	        {
	            meshRenderer.material.color = Color.blue;
	        }
	    }

	    void OnMouseExit()
	    {
	        if (selected)
	        {
	            meshRenderer.material.color = Color.green;
	        }
	        else
	        {
	            meshRenderer.material.color = originalColor;
	        }
	    }
	}
