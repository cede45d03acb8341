/*
 * Draws an editable height grid as a 3D mesh, with one draggable Drag handle per data point, axis
 * labels, and one black LineRenderer per column and per row. LoadGridData builds everything from
 * the raw step arrays and raw heights in GridData, and it must run before any other method that
 * indexes vertices, heightDrag or the line renderers. Each frame, Update moves a red marker to
 * track live x/z values, rebuilds the collider after an edit, and highlights the point under the
 * mouse ray. Mouse clicks mark a rectangle of points through firstPoints/lastPoints; SortHoverArea
 * expands it and ApplySelection merges it into the ascending selected list. Height edits and axis
 * edits change the raw arrays and then copy each change into the vertices, handles, lines and
 * labels, all indexed row-major as row*vx+column.
 */
using UnityEngine;
using System.Collections.Generic;
using GridUI;

public class GridRenderer3D : GridRenderer { 

	/// <summary>
	/// World-space extent of the grid along z. It starts at HeightConst and is enlarged in
	/// LoadGridData when adjacent steps would sit closer than MinGapConst.
	/// </summary>
	public float gridHeight;

	/// <summary>
	/// Raw z breakpoints, one per row. This is the same array instance as GridData.zStepArrayRaw,
	/// so edits from HandleDragZ and DoZStepCommand write through to the data.
	/// </summary>
	protected int[] zStepArray;
	/// <summary>
	/// Human-readable z values indexed by raw z value: the label for row i is
	/// zStepConvertedArray[zStepArray[i]], and GetZFromConverted returns an index into it.
	/// </summary>
	protected float[] zStepConvertedArray;

	[SerializeField]
	protected TextMesh xAxisLabel2;
	[SerializeField]
	protected TextMesh zAxisLabel2;

	[SerializeField]
	private float textOffset = 10f;
	[SerializeField]
	private float textOffset2 = 25f;
	[SerializeField]
	private float textScale = 0.008f;
	[SerializeField]
	private float textScale2 = 0.011f;

	/// <summary>
	/// Sphere handles, one per z row. They exist only while grid manipulation mode is on;
	/// SetGridManipMode creates and destroys them.
	/// </summary>
	public DragAxisZ[] gridHandlesZ ;

	/// <summary>
	/// Four vertex indices per grid cell, in the order base, base+1, base+vx, base+vx+1.
	/// GetNearestPoint and RayCastQuad address a cell's block by offset (column + row*(vx-1))*4.
	/// </summary>
	private int[] quads;
	private int[] triangles;

	public Mesh gridMesh;

	/// <summary>
	/// Mouse raycasts hit this collider, so it has to be rebuilt whenever vertex heights change, or
	/// picks land on the old surface.
	/// </summary>
	private MeshCollider mCollider;

	private Vector3[] vertices;

    private Renderer meshRenderer;

	/// <summary>
	/// Base z extent before any minimum-gap rescale; gridHeight is reset from it on every load.
	/// </summary>
	private float HeightConst = 80;

	/// <summary>
	/// Cleared by height edits and set again in Update after the collider has been given the new
	/// mesh.
	/// </summary>
	private bool collisionUpdated = true;

	/// <summary>
	/// gridMinZ/gridMaxZ are the world z of the first and last rows at load time.
	/// extremeMinZ/extremeMaxZ are the world z that the data's overall raw z minimum and maximum
	/// would map to, and they bound dragging of the outer rows.
	/// </summary>
	protected float gridMinZ;
	protected float gridMaxZ;
	protected float extremeMinZ;
	protected float extremeMaxZ;

	/// <summary>
	/// Vertex index highlighted by hover in the previous frame, so the next frame can clear it; -1
	/// means none.
	/// </summary>
	private int oldQuad = -1;

	/// <summary>
	/// xLineRenderers[i] traces column i through vy points and zLineRenderers[j] traces row j
	/// through vx points, each drawn 0.25 above the vertices.
	/// </summary>
	private LineRenderer[] xLineRenderers;
	private LineRenderer[] zLineRenderers;

	/// <summary>
	/// Corner vertex indices of the rectangle being selected; SortHoverArea takes the bounding box
	/// of both arrays together.
	/// </summary>
	private int[] firstPoints;
	private int[] lastPoints;

	/// <summary>
	/// Number of z rows; LoadGridData overwrites it from the data.
	/// </summary>
	public int vy = 20;

	/// <summary>
	/// Adds the mesh components once per renderer. The material uses a vertex colour shader so the
	/// colours array written by SetVertexColour is what shows on the surface.
	/// </summary>
	public override void Initialise () {

		base.Initialise ();
		gameObject.AddComponent<MeshFilter> ();
		gameObject.AddComponent<MeshRenderer> ();
	    mCollider = gameObject.AddComponent<MeshCollider>();

		meshRenderer = GetComponent<Renderer> ();
		Material newMat = new Material (Shader.Find ("Vertex Color Lit"));

		meshRenderer.material = newMat;

        // Starting with null keeps LoadGridData from destroying a mesh on the first load.
        gridMesh = null;


	}

	/// <summary>
	/// Handles the press and release of a rectangle selection. A press on the grid starts the
	/// rectangle with both corners on the nearest point, and Update stretches it each frame; a
	/// press that misses clears the selection.
	/// </summary>
	protected override void ActionMouseClick(ActionManager.ActionType actionType){
	    

	    if (actionType == ActionManager.ActionType.Down) {

	        int hit = RayCastNearestPoint();
	        if (hit > -1) {
	            int[] firstP = {hit};
	            dragSelect = true;
	            firstPoints = lastPoints = firstP;
	            SelectArray(firstP,SelectionType.Over);
	        } else {
	            DeselectAll();
	        }

        } else if (actionType == ActionManager.ActionType.Up) {

            // The release point becomes the final corner only if the ray still hits the grid;
            // otherwise the last corner Update recorded is kept.
            if (dragSelect){
                int hit = RayCastNearestPoint();
                if (hit > -1) {
                    lastPoints = new int[] {hit};
                }
                dragSelect = false;
                // Commits the rectangle, adding to or toggling the existing selection when shift
                // is held. oldQuad is reset so the next hover frame does not clear a highlight
                // from the finished drag.
                ApplySelection(SortHoverArea());
                oldQuad = -1;

            }
        }

	}

