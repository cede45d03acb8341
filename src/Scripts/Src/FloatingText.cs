	using System;
	using TMPro;
	using UnityEngine;

	//The value label of a grid point, kept over its point on the canvas
	public class FloatingText : MonoBehaviour
	{
	    public TextMeshProUGUI text;

	    [NonSerialized]
	    public Transform target;
	    [NonSerialized]
	    public bool is2D;

	    public void SetText(string value)
	    {
	        text.text = value;
	    }

	    public void Show()
	    {
	        gameObject.SetActive(true);
	    }

	    public void Hide()
	    {
	        gameObject.SetActive(false);
	    }

	    public void UpdatePosition(Camera camera)
	    {
	        transform.position = camera.WorldToScreenPoint(target.position);
	    }
	}
