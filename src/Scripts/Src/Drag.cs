	/*
	 * Holds one selectable grid point in a 3D scene. It colours its renderer to show normal,
	 * hover, selected and locked states, and keeps attached 3D text labels placed beside it as it
	 * moves. Initialise must run first, because it fetches the renderer that every colour method
	 * uses and records the starting colour. normalColor is the colour each state change sets and
	 * MouseOutColour restores, so the blue hover colour never overwrites it. The grid indices x
	 * and y choose which side of the point each label sits on.
	 */
	using UnityEngine;
	using UnityEngine.UI;
	using System.Collections.Generic;

	public class Drag : MonoBehaviour
	{
	    protected Renderer meshRenderer;
	    /// <summary>
	    /// Static, so every Drag shares one value and the most recent Initialise call sets it for
	    /// all of them; Deselect returns to this colour.
	    /// </summary>
	    public static Color originalColor;

	    public Color normalColor;

	    public bool selected;

	    public int id;
	    public int x;
	    public int y;

	    public enum AnchorType
	    {
	        X,
	        Z,
	        None
	    }

	    /// <summary>
	    /// Parallel to anchorTypes: entry i of each list describes the same label, and AddTextMesh
	    /// adds to both together to keep them aligned.
	    /// </summary>
	    public List<TextMesh> textMeshes = new List<TextMesh>();
	    public List<AnchorType> anchorTypes = new List<AnchorType>();

	    public Transform ui2DParent;
	    public Transform ui3DParent;

	    public FloatingText valueText;

	    public void Initialise()
	    {
	        meshRenderer = GetComponent<Renderer>();

	        selected = false;

	        originalColor = normalColor = meshRenderer.material.color;
	    }

	    //Add a text mesh and the anchor it uses when positioned
	    public void AddTextMesh(TextMesh textMesh, AnchorType anchorType)
	    {
	        // A label that is already present is skipped, so the anchor type it was first added
	        // with stays in effect.
	        if (textMeshes.IndexOf(textMesh) == -1)
	        {
	            textMeshes.Add(textMesh);
	            anchorTypes.Add(anchorType);
	        }
	    }

	    //Call this when the drag point moves (e.g drag) to update the associated 3D text
	    public void UpdateTextMesh()
	    {
	        for (int i = 0; i < textMeshes.Count; i++)
	        {
	            Vector3 position = textMeshes[i].transform.position;

	            //Set the x/z position of the text mesh to exactly match the drag item
	            if (anchorTypes[i] == AnchorType.X)
	            {
	                // Example: a point at (5, 1, 10) with y == 0 puts the label at (5, 1, 8); any
	                // other y puts it at z 12.
	                position.x = transform.position.x;

	                if (y == 0)
	                {
	                    position.z = transform.position.z - 2.0f;
	                }
	                else
	                {
	                    position.z = transform.position.z + 2.0f;
	                }
	            }
	            else if (anchorTypes[i] == AnchorType.Z)
	            {
	                position.z = transform.position.z;

	                if (x == 0)
	                {
	                    position.x = transform.position.x - 2.0f;
	                }
	                else
	                {
	                    position.x = transform.position.x + 2.0f;
	                }
	            }

	            //Pinned to the y of the drag point
	            position.y = transform.position.y;

	            textMeshes[i].transform.position = position;
	        }
	    }

	    public void Select(bool isPointLocked)
	    {
	        selected = true;

	        // A locked point that is selected turns yellow with red text, while an unlocked one
	        // turns green with white text.
	        if (isPointLocked)
	        {
	            meshRenderer.material.color = normalColor = Color.yellow;
	            valueText.text.color = Color.red;
	        }
	        else
	        {
	            meshRenderer.material.color = normalColor = Color.green;
	            valueText.text.color = Color.white;
	        }
	    }

	    public void Deselect()
	    {
	        selected = false;

	        meshRenderer.material.color = normalColor = originalColor;

	        if (!GridFlags.labelAllPoints)
	        {
	            valueText.Hide();
	        }
	    }

	    public void Lock(bool isLocked)
	    {
	        if (isLocked)
	        {
	            if (!GridFlags.labelAllPoints)
	            {
	                valueText.Hide();
	            }

	            meshRenderer.material.color = normalColor = Color.red;
	            valueText.text.color = Color.red;
	        }
	        else
	        {
	            meshRenderer.material.color = normalColor = Color.green;
	            valueText.text.color = Color.white;
	        }
	    }

	    public void MouseOverColour()
	    {
	        meshRenderer.material.color = Color.blue;
	    }

	    public void MouseOutColour()
	    {
	        meshRenderer.material.color = normalColor;
	    }
	}