	/// <summary>
	/// Raises or lowers every unlocked selected point. Down applies one step at once, and Hold
	/// repeats it only after 0.3 s have built up in downCounter. A relative step is applied once
	/// per press, because every non-Down action returns early in that mode.
	/// </summary>
	protected override void AlterSelectionHeight(ActionManager.ActionType action,float amount, bool relativeBased) {

		if (GridManager.instance.dataLocked) {
			return;
		}
		if (action == ActionManager.ActionType.Up) {
			return;
		}
		if (relativeBased && action != ActionManager.ActionType.Down) {
			return;
		}
		if (action == ActionManager.ActionType.Down) {
			downCounter = 0;
		}
		if (action != ActionManager.ActionType.Up) {
			GridFlags.gridDataChanged = true;
			idleTimer = 0;
			collisionUpdated = false;
			int amountInt = 0;
			float amountFloat = amount;
			// An absolute step is measured against the whole raw range. With shift held it becomes
			// a rate of a quarter of the range per second; without shift, amount is a percentage
			// of the range.
			if (!relativeBased) {
				float valueRange = gridData.maxDataPointValueRaw - gridData.minDataPointValueRaw;

				if (Input.GetKey (KeyCode.LeftShift)) {

					amountFloat = ((amount > 0) ? 1 : -1) * valueRange * Time.deltaTime / 4f;

				} else {

					// Example: raw range 0..255 with amount 1 gives 2.55, which the int cast
					// truncates to 2; amount -1 gives -2.
					amountFloat = valueRange * amount / 100f;
				}
				// Steps smaller than one raw unit are forced to ±1, because the int cast would
				// otherwise turn them into 0 and the key would do nothing.
				if (0 < amountFloat && amountFloat < 1) {
					amountFloat = 1;
				} else if (0 > amountFloat && amountFloat > -1) {
					amountFloat = -1;
				}
				amountInt = (int)amountFloat;
			}

			for (int i = 0; i < selected.Count; i++) { 

				int index = selected[i];
				if (!locked [index]) {
					Drag drag = heightDrag [index];
					if (relativeBased) {
						// A relative step is a percentage of this point's own height above the
						// minimum. Example: height 150, minimum 50, amount 10 gives 10 raw units.
						amountFloat = ((heightValues [index] - gridData.minDataPointValueRaw) * amount / 100);
						amountInt = (int)amountFloat;
					}
					// downCounter starts at 0 on Down and grows by deltaTime on each Hold frame
					// (see the end of this method), so a held key waits 0.3 s before it repeats.
					if (action == ActionManager.ActionType.Down || downCounter > 0.3f) {
						heightValues [index] += amountInt;
					}
					// Keeps the value inside the raw range, which also keeps the later
					// dataPointHumanReadableArray lookup within that range.
					heightValues [index] = Mathf.Clamp (heightValues [index], gridData.minDataPointValueRaw, gridData.maxDataPointValueRaw);

					Vector3 newPos = drag.transform.position;
					// Maps the raw range onto world y from -10 to +10. Example: minimum 0, maximum
					// 200, value 50 gives 0.25*20-10 = -5.
					newPos.y = (float)(heightValues [index] - gridData.minDataPointValueRaw) / (gridData.maxDataPointValueRaw - gridData.minDataPointValueRaw) * 20f - 10;
					drag.transform.position = newPos;
					// The mesh vertex copies the handle's y, so the surface and the handle stay
					// together.
					vertices [index].y = drag.transform.position.y;
					SetVertexColour (index);

				    drag.UpdateTextMesh ();
				    drag.valueText.SetText (string.Format("{0}{1}",gridData.dataPointHumanReadableArray[heightValues[index]].ToString("0.##"),gridData.dataPointsValueLabel));

					// The column line and row line through this point each hold it at a known
					// slot: position drag.y on column drag.x, and position drag.x on row drag.y.
					Vector3 linePos = drag.transform.position;
					linePos.y += 0.25f;
					xLineRenderers[drag.x].SetPosition(drag.y,linePos);
					zLineRenderers[drag.y].SetPosition(drag.x,linePos);

					// Each edge label sits at the mean height of the two corner vertices on its
					// edge: 0 is the first corner, vx-1 ends row 0, (vy-1)*vx starts the last row,
					// vx*vy-1 is the last corner.
					SetTextMeshHeight (zAxisLabel1, (vertices [(vy - 1) * vx].y + vertices [0].y) * 0.5f);
					SetTextMeshHeight (zAxisLabel2, (vertices [vx - 1].y + vertices [vx * vy - 1].y) * 0.5f);
					SetTextMeshHeight (xAxisLabel1, (vertices [vx - 1].y + vertices [0].y) * 0.5f);
					float gridHeightMid = (vertices [(vy - 1) * vx].y + vertices [vx * vy - 1].y) * 0.5f;
					SetTextMeshHeight (xAxisLabel2, gridHeightMid);
					SetTextMeshHeight (graphLabel, gridHeightMid);
				}

			}

			// The mesh arrays are pushed once after the loop. The collider is left to Update,
			// which sees collisionUpdated false on the next frame.
			gridMesh.colors = colors;
			gridMesh.vertices = vertices;
			gridMesh.RecalculateNormals ();
			gridMesh.RecalculateBounds ();

			// ColourGrid recolours every vertex, not just the edited ones.
			SetMinMax ();
			ColourGrid ();

		}

		// Accumulates hold time for the 0.3 s repeat delay above.
		if (action == ActionManager.ActionType.Hold) {
			downCounter += Time.deltaTime;
		}

	}

	
	// Update is called once per frame
	void Update () {

	    // Nothing happens until LoadGridData has succeeded; a failed load sets gridData back to
	    // null.
	    if (gridData == null) {
	        return;
	    }
		// The red marker follows the live x/z values whenever both streams exist, even in grid
		// manipulation mode, because this runs before the mode check.
		VelroTroLiveDataManager liveDataMan = VelroTroManager.instance.velroTroLiveDataManager;
		VelroTroLiveDataStreamItem dataStreamX = liveDataMan.GetDataItemFromLiveDataType(gridData.xStepLiveData);
		VelroTroLiveDataStreamItem dataStreamZ = liveDataMan.GetDataItemFromLiveDataType(gridData.zStepLiveData);
		if (dataStreamX != null && dataStreamZ != null) {
			LerpValues (dataStreamX.rawValue, dataStreamZ.rawValue);
		}

		if (GridFlags.gridManipMode) {
			return;
		}
		// idleTimer is reset to 0 by each edit and climbs to 0.5 while tuning.
		if (GridFlags.tuningMode && idleTimer < 0.5f) {
			idleTimer += Time.deltaTime;
		}
		if (!collisionUpdated) {

			// Setting null first and then the same mesh makes the MeshCollider rebuild from the
			// changed vertex data; reassigning the same reference alone would leave the old shape.
			mCollider.sharedMesh = null;
			mCollider.sharedMesh = gridMesh;
			collisionUpdated = true;
			// Right mouse with left shift held moves the marker to the point under the cursor.
			if (Input.GetMouseButton (1) && Input.GetKey (KeyCode.LeftShift)) {
				RayCastLerp ();
			}

		} else if (Input.GetMouseButton (1) && Input.GetKey (KeyCode.LeftShift)) {

			RayCastLerp ();
		}

		// While dragging, the old rectangle's highlight is cleared before lastPoints moves,
		// because SortHoverArea reads lastPoints; then the new rectangle is highlighted.
		if (dragSelect){

			int hit = RayCastNearestPoint();

			if (hit > -1) {


				SelectArray(SortHoverArea(),SelectionType.Clear);
					
			    lastPoints = new int[] {hit};	
				SelectArray(SortHoverArea(),SelectionType.Over);
			
			}
		} else {

			// Hover mode: only the single nearest point is highlighted, and last frame's point is
			// cleared first.
			int hit = RayCastNearestPoint();

			if (oldQuad > -1) {
                SelectArray (new int[] {oldQuad},SelectionType.Clear);
			}

			if (hit > -1) {
                SelectArray(new int[] {hit}, SelectionType.Over);
				oldQuad = hit;
			}
		}

		oldMouse.x = Input.mousePosition.x;
		oldMouse.y = Input.mousePosition.y;
			
		if (GridFlags.gridManipMode) {
			
			int mouseXIndex = -1;
			float mouseXDist = 100000;
			Vector3 mousePos = Input.mousePosition;
			for (int i = 0; i < vx; i++) {

				float dist = Vector2.Distance (Camera.main.WorldToScreenPoint (gridHandlesX [i].transform.position), mousePos);
				if (dist < 100) {
					if (dist < mouseXDist) {
						mouseXIndex = i;
						mouseXDist = dist;
					}
				}
			}

			int mouseZIndex = -1;
			float mouseZDist = 100000;
			for (int i = 0; i < vx; i++) {
				float dist = Vector2.Distance (Camera.main.WorldToScreenPoint (gridHandlesZ [i].transform.position), mousePos);
				if (dist < 100) {
					if (dist < mouseZDist) {
						mouseZIndex = i;
						mouseZDist = dist;
					}
				}
			}

			if (mouseXDist < mouseZDist) {
				if (mouseXIndex > -1) {
					HandleAxisX (mouseXIndex, true);
					gridHandlesX[mouseXIndex].MouseDownColour();
				}
			} else {
				if (mouseZIndex > -1) {
					HandleAxisZ (mouseZIndex, true);
					gridHandlesZ[mouseZIndex].MouseDownColour();
				}
			}
		}



	}



	/// <summary>
	/// Builds all geometry for a grid. Null data is ignored and the current grid stays. The step
	/// and height arrays are shared with data, not copied.
	/// </summary>
	public override void LoadGridData(GridData data, GridView view) {

        if (data == null)
        {
            return;
        }
	    gridData = data;
		gridView = view;

		// The previous load's mesh is destroyed before a new one is fetched from the MeshFilter.
		if (gridMesh != null) {
			DestroyImmediate (gridMesh);
		}



		Material lineMaterial = Resources.Load<Material> ("mat");

		gridWidth = WidthConst;
		gridHeight = HeightConst;

		// vx counts x columns and vy counts z rows; every later array size and index depends on
		// these two.
		vx = data.xStepArrayRaw.Length;
		vy = data.zStepArrayRaw.Length;

		xStepArray = data.xStepArrayRaw;
		zStepArray = data.zStepArrayRaw;

		xStepConvertedArray = data.xStepArrayHumanReadable;
		zStepConvertedArray = data.zStepArrayHumanReadable;


		heightValues = data.dataPointsRaw;

		xLineRenderers = new LineRenderer[vx];
		zLineRenderers = new LineRenderer[vy];

		// The heights must form a full vx by vy lattice. On a mismatch the load stops with
		// gridData null, so Update and later calls skip this grid.
		if (vx * vy != heightValues.Length) {
			AugDebug.Log ("The length of x and z step arrays does not match the number of points in the height values array.");
			gridData = null;
			return;
		}

		colors = new Color[vx * vy];
		hiVert = 0;
		loVert = 0;

		oldQuad = -1;
		downCounter = 0;
		dragSelect = false;
		collisionUpdated = true;

		graphLabel.text = data.gridName;


		heightDrag = new Drag[vx * vy];
		xTextArray = new TextMesh[vx];
		zTextArray = new TextMesh[vy];
		xTextArray2 = new TextMesh[vx];
		zTextArray2 = new TextMesh[vy];

		// locked is the view's own array, so lock state stays shared with the view, while selected
		// is a new list copied from the view.
		locked = view.locked;
		selected = new List<int> (view.selected);

		// World units per raw step unit on each axis. Example: with gridHeight 80 and z steps
		// running from 0 to 400, zMul is 0.2.
		float xMul = (gridWidth / (xStepArray [vx - 1] - xStepArray [0]));
		float zMul = (gridHeight / (zStepArray [vy - 1] - zStepArray [0]));
		// Finds the smallest spacing between adjacent steps on either axis, in world units. The
		// axis with fewer steps is padded with relGap so that it cannot lower the result. Example:
		// z steps 0, 10, 400 with zMul 0.2 give a gap of 2.
		float relGap = MinGapConst;

		for (int i = 1; i < Mathf.Max (vx, vy); i++) {
			float difX = i < vx ? (xStepArray [i] - xStepArray [i - 1]) * xMul : relGap;
			float difZ = i < vy ? (zStepArray [i] - zStepArray [i - 1]) * zMul : relGap;
			if (difX < relGap) {
				relGap = difX;
			}
			if (difZ < relGap) {
				relGap = difZ;
			}
		}
			
		// If any gap is below MinGapConst, both axes are scaled up by the same factor, which makes
		// the smallest gap exactly MinGapConst. The grid keeps its proportions and only grows.
		if (relGap < MinGapConst) {
			float scaleCon = MinGapConst / relGap;
			xMul *= scaleCon;
			zMul *= scaleCon;
			gridWidth = WidthConst*scaleCon;
			gridHeight = HeightConst*scaleCon;
		}
			
		// One quad and two triangles for each of the (vx-1)*(vy-1) cells.
		quads = new int[(vx-1)*(vy-1)*4];
		triangles = new int[(vx-1)*(vy-1)*6];

		// cv counts cells along the current row. cq is bumped at the end of each row so that the
		// base vertex skips the row's last vertex. Example with vx=3, vy=3: cells 0..3 get base
		// vertices 0, 1, 3, 4.
		int cv = 0;
		int cq = 1;
		
		for (int i = 0; i < quads.Length/4; i++) {
			quads[i*4+0] = i-1+cq;
			quads[i*4+1] = quads[i*4]+1;
			quads[i*4+2] = quads[i*4]+vx;
			quads[i*4+3] = quads[i*4+2]+1;

			// Splits the cell into (base, base+vx, base+1) and (base+1, base+vx, base+vx+1). Seen
			// from +y both run clockwise, which Unity renders as front faces.
			triangles[i*6+0] = quads[i*4+0];
			triangles[i*6+1] = quads[i*4+2];
			triangles[i*6+2] = quads[i*4+1];

			triangles[i*6+3] = quads[i*4+1];
			triangles[i*6+4] = quads[i*4+2];
			triangles[i*6+5] = quads[i*4+3];
			cv++;
			if (cv > vx-2) {
				cv = 0;
				cq++;
			}
		}

		vertices = new Vector3[vx*vy];

		for (int j = 0; j < vy; j++) {

		    for (int i = 0; i < vx; i++) {


		        // Row-major layout: column i, row j.
		        int index = j*vx + i;
		        float posX = -gridWidth / 2;
		        float posZ = -gridHeight / 2;

		        // The first column and row sit on the -width/2 and -height/2 edges, and the others
		        // are offset by their raw distance times the multiplier, so the last one lands on
		        // the opposite edge even after a rescale.
		        if (i != 0) {
		            posX = -gridWidth / 2 + ((xStepArray[i] - xStepArray[0]) * xMul);
		        }
		        if (j != 0) {
		            posZ = -gridHeight / 2 + ((zStepArray[j] - zStepArray[0]) * zMul);
		        }
		        // Same raw-to-world height mapping as the edit paths, from -10 at the minimum to
		        // +10 at the maximum.
		        float posY =
		            (((heightValues[index] - data.minDataPointValueRaw)/(float) (data.maxDataPointValueRaw - data.minDataPointValueRaw))*20f - 10f);


		        vertices[index] = new Vector3(posX, posY, posZ);

		        // Handles are parented without keeping world position, and only then placed in
		        // world space on their vertex.
		        Drag dragInstance = Instantiate(dragPrefab);
		        dragInstance.transform.SetParent(transform, false);
		        dragInstance.transform.position = vertices[index];
		        dragInstance.transform.localScale = new Vector3(0.8f, 0.8f, 0.8f);
		        dragInstance.Initialise();

		        // Each handle owns a floating value label, shown from the start only when every
		        // point is set to be labelled.
		        FloatingText hoverText = UIController.instance.CreateFloatingText(dragInstance.ui3DParent, false);
		        hoverText.SetText(
		            string.Format("{0}{1}", gridData.dataPointHumanReadableArray[heightValues[index]].ToString("0.##"),
		                gridData.dataPointsValueLabel));


		        if (GridFlags.labelAllPoints)
		        {
		            hoverText.Show();
		        }
		        else
		        {
		            hoverText.Hide();
		        }

		        dragInstance.valueText = hoverText;

		        // x is the column and y the row (world z); selection, lines and labels all look
		        // handles up by these.
		        dragInstance.id = index;
		        dragInstance.x = i;
		        dragInstance.y = j;

				if (locked[index]){
					dragInstance.Lock(true);
				}

				heightDrag [index] = dragInstance;

			}
		}

		// Extends the z scale beyond the outermost rows out to the data's full raw z limits.
		// Example: rows from raw 100 to 500 over height 80 give 0.2 per unit; with minZStepRaw 0,
		// extremeMinZ is -40 - 20 = -60.
		float axisZ = zStepArray [zStepArray.Length - 1] - zStepArray [0];
		float zMul2 = gridHeight / axisZ;

		float axisZOne = data.minZStepRaw - zStepArray [0];
		float axisZtwo = data.maxZStepRaw - zStepArray [zStepArray.Length - 1];

		float bordZ = -gridHeight / 2;

		gridMinZ = bordZ;
		gridMaxZ = bordZ+gridHeight;

		extremeMinZ = gridMinZ + axisZOne * zMul2;
		extremeMaxZ = gridMaxZ + axisZtwo * zMul2;

		// X BOUNDS STUFF
		float axisX = xStepArray [xStepArray.Length - 1] - xStepArray [0];
		// The same extrapolation for x, giving the world limits used when dragging the outer
		// columns.
		float xMul2 = gridWidth / axisX;

		float axisXone = data.minXStepRaw - xStepArray [0];
		float axisXtwo = data.maxXStepRaw - xStepArray [xStepArray.Length - 1];

		float bordX = -gridWidth / 2;



		gridMinX = bordX;
		gridMaxX = bordX+gridWidth;

		extremeMinX = gridMinX + axisXone * xMul2;
		extremeMaxX = gridMaxX + axisXtwo * xMul2;



		// The UVs stay all zero because the surface colour comes from the vertex colours.
		Vector2[] uv = new Vector2[vx*vy];

		
		gridMesh = GetComponent<MeshFilter>().mesh;

		gridMesh.vertices = vertices;
		gridMesh.triangles = triangles;
		gridMesh.uv = uv;

		gridMesh.RecalculateNormals();
		gridMesh.RecalculateBounds();

	    // The collider is rebuilt right away, so picking works on the first frame.
	    mCollider.sharedMesh = null;
        mCollider.sharedMesh = gridMesh;
	    collisionUpdated = true;

        // Axis labels sit one unit beyond the grid edges: x labels on both z sides, z labels on
        // both x sides.
        float xPos = gridWidth / 2 + 1;
		float zPos = gridHeight / 2 + 1;

		Vector3 textAxisScale = Vector3.one * GridManager.instance.axisTextScale;

		for (int i = 0; i < vx; i++) {

		    // The label text is the human-readable value found by indexing the converted array
		    // with the raw step value.
		    string str = xStepConvertedArray[xStepArray[i]].ToString();

			xTextArray [i] = CreateTextMesh (transform, new Vector3 (vertices[i].x, 0, -xPos), new Vector3 (vertices[i].x, -1, -xPos),textAxisScale, TextAnchor.UpperCenter, str);
			xTextArray2 [i] = CreateTextMesh (transform, new Vector3 (vertices[i].x, 0, xPos), new Vector3 (vertices[i].x, -1, xPos),textAxisScale, TextAnchor.LowerCenter, str);

			// Each x label's GameObject also carries the line for its column, so destroying the
			// label in ReleaseGridData removes the line with it.
			LineRenderer xLineRenderer = xTextArray [i].gameObject.AddComponent<LineRenderer> ();
			xLineRenderer.material = lineMaterial;

			xLineRenderer.positionCount = vy;

			xLineRenderer.startWidth = 0.3f;
			xLineRenderer.endWidth = 0.3f;
			xLineRenderer.startColor = Color.black;
			xLineRenderer.endColor = Color.black;

			xLineRenderers [i] = xLineRenderer;

			for ( int j = 0; j < vy; j++) {

				// Column i takes vertex j*vx+i at position j, raised 0.25 like every other line
				// point.
				Vector3 pos = heightDrag [j * vx + i].transform.position;
				pos.y += 0.25f;
				xLineRenderers [i].SetPosition(j,pos);
				
			}

		}


		for (int i = 0; i < vy; i++) {

			// Last vertex of row i; every vertex in a row shares the same z.
			int index = ((i + 1) * vx - 1);

            string str = zStepConvertedArray[zStepArray[i]].ToString();
			
            zTextArray [i] = CreateTextMesh(transform, new Vector3(-zPos, 0, vertices [index].z), new Vector3(-zPos, -1, vertices [index].z),textAxisScale, TextAnchor.MiddleRight, str);
			zTextArray2 [i] = CreateTextMesh(transform, new Vector3(zPos, 0, vertices [index].z), new Vector3(zPos, -1, vertices [index].z),textAxisScale, TextAnchor.MiddleLeft, str);


			// Each z label carries the line for its row, through vx points.
			LineRenderer zLineRenderer = zTextArray [i].gameObject.AddComponent<LineRenderer> ();
			zLineRenderer.material = lineMaterial;

			zLineRenderer.positionCount = vx;

			zLineRenderer.startWidth = 0.3f;
			zLineRenderer.endWidth = 0.3f;
			zLineRenderer.startColor = Color.black;
			zLineRenderer.endColor = Color.black;

			zLineRenderers [i] = zLineRenderer;

			for ( int j = 0; j < vx; j++) {

				Vector3 pos = heightDrag [i * vx + j].transform.position;
				pos.y += 0.25f;
				zLineRenderers [i].SetPosition (j, pos);

			}

		}

		Vector3 zPosition1 = vertices[0];
		Vector3 zPosition2 = vertices [vertices.Length-1];


		// The back x label and the title both sit at the mean height of the last row's two
		// corners.
		float gridHeightMid = (vertices [(vy - 1) * vx].y + vertices [vx * vy - 1].y) * 0.5f;

		// The z labels keep their rotation. The x labels and the title are turned so that their
		// forward axis points straight down.
		SetTextMesh (zAxisLabel1, new Vector3 (zPosition1.x - textOffset, (vertices [(vy-1) * vx].y + vertices [0].y) * 0.5f, 0), data.zStepLabel, false);
		SetTextMesh (zAxisLabel2, new Vector3 (zPosition2.x + textOffset, (vertices [vx - 1].y + vertices [vx * vy - 1].y) * 0.5f, 0), data.zStepLabel, false);
		SetTextMesh (xAxisLabel1, new Vector3 (0, (vertices [vx - 1].y + vertices [0].y) * 0.5f, zPosition1.z - textOffset), data.xStepLabel);
		SetTextMesh (xAxisLabel2, new Vector3 (0, gridHeightMid, zPosition2.z + textOffset), data.xStepLabel);
		SetTextMesh (graphLabel, new Vector3 (0, gridHeightMid, zPosition2.z + textOffset2), data.gridName);


		// Edge handles are linked to their axis labels: the first and last columns get the z
		// labels, the first and last rows the x labels, and a corner handle gets one of each.
		for (int i = 0; i < heightDrag.Length; i++) {
			Drag dragInstance = heightDrag [i];
			if (dragInstance.x == 0) {
				dragInstance.AddTextMesh (zTextArray [dragInstance.y], Drag.AnchorType.Z);
			} else if (dragInstance.x == vx -1) {
				dragInstance.AddTextMesh (zTextArray2 [dragInstance.y], Drag.AnchorType.Z);
			}

			if (dragInstance.y == 0) {
				dragInstance.AddTextMesh (xTextArray [dragInstance.x], Drag.AnchorType.X);
			} else if (dragInstance.y == vy -1) {
				dragInstance.AddTextMesh (xTextArray2 [dragInstance.x], Drag.AnchorType.X);
			}
			dragInstance.UpdateTextMesh ();

		}


		// Seeds oldMouse so that the first frame's mouse delta starts from the current position.
		oldMouse = new Vector2 (Input.mousePosition.x, Input.mousePosition.y);

		CalculateMinMax ();

		ColourGrid ();

	    // The base class runs last, after all geometry and labels exist.
	    base.LoadGridData(data, view);

	}

	/// <summary>
	/// Tears down the axis labels, their attached line renderers, the mesh and the rectangle
	/// corners.
	/// </summary>
	public override void ReleaseGridData(){

        base.ReleaseGridData();

	    for (int i = 0; i < xTextArray.Length; i++) {
	        Destroy(xTextArray[i].gameObject);
	        Destroy(xTextArray2[i].gameObject);
	    }	    
        xTextArray = null;
        xTextArray2 = null;

	    for (int i = 0; i < zTextArray.Length; i++) {
	        Destroy(zTextArray[i].gameObject);
	        Destroy(zTextArray2[i].gameObject);
	    }  
        zTextArray = null;
        zTextArray2 = null;

        Destroy(gridMesh);

        firstPoints = null;
        lastPoints = null;
    }



	/// <summary>
	/// Entering manipulation mode creates one sphere handle per column, 5 units in front of row 0,
	/// and one per row, 5 units left of column 0, and clears all selection. Leaving destroys them,
	/// so the two calls must alternate.
	/// </summary>
	public override void SetGridManipMode(bool isOn) {

		base.SetGridManipMode (isOn);

		// The hover highlight is cleared first, because Update returns before its hover code while
		// this mode is on.
		if (GridFlags.gridManipMode) {
			if (oldQuad > -1) {
				SelectArray (new int[] { oldQuad }, SelectionType.Clear);
			}

			gridHandlesX = new DragAxisX[vx];
			for (int i = 0; i < gridHandlesX.Length; i++) {
				GameObject gridHandleInstance = Instantiate (spherePrefab);
				// Column handles take their x from vertices[i], which is row 0.
				gridHandleInstance.transform.position = new Vector3 (vertices [i].x, vertices [i].y, vertices [i].z - 5);
				gridHandleInstance.transform.localScale = new Vector3 (0.8f, 0.8f, 0.8f);

				DragAxisX dItemX = gridHandleInstance.AddComponent<DragAxisX>();
				dItemX.Initialise();
				dItemX.step = i;
				gridHandlesX [i] = dItemX;
			}

			gridHandlesZ = new DragAxisZ[vy];
			for (int i = 0; i < gridHandlesZ.Length; i++) {
				GameObject gridHandleInstance = Instantiate (spherePrefab);
				// Row handles take their z from vertices[vx*i], the first vertex of each row.
				gridHandleInstance.transform.position = new Vector3 (vertices [vx*i].x - 5, vertices [vx*i].y, vertices [vx*i].z);
				gridHandleInstance.transform.localScale = new Vector3 (0.8f, 0.8f, 0.8f);

				DragAxisZ dItem = gridHandleInstance.AddComponent<DragAxisZ>();
				dItem.Initialise();
				dItem.step = i;
				gridHandlesZ [i] = dItem;
			}

			DeselectAll ();
			dragSelect = false;
		} else {
			// These loops expect handles created by an earlier call with manipulation mode on.
			for (int i = 0; i < gridHandlesX.Length; i++) {
				Destroy (gridHandlesX[i].gameObject);
			}
			gridHandlesX = null;
			for (int j = 0; j < gridHandlesZ.Length; j++) {
				Destroy (gridHandlesZ[j].gameObject);
			}
			gridHandlesZ = null;

			DeselectAll ();

            firstPoints = null;
            lastPoints = null;

        }

	}

	/// <summary>
	/// The main labels grow with distance from the camera, which keeps their size on screen steady.
	/// </summary>
	public override void ResizeText(Transform cameraTransform){
		ResizeTextMesh (xAxisLabel1, cameraTransform, textScale);
		ResizeTextMesh (xAxisLabel2, cameraTransform, textScale);
		ResizeTextMesh (zAxisLabel1, cameraTransform, textScale);
		ResizeTextMesh (zAxisLabel2, cameraTransform, textScale);
		ResizeTextMesh (graphLabel, cameraTransform, textScale2);
	}

	/// <summary>
	/// Example: a label 100 units away with scalar 0.008 gets scale 0.8.
	/// </summary>
	private void ResizeTextMesh(TextMesh textMesh,Transform cameraTransform, float scalar){
	    float dist = Vector3.Distance (textMesh.transform.position, cameraTransform.transform.position);
		textMesh.transform.localScale = Vector3.one * dist * scalar;
	}

	/// <summary>
	/// Applies the new axis text scale to the back x labels and both sets of z labels, after the
	/// base class call.
	/// </summary>
	public override void SetAxisTextScale(float scale){
		base.SetAxisTextScale (scale);

		Vector3 axisTextScale = Vector3.one * scale;
        
		SetTextArrayScale (xTextArray2, axisTextScale);
		SetTextArrayScale (zTextArray, axisTextScale);
		SetTextArrayScale (zTextArray2, axisTextScale);
	}

	/// <summary>
	/// Recolours every vertex, using the mesh's vertex count, then pushes the colours once.
	/// </summary>
	private void ColourGrid() {

        
		Vector3[] newVerts = gridMesh.vertices;
		for (int i = 0; i < newVerts.Length; i++) {
			SetVertexColour (i);
		}
		gridMesh.colors = colors;

	}

	/// <summary>
	/// Recolours only the selected points, then pushes the colours.
	/// </summary>
	private void ColourSelected() {
		for (int i = 0; i < selected.Count; i++) {
			SetVertexColour (selected[i]);
		}
		gridMesh.colors = colors;
	}

	/// <summary>
	/// Selecting a column handle selects the whole column, from row 0 to row vy-1. Example: vx=4,
	/// vy=3, column 2 gives corners 2 and 10.
	/// </summary>
	public override void HandleAxisX(int xStep, bool isSelected){
	    base.HandleAxisX(xStep, isSelected);
	    if (isSelected) {
	        firstPoints = new []{xStep};
	        lastPoints = new []{xStep + vx*(vy-1)};
            ApplySelection(SortHoverArea());
        }
    }

    /// <summary>
    /// Selecting a row handle selects the whole row, from its first to its last vertex.
    /// </summary>
    public override void HandleAxisZ(int zStep, bool isSelected)
    {
        base.HandleAxisZ(zStep, isSelected);
        if (isSelected)
        {
            firstPoints = new[] {zStep*vx};
            lastPoints = new[] {zStep*vx + (vx - 1)};
            ApplySelection(SortHoverArea());
        }
    }

    /// <summary>
    /// Clamps the column handle between its neighbours, keeping MinGapConst from each; the outer
    /// columns stop at the extreme x limits instead. It then turns the x position into a raw step
    /// by linear interpolation between those limits.
    /// </summary>
    public override void HandleDragX(int step)
    {
        DragAxisX sphere = gridHandlesX[step];
        Vector3 spherePosition = sphere.transform.position;
        if (step == vx - 1)
        {
            if (sphere.transform.position.x > extremeMaxX)
            {
                spherePosition.x = extremeMaxX;
            }
        }
        else if (sphere.transform.position.x > (vertices[step + 1].x - MinGapConst))
        {
            spherePosition.x = vertices[step + 1].x - MinGapConst;
        }
        if (step == 0)
        {
            if (sphere.transform.position.x < extremeMinX)
            {
                spherePosition.x = extremeMinX;
            }
        }
        else if (sphere.transform.position.x < (vertices[step - 1].x + MinGapConst))
        {
            spherePosition.x = vertices[step - 1].x + MinGapConst;
        }
        sphere.transform.position = spherePosition;
        // Example: extremes -50..50 and x 0 give 0.5; with a raw range of 0..1000 that is step
        // 500.
        float percentage = (sphere.transform.position.x - extremeMinX) / (extremeMaxX - extremeMinX);
        int xVal = gridData.minXStepRaw + Mathf.RoundToInt((gridData.maxXStepRaw - gridData.minXStepRaw) * percentage);
        xVal = Mathf.Clamp(xVal, gridData.minXStepRaw, gridData.maxXStepRaw);
        xStepArray[step] = xVal;
        // The column moves to the clamped handle position, not to where the rounded raw value
        // alone would put it.
        SetXAxisPosition(step, spherePosition.x);
    }

    /// <summary>
    /// The row version of HandleDragZ: neighbours are found at vertices[(step±1)*vx], and the
    /// limits are extremeMinZ/extremeMaxZ.
    /// </summary>
    public override void HandleDragZ(int step)
	{
		DragAxisZ sphere = gridHandlesZ[step];
		Vector3 spherePosition = sphere.transform.position;
        if (step == vy - 1)
        {
            if (sphere.transform.position.z > extremeMaxZ)
            {
                spherePosition.z = extremeMaxZ;
            }
        }
        else if (sphere.transform.position.z > (vertices[(step + 1) * vx].z - MinGapConst))
        {
            spherePosition.z = vertices[(step + 1) * vx].z - MinGapConst;
        }
        if (step == 0)
        {
            if (sphere.transform.position.z < extremeMinZ)
            {
                spherePosition.z = extremeMinZ;
            }
        }
        else if (sphere.transform.position.z < (vertices[(step - 1) * vx].z + MinGapConst))
        {
            spherePosition.z = vertices[(step - 1) * vx].z + MinGapConst;
        }
        sphere.transform.position = spherePosition;
        float percentage = (sphere.transform.position.z - extremeMinZ) / (extremeMaxZ - extremeMinZ);
        int zVal = gridData.minZStepRaw + Mathf.RoundToInt((gridData.maxZStepRaw - gridData.minZStepRaw) * percentage);
        zVal = Mathf.Clamp(zVal, gridData.minZStepRaw, gridData.maxZStepRaw);
        zStepArray[step] = zVal;
        SetZAxisPosition(step, spherePosition.z);
	}
		

	/// <summary>
	/// Changes only highlight colours; neither selected nor lock state is touched.
	/// </summary>
	private void SelectArray(int[] selection, SelectionType selectionType) {
		for (int i = 0; i < selection.Length; i++) {
			Drag drag = heightDrag [selection[i]];
			if (selectionType == SelectionType.Clear) {
				drag.MouseOutColour ();
			} else if (selectionType == SelectionType.Over) {
				drag.MouseOverColour ();
			}
		}
	}

	/// <summary>
	/// Returns every vertex inside the column/row bounding box of both corner sets, row by row and
	/// left to right, so the result is always ascending, which ApplySelection's merge relies on.
	/// Example with vx=5: corners 7 (column 2, row 1) and 13 (column 3, row 2) give 7, 8, 12, 13.
	/// </summary>
	private int[] SortHoverArea() {

		Drag drag = heightDrag [firstPoints [0]];

		int xS = drag.x;
		int yS = drag.y;
		int xE = drag.x;
		int yE = drag.y;

		for (int i = 1; i < firstPoints.Length; i++) {
			drag = heightDrag [firstPoints [i]];
			if (drag.x < xS) {
				xS = drag.x;
			} else if (drag.x > xE) {
				xE = drag.x;
			}
			if (drag.y < yS) {
				yS = drag.y;
			} else if (drag.y > yE) {
				yE = drag.y;
			}
		}
		for (int i = 0; i < lastPoints.Length; i++) {
			drag = heightDrag [lastPoints [i]];
			if (drag.x < xS) {
				xS = drag.x;
			} else if (drag.x > xE) {
				xE = drag.x;
			}
			if (drag.y < yS) {
				yS = drag.y;
			} else if (drag.y > yE) {
				yE = drag.y;
			}
		}

		// Size of the box: (columns) times (rows), both counted inclusively.
		int[] res = new int[(((xE-xS)+1)*((yE-yS)+1))];
		int xVal = xS;
		int yVal = yS;
		int it = 0;
		for (; yVal < yE+1; yVal++) {
			for (; xVal < xE+1; xVal++) {
				res [it] = (yVal) * vx + xVal;
				it++;
			}
			xVal = xS;
		}
		return res;
	}

	/// <summary>
	/// Merges a sorted run of indices into the ascending selected list. Without shift it replaces
	/// the selection. With shift, a run that is already fully selected is removed; otherwise its
	/// new points are added.
	/// </summary>
	private void ApplySelection(int[] selection) {

		int j = 0;
		int i = 0;
		bool equal = true;

		if (!Input.GetKey (KeyCode.LeftShift)) {
			equal = false;
			DeselectAll ();
		} else {
			// A run longer than the current selection cannot be fully selected, so the toggle-off
			// test stops here.
			if (selection.Length > selected.Count) {
				equal = false;
			}
			for (i = 0; i < selection.Length && equal; i++) {
				equal = heightDrag [selection [i]].selected;
			}
		}

        if (equal) {
            for (i = 0; i < selection.Length; i++) {

                // Both lists are ascending, so one forward index j finds each match. After
                // RemoveAt, j already points at the next candidate.
                while (selection[i] != selected[j])
                {
                    j++;
                }
                selected.RemoveAt(j);
                Drag drag = heightDrag[selection[i]];
                drag.Deselect();
            }
         } else {

			for (i = 0; i < selection.Length; i++) {
				int index = selection[i];
				Drag drag = heightDrag [index];
                
				// Moves j to the first selected entry not below the new index; the index is
				// inserted there if absent, or appended past the end.
				while (j < selected.Count && selection[i] > selected[j]) {
					j++;
				}
				if (j < selected.Count) {
					drag.Select(locked[selection[i]]);
					if (selection[i] != selected[j]) {
						selected.Insert (j, selection[i]);
					}
				} else {
					selected.Add(selection[i]);
                    drag.Select(locked[selection[i]]);
                }

                // Every newly selected point shows its current value label.
                drag.valueText.SetText(string.Format("{0}{1}",gridData.dataPointHumanReadableArray[heightValues[index]].ToString("0.##"),gridData.dataPointsValueLabel));
				drag.valueText.Show();
			}
		}
		CalculateMinMax ();
	}

	/// <summary>
	/// Finds the segment of each step array that contains the live x/z values and the fraction
	/// along it. Values below the first step are raised to it and values beyond the last step are
	/// lowered to it. Example: steps 0, 100, 300 with x 200 give i=2 and xT=0.5.
	/// </summary>
	private bool LerpValues(float x, float z) {
		if (x < xStepArray [0]) {
			x = xStepArray [0];
		}
		if (z < zStepArray [0]) {
			z = zStepArray [0];
		}
		// The search starts at 1, so i-1 is always a valid lower bound.
		int i = 1;
		for (; i < xStepArray.Length; i++) {
			if (x <= xStepArray [i]) {
				break;
			}
		}
		if (i >= xStepArray.Length) {
			i = xStepArray.Length - 1;
			x = xStepArray [i];
		}

		int j = 1;
		for (; j < zStepArray.Length; j++) {
			if (z <= zStepArray [j]) {
				break;
			}
		}
		if (j >= zStepArray.Length) {
			j = zStepArray.Length - 1;
			z = zStepArray [j];
		}

		float xT = (x - xStepArray [i - 1]) / (xStepArray [i] - xStepArray [i - 1]);
		float zT = (z - zStepArray [j - 1]) / (zStepArray [j] - zStepArray [j - 1]);

		LerpGridHeight (xT, zT, i, j);

		return true;

	}

	
	/// <summary>
	/// Places the red marker inside the cell whose upper corner is column xStep, row zStep,
	/// interpolating x and z between that corner and the one before it.
	/// </summary>
	private void LerpGridHeight(float xT, float zT, int xStep, int zStep) {

		int loc = xStep + zStep * vx;

		// The marker is created lazily. Its collider is removed so that mouse raycasts pass
		// through it to the grid.
		if (lerpPoint == null) {
			lerpPoint = Instantiate (cylinderPrefab);
			Destroy (lerpPoint.GetComponent<CapsuleCollider> ());
			lerpPoint.GetComponent<Renderer> ().material.color = Color.red;
			lerpPoint.transform.localScale = new Vector3 (0.5f, 15f, 0.5f);
		}
		// loc-1 is the previous column on the same row, and loc-vx-1 is a vertex on the previous
		// row; all vertices in one row share the same z.
		float lerpX = vertices [loc - 1].x + xT * (vertices [loc].x - vertices [loc - 1].x);
		float lerpZ = vertices [loc - vx - 1].z + zT * (vertices [loc].z - vertices [loc - vx - 1].z);
		lerpPoint.transform.position = new Vector3 (lerpX, 0, lerpZ);

		// In auto-select mode, the grid point nearest the marker becomes the only selection, and
		// it is replaced only when that nearest point changes.
		if (GridFlags.autoSelectMode) {
			int newSelect = GetNearestPoint (lerpPoint.transform.position);
			if (newSelect != -1) {
				if (selected.Count <= 0) {
					DeselectAll ();
					ApplySelection (new int[]{ newSelect });
				} else {
					if (selected [0] != newSelect) {
						DeselectAll ();
						ApplySelection (new int[]{ newSelect });
					}
				}
			}
		}
	}


	/// <summary>
	/// Moves the marker to the grid point under the mouse ray. Both steps start at 1 and stop at
	/// the last index, so the interpolation always has a lower neighbour.
	/// </summary>
	private void RayCastLerp() {

		Ray ray = Camera.main.ScreenPointToRay (Input.mousePosition);
		RaycastHit hit;

		int xStep = 1;
		int zStep = 1;

		if (Physics.Raycast (ray, out hit)) {
			// Stops at the first column whose x reaches the hit point, or at the last column.
			for (; xStep < vx-1 && hit.point.x > vertices [xStep].x; xStep++) {
			}
			for (; zStep < vy-1 && hit.point.z > vertices [zStep * vx].z; zStep++) {
			}
			float xT = (hit.point.x - vertices [xStep -1].x) / (vertices [xStep].x - vertices [xStep - 1].x);
			// The z fraction uses vertices from column xStep, and since each row shares one z the
			// column chosen does not matter.
			float zT = (hit.point.z - vertices [xStep + (vx * (zStep -1))].z) / (vertices [xStep + (vx * zStep)].z - vertices [xStep + (vx * (zStep -1))].z);
	
			LerpGridHeight (xT, zT, xStep, zStep);

		}
	}

	/// <summary>
	/// Returns the corner of the containing cell nearest to the point in the x/z plane, or -1 when
	/// the point lies outside the vertex range. Each cell range is half-open, so a point exactly on
	/// the far edge is outside.
	/// </summary>
	private int GetNearestPoint(Vector3 gridPoint) {
		
		int i = 0;
		int j = 0;
		bool found = false;

		for (i = 0; !found && i < vx-1; i++) {
			if (gridPoint.x >= vertices [i].x && gridPoint.x < vertices [i + 1].x) {
				found = true;
				// Undoes the for-loop's increment, so i stays on the matched column when the loop
				// exits on !found.
				i--;
			}
		}
		if (found) {
			found = false;
			for (j = 0; !found && j < vy - 1; j++) {
				if (gridPoint.z >= vertices [(j) * vx].z && gridPoint.z < vertices [(j + 1) * vx].z) {
					found = true;
					j--;
				}
			}
		}
		if (!found) {
			return -1;
		}
		// Cell (i, j) owns quads block (i + j*(vx-1))*4; only its four corners are compared.
		int start = (i + (j * (vx - 1))) * 4;
		float dist = 10000;
		int p = 0;
		for (int k = start; k < start + 4; k++) {
			float dist2 = Mathf.Pow ((gridPoint.z - vertices [quads [k]].z), 2) + Mathf.Pow ((gridPoint.x - vertices [quads [k]].x), 2);
			if (dist2 < dist) {
				dist = dist2;
				p = k;
			}
		}
		return quads [p];
	}

	/// <summary>
	/// Nearest grid point under the mouse, or -1 when the ray misses every collider.
	/// </summary>
	private int RayCastNearestPoint() {

		Ray ray = Camera.main.ScreenPointToRay (Input.mousePosition);
		RaycastHit hit;

		if (Physics.Raycast (ray, out hit)) {
			return GetNearestPoint (hit.point);
		} else {
			return -1;
		}
	}

	/// <summary>
	/// Returns the quads offset of the cell under the mouse, or -1, using the same half-open cell
	/// search as GetNearestPoint.
	/// </summary>
	private int RayCastQuad() {

		Ray ray = Camera.main.ScreenPointToRay (Input.mousePosition);
		RaycastHit hit;

		bool found = false;
		int i = 0;
		int j = 0;

		if (Physics.Raycast (ray, out hit)) {
			for (i = 0; !found && i < vx - 1; i++) {
				if (hit.point.x >= gridMesh.vertices [i].x && hit.point.x < gridMesh.vertices [i + 1].x) {
					found = true;
					i--;
				}
			}
			if (found) {
				found = false;
				for (j = 0; !found && j < vy - 1; j++) {
					if (hit.point.z >= gridMesh.vertices [(j) * vx].z && hit.point.z < gridMesh.vertices [(j + 1) * vx].z) {
						found = true;
						j--;
					}
				}
			}
		}

		if (found) {
			return (i + (j * (vx - 1))) * 4;
		}
		return -1;

	}




	/// <summary>
	/// Removes the marker; it always returns false.
	/// </summary>
	private bool LerpFail() {
		if (lerpPoint != null) {
			Destroy (lerpPoint);
			lerpPoint = null;
		}
		return false;
	}

	/// <summary>
	/// When setLookAt is true, the label is turned so that its forward axis points straight down.
	/// </summary>
	private void SetTextMesh(TextMesh textMesh, Vector3 pos, string text, bool setLookAt = true) {
		textMesh.transform.position = pos;
		if (setLookAt) {
			textMesh.transform.LookAt (pos + Vector3.down);
		}
		textMesh.text = text;
	}

	/// <summary>
	/// Moves a label in x and z while keeping its height.
	/// </summary>
	private void SetTextMeshPosition(TextMesh textMesh, float x, float z) {
		Vector3 pos = textMesh.transform.position;
		pos.x = x;
		pos.z = z;
		textMesh.transform.position = pos;
	}

	/// <summary>
	/// Changes only a label's height.
	/// </summary>
	private void SetTextMeshHeight(TextMesh textMesh, float height) {
		Vector3 pos = textMesh.transform.position;
		pos.y = height;
		textMesh.transform.position = pos;
	}

    /// <summary>
    /// Applies a typed command to every unlocked selected point: a leading operator followed by a
    /// number ("=", "+", "-", "*", "/"), or a single letter (l, d, i). Afterwards heights are
    /// clamped to the raw range and copied to the handles, lines, labels and mesh.
    /// </summary>
    public override void InterpretDataPointCommand(string commandString)
	{
		// Outside tuning mode commands are ignored; inside it the change flags are set even when
		// the command fails.
		if (!GridFlags.tuningMode) {
			return;
		}
		GridFlags.gridDataChanged = true;
		collisionUpdated = false;
		idleTimer = 0f;
		DoMath doMathDelegate = null;

		string valString = "";
		float commandValue = 0;
		float commandValueRaw = 0;

		try {
			// An empty command throws on this index, and the catch below logs it the same way as
			// an unknown operator.
			switch (commandString [0]) {
			case '=':
				valString = commandString.Substring (1);
				commandValue = float.Parse (valString);
				commandValueRaw = gridData.GetRawValueFromHumanReadable (commandValue);
				doMathDelegate = EqualsMaths;
				break;
			case '+':
				valString = commandString.Substring (1);
				commandValue = float.Parse (valString);
				commandValueRaw = gridData.GetRawValueFromHumanReadable (commandValue);
				doMathDelegate = DeltaMaths;
				break;
			case '-':
				valString = commandString.Substring (1);
				commandValue = float.Parse (valString);
				commandValueRaw = -gridData.GetRawValueFromHumanReadable (commandValue);
				doMathDelegate = DeltaMaths;
				break;
			case '*':
				valString = commandString.Substring (1);
				commandValue = float.Parse (valString);
				commandValueRaw = commandValue;
				doMathDelegate = ScaleMaths;
				break;
			case '/':
				valString = commandString.Substring (1);
				// Division becomes scaling by the reciprocal, e.g. "/4" scales by 0.25.
				commandValue = 1f / float.Parse (valString);
				commandValueRaw = commandValue;
				doMathDelegate = ScaleMaths;
				break;
			case 'l':
				doMathDelegate = LMaths;
				break;
			case 'd':
				doMathDelegate = DMaths;
				break;
			case 'i':
				doMathDelegate = IMaths;
				break;
			default:
				AugDebug.Log ("Command execution failed");
				break;
			}
		} catch {
			AugDebug.Log ("Command execution failed");
		}

		if (doMathDelegate != null) {

			float rawDif = gridData.maxDataPointValueRaw - gridData.minDataPointValueRaw;
		
			for (int j = 0; j < selected.Count; j++) {
				int index = selected [j];
				if (locked [index]) {
					continue;
				}

			    // The delegate changes the array element in place through ref and also receives
			    // the point's index.
			    doMathDelegate(ref heightValues[index], commandValueRaw, index);

				// The same clamp as the interactive edit path keeps the height inside the raw
				// range.
				if (heightValues [index] > gridData.maxDataPointValueRaw) {
					heightValues [index] = gridData.maxDataPointValueRaw;
				} else if (heightValues [index] < gridData.minDataPointValueRaw) {
					heightValues [index] = gridData.minDataPointValueRaw;
				}

				// Height is mapped onto world y from -10 to +10, as elsewhere.
				Vector3 pos = heightDrag [index].transform.position;	
				pos.y = (heightValues [index] - gridData.minDataPointValueRaw) / rawDif * 20f - 10;
				heightDrag [index].transform.position = pos;
				vertices [index].y = heightDrag [index].transform.position.y;
				SetVertexColour (index);


				Drag drag = heightDrag [index];

			    drag.UpdateTextMesh ();
			    drag.valueText.SetText (string.Format("{0}{1}",gridData.dataPointHumanReadableArray[heightValues[index]].ToString("0.##"),gridData.dataPointsValueLabel));

				Vector3 linePos = drag.transform.position;
				linePos.y += 0.25f;
				xLineRenderers[drag.x].SetPosition(drag.y,linePos);
				zLineRenderers[drag.y].SetPosition(drag.x,linePos);


				SetTextMeshHeight (zAxisLabel1, (vertices [(vy - 1) * vx].y + vertices [0].y) * 0.5f);
				SetTextMeshHeight (zAxisLabel2, (vertices [vx - 1].y + vertices [vx * vy - 1].y) * 0.5f);
				SetTextMeshHeight (xAxisLabel1, (vertices [vx - 1].y + vertices [0].y) * 0.5f);
				float gridHeightMid = (vertices [(vy - 1) * vx].y + vertices [vx * vy - 1].y) * 0.5f;
				SetTextMeshHeight (xAxisLabel2, gridHeightMid);
				SetTextMeshHeight (graphLabel, gridHeightMid);
			}

		}

		// Pushes vertices and colours once after the loop; the collider is rebuilt by Update on
		// the next frame.
		gridMesh.colors = colors;
		gridMesh.vertices = vertices;
		gridMesh.RecalculateNormals ();
		gridMesh.RecalculateBounds ();
		SetMinMax ();
		ColourGrid ();

	}



  
    /// <summary>
    /// Applies a typed command to the axis step being dragged: the x column by default, or the z
    /// row when draggingZ is set.
    /// </summary>
    public override void InterpretAxisCommand(string commandString) {
		if (!GridFlags.tuningMode) {
			return;
		}

		// setAxis and getRaw are switched together so the conversion and the write always target
		// the same axis.
		System.Action<DoMath,float> setAxis = DoXStepCommand;
        DoConvert getRaw = GetXFromConverted;

	    if (draggingZ != -1) {
	        setAxis = DoZStepCommand;
	        getRaw = GetZFromConverted;
	    }


        GridFlags.gridDataChanged = true;
        idleTimer = 0;
		DoMath doMathDelegate = null;

		string valString = "";
		float commandValue = 0;
		float commandValueRaw = 0;

		try {
			switch (commandString [0]) {
			case '=':
				valString = commandString.Substring (1);
				commandValue = float.Parse (valString);
				commandValueRaw = getRaw (commandValue);
				doMathDelegate = EqualsMaths;
				break;
			case '+':
				valString = commandString.Substring (1);
				commandValue = float.Parse (valString);
				commandValueRaw = getRaw (commandValue);
				doMathDelegate = DeltaMaths;
				break;
			case '-':
				valString = commandString.Substring (1);
				commandValue = float.Parse (valString);
				// "-" negates the converted value, so DeltaMaths subtracts.
				commandValueRaw = -getRaw (commandValue);
				doMathDelegate = DeltaMaths;
				break;
			case '*':
				valString = commandString.Substring (1);
				commandValue = float.Parse (valString);
				commandValueRaw = commandValue;
				doMathDelegate = ScaleMaths;
				break;
			case '/':
				valString = commandString.Substring (1);
				commandValue = 1f / float.Parse (valString);
				commandValueRaw = commandValue;
				doMathDelegate = ScaleMaths;
				break;
			default:
				AugDebug.Log ("Command execution failed");
				break;
			}
		} catch {
			AugDebug.Log ("Command execution failed");
		}

		// Only a parsed command reaches the axis.
		if (doMathDelegate != null) {
		    setAxis(doMathDelegate,commandValueRaw);
		}


	}

    /// <summary>
    /// Maps a human-readable z value to a raw index in the converted array, rounding up to the next
    /// entry. Values at or beyond either end are clamped. Example: [0, 0.5, 1.0, 1.5] with 0.7
    /// gives 2.
    /// </summary>
    protected int GetZFromConverted(float val) {

        if (val <= zStepConvertedArray[0]) {
            return 0;
        }
        if (val >= zStepConvertedArray[zStepConvertedArray.Length-1]) {
            return zStepConvertedArray.Length-1;
        }
        for (int i = 0; i < zStepConvertedArray.Length; ++i) {
            if (zStepConvertedArray[i] >= val) {
                return i;
            }
        }
        return 0;
    }

    /// <summary>
    /// Applies the command to column draggingX's raw step, clamps it to the data range, keeps it a
    /// minimum gap from its neighbours, then moves the handle and column into place.
    /// </summary>
    protected void DoXStepCommand(DoMath doMathDelegate, float commandValue) {
        
        float rawDif = gridData.maxXStepRaw - gridData.minXStepRaw;
        // Uses the column handle, so manipulation mode has to be on.
        int index = draggingX;
        Component drag = gridHandlesX[index];

            
        int val = xStepArray [index];


        doMathDelegate(ref val, commandValue, index);

        val = Mathf.Clamp(val, gridData.minXStepRaw, gridData.maxXStepRaw);

        // The minimum gap is MinGapConst as a fraction of the extreme x span, so it can be
        // compared with percentages of the raw range. When the raw range is zero, every step maps
        // to 0.
        float minGap = rawDif > 0 ? (MinGapConst / (extremeMaxX - extremeMinX)) : 1;
        float percentage = rawDif > 0 ? (val - gridData.minXStepRaw) / rawDif : 0;

        float newPos;
        Vector3 pos;
        // If the new value is too close to the right neighbour, it is pulled back and the raw
        // value recomputed from the limited percentage.
        if (index < xStepArray.Length - 1) {
            float maxPercentage = rawDif > 0 ? (xStepArray[index + 1] - gridData.minXStepRaw) / rawDif : 0;
            if (percentage > (maxPercentage - minGap)) {
                percentage = maxPercentage - minGap;
                val = gridData.minXStepRaw + (int)(percentage * rawDif);
            }
        }
        // The same limit against the left neighbour.
        if (index > 0)
        {
            float minPercentage = rawDif > 0 ? (xStepArray[index - 1] - gridData.minXStepRaw) / rawDif : 0;
            if (percentage < (minPercentage + minGap))
            {
                percentage = minPercentage + minGap;
                val = gridData.minXStepRaw + (int)(percentage * rawDif);
            }
        }
        xStepArray[index] = val;
        // Example: extremes -50..50, raw range 0..1000, value 400 gives 0.4 and world x -10.
        newPos = extremeMinX + percentage * (extremeMaxX - extremeMinX);
        pos = drag.transform.position;
        pos.x = newPos;
        drag.transform.position = pos;

        SetXAxisPosition(index, newPos);
    }

    /// <summary>
    /// The row version of DoXStepCommand, using draggingZ, the z step range and the z extremes.
    /// </summary>
    protected void DoZStepCommand(DoMath doMathDelegate, float commandValue)
    {

        float rawDif = gridData.maxZStepRaw - gridData.minZStepRaw;
        int index = draggingZ;
        Component drag = gridHandlesZ[index];


        int val = zStepArray[index];


        doMathDelegate(ref val, commandValue, index);

        val = Mathf.Clamp(val, gridData.minZStepRaw, gridData.maxZStepRaw);

        float minGap = rawDif > 0 ? (MinGapConst / (extremeMaxZ - extremeMinZ)) : 1;
        float percentage = rawDif > 0 ? (val - gridData.minZStepRaw) / rawDif : 0;

        float newPos;
        Vector3 pos;
        if (index < zStepArray.Length - 1)
        {
            float maxPercentage = rawDif > 0 ? (zStepArray[index + 1] - gridData.minZStepRaw) / rawDif : 0;
            if (percentage > (maxPercentage - minGap))
            {
                percentage = maxPercentage - minGap;
                val = gridData.minZStepRaw + (int)(percentage * rawDif);
            }
        }
        if (index > 0)
        {
            float minPercentage = rawDif > 0 ? (zStepArray[index - 1] - gridData.minZStepRaw) / rawDif : 0;
            if (percentage < (minPercentage + minGap))
            {
                percentage = minPercentage + minGap;
                val = gridData.minZStepRaw + (int)(percentage * rawDif);
            }
        }
        // The clamped raw value is stored before the row moves to the matching world z.
        zStepArray[index] = val;
        newPos = extremeMinZ + percentage * (extremeMaxZ - extremeMinZ);
        pos = drag.transform.position;
        pos.z = newPos;
        drag.transform.position = pos;

        SetZAxisPosition(index, newPos);
    }

    /// <summary>
    /// Moves every vertex of column index to posX and updates its handle, its slots in both line
    /// sets and its handle text. It then moves the edge labels tied to the first or last column,
    /// relabels the column, and pushes the vertices.
    /// </summary>
    protected void SetXAxisPosition(int index, float posX){

        for (int j = 0; j < vy; j++) {

			int newIndex = index + (vx * j);

            
			Drag drag = heightDrag[newIndex];
			Vector3 pos = drag.transform.position;
			pos.x = posX;
			// The handle's position becomes the vertex, so the surface and the handle stay
			// together.
			vertices [newIndex] = pos;
			drag.transform.position = pos;
			// Line points sit 0.25 above the vertex, as at load time.
			pos.y += 0.25f;
			xLineRenderers [index].SetPosition(j,pos);
			zLineRenderers [j].SetPosition (index, pos);
			drag.UpdateTextMesh ();

		}
		// Moving the first column recentres the x labels and the title, moves the left z label,
		// and moves every row handle to 5 units left of the new edge.
		if (index == 0) {
			float axisMidX = ((vertices [vx - 1].x + vertices [0].x) * 0.5f);
			SetTextMeshPosition (xAxisLabel1, axisMidX, xAxisLabel1.transform.position.z);
			SetTextMeshPosition (xAxisLabel2, axisMidX, xAxisLabel2.transform.position.z);
			SetTextMeshPosition (graphLabel, axisMidX, graphLabel.transform.position.z);
			SetTextMeshPosition (zAxisLabel1, vertices [0].x - textOffset, zAxisLabel1.transform.position.z);
			for (int j = 0; j < gridHandlesZ.Length; j++) {
				Vector3 pos = gridHandlesZ [j].transform.position;
				pos.x = posX - 5;
				gridHandlesZ [j].transform.position = pos;
			}
		} else if (index == vx - 1) {
			Vector3 vertexLast = vertices[vertices.Length-1];
			float axisMidX = ((vertexLast.x + vertices [0].x) * 0.5f);
			SetTextMeshPosition (xAxisLabel1, axisMidX, xAxisLabel1.transform.position.z);
			SetTextMeshPosition (xAxisLabel2, axisMidX, xAxisLabel2.transform.position.z);
			SetTextMeshPosition (graphLabel, axisMidX, graphLabel.transform.position.z);
			SetTextMeshPosition (zAxisLabel2, vertexLast.x + textOffset, zAxisLabel2.transform.position.z);
		}

        // Column labels are rewritten with at most one decimal place.
        string str = xStepConvertedArray[xStepArray[index]].ToString("0.#");

        SetTextMeshPosition(xTextArray[index], posX, xTextArray[index].transform.position.z);
        xTextArray[index].text = str;

        SetTextMeshPosition(xTextArray2[index], posX, xTextArray2[index].transform.position.z);
        xTextArray2[index].text = str;

        // The collider is not rebuilt here.
        gridMesh.vertices = vertices;
		gridMesh.RecalculateNormals ();
		gridMesh.RecalculateBounds ();

	}

	/// <summary>
	/// The row version of SetXAxisPosition: it moves the vx vertices of row index to posZ and
	/// updates both line sets, the edge labels and the row's labels.
	/// </summary>
	protected void SetZAxisPosition(int index, float posZ){

		TextMesh zStepText = zTextArray [index];
		TextMesh zStepText2 = zTextArray2 [index];

        for (int j = 0; j < vx; j++) {

            
            Drag drag = heightDrag[index * vx + j];
			Vector3 pos = drag.transform.position;
			pos.z = posZ;
			vertices [index * vx + j] = pos;
			drag.transform.position = pos;
			pos.y += 0.25f;
			zLineRenderers [index].SetPosition(j,pos);
			xLineRenderers [j].SetPosition (index, pos);
			drag.UpdateTextMesh ();

		}

		// Moving the first row recentres the z labels, moves the front x label, and moves every
		// column handle to 5 units in front of the new edge.
		if (index == 0) {
			Vector3 axisZfirst = vertices [0];

			float axisMidZ = (vertices [vertices.Length - 1].z + axisZfirst.z) * 0.5f;
			SetTextMeshPosition (zAxisLabel1, zAxisLabel1.transform.position.x, axisMidZ);
			SetTextMeshPosition (zAxisLabel2, zAxisLabel2.transform.position.x, axisMidZ);
			SetTextMeshPosition (xAxisLabel1, xAxisLabel1.transform.position.x, axisZfirst.z - textOffset);

			for (int j = 0; j < gridHandlesX.Length; j++) {
				Vector3 pos = gridHandlesX [j].transform.position;
				pos.z = posZ - 5;
				gridHandlesX [j].transform.position = pos;

			}
		} else if (index == vy - 1) {
			Vector3 axisZfirst = vertices [0];
			Vector3 axisZlast = vertices [vertices.Length - 1];
			float axisMidZ = (axisZlast.z + axisZfirst.z) * 0.5f;
			SetTextMeshPosition (zAxisLabel1, zAxisLabel1.transform.position.x, axisMidZ);
			SetTextMeshPosition (zAxisLabel2, zAxisLabel2.transform.position.x, axisMidZ);
			SetTextMeshPosition (xAxisLabel2, xAxisLabel2.transform.position.x, axisZlast.z + textOffset);
			SetTextMeshPosition (graphLabel, graphLabel.transform.position.x, axisZlast.z + textOffset2);
		}

        // Row labels are rewritten with at most one decimal place.
        string str = zStepConvertedArray[zStepArray[index]].ToString("0.#");

        Vector3 txtPos = zStepText.transform.position;
		txtPos.z = posZ;
		zStepText.transform.position = txtPos;
		zStepText.text = str;

		txtPos = zStepText2.transform.position;
		txtPos.z = posZ;
		zStepText2.transform.position = txtPos;
		zStepText2.text = str;

		// The vertices are pushed and normals and bounds recalculated, as for a column move.
		gridMesh.vertices = vertices;
		gridMesh.RecalculateNormals ();
		gridMesh.RecalculateBounds ();

	}


}
