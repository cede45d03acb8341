/*
 * Keeps the list of loaded grids and shows one at a time in either a 2D or a 3D renderer.
 * NewConfigLoaded rebuilds three parallel lists (grid data, per-grid view state and per-grid
 * camera state) and then shows grid 0. SetGrid moves the active grid between renderers: it stores
 * the outgoing grid's selection and camera, then restores the incoming grid's. Most other public
 * methods forward to whichever renderer is current, so they do nothing, or fail, when no grid is
 * shown. Initialise must run first, because it creates the lists and sets the static instance; a
 * static helper also plots a time window of a live data stream into a UI line.
 */
using System.Collections.Generic;
using UnityEngine;

public class GridManager : MonoBehaviour
{
    /// <summary>
    /// Static reference assigned in Initialise, so it is null before that call.
    /// </summary>
    public static GridManager instance;

	public VelroTroManager velrotroManager;
	public GridRenderer3D renderer3D;
	public GridRenderer2D renderer2D;

    /// <summary>
    /// grids, gridViews and gridSaveData are parallel: entry i of each belongs to the same grid, so
    /// every add or remove must touch all three at the same index.
    /// </summary>
    [HideInInspector]
    public List<GridData> grids;
    [HideInInspector]
    public List<GridView> gridViews;
    private List<GridSaveData> gridSaveData;

    /// <summary>
    /// Records whether the ortho view screen was open when switching from a non-2D grid to a 2D
    /// one, so it can be reopened on the next switch back to 3D.
    /// </summary>
    private bool orthoWasOpen;

    /// <summary>
    /// Index into the three grid lists of the grid being shown, or -1 when none is.
    /// </summary>
    public int currentIndex { get; private set; }
    private GridView currentView;
    private GridData currentGrid;
    private GridRenderer currentRenderer;

    /// <summary>
    /// Changed only through LockData.
    /// </summary>
    public bool dataLocked { get; private set; }

    /// <summary>
    /// Running scale for axis labels, changed by DeltaAxisTextScale and pushed to the current
    /// renderer.
    /// </summary>
    public float axisTextScale = 1f;

    /// <summary>
    /// Must run before any other method: it creates the lists, clears every current-grid reference
    /// and hides both renderers until SetGrid picks one.
    /// </summary>
    public void Initialise()
    {
        instance = this;

        dataLocked = false;
        currentIndex = -1;
        currentView = null;
        currentGrid = null;
        currentRenderer = null;
		
        grids = new List<GridData>();
        gridViews = new List<GridView>();
        gridSaveData = new List<GridSaveData>();

        renderer2D.Initialise();
        renderer3D.Initialise();

        renderer2D.gameObject.SetActive(false);
        renderer3D.gameObject.SetActive(false);
    }

    public void UpdateGrids()
    {
        // Only the shown grid is updated; grids that are not current are left alone.
        if(currentGrid != null)
        {
            currentGrid.Update();
        }
    }

    public void NewConfigLoaded()
    {
        AugDebug.Log("Gridmanager: Loading config");
	    List<GridData> gridDatas = velrotroManager.GetGridData();
        AugDebug.Log("Gridmanager: " + (gridDatas != null ? gridDatas.Count : 0) + " grids");

        // The current renderer is released while its references are still set; RemoveAllGrids then
        // only drops the references and clears the lists.
        ReleaseGridData();
        RemoveAllGrids();
        
        if (gridDatas != null)
        {
            EditorSaveData editorSaveData = GameSave.Create().Load<EditorSaveData>(string.Format("Config/{0}", GridFlags.TunerVersion), "Editor.json");

            for (int i = 0; i < gridDatas.Count; i++)
            {
                GridData gridData = gridDatas[i];
                // A grid without X steps is skipped entirely, so it gets no entry in any of the
                // three lists and later grids shift down one index.
                if(gridData.xStepArrayRaw == null)
                {
                    AugDebug.Log(string.Format("GridError - No xStep Array in {0} index:{1}", gridData.gridName, i.ToString()));
                    continue;
                }

                grids.Add(gridData);

                // A missing Z step array marks a 2D grid. The vertex count is X steps times Z
                // steps: 16 X and 12 Z steps give 192 vertices, while a 2D grid with 16 X steps
                // gives 16.
                bool is2d = gridData.zStepArrayRaw == null;
                int numVertices = gridData.xStepArrayRaw.Length;
                if(!is2d) numVertices*= gridData.zStepArrayRaw.Length;
                GridView gridview = new GridView(numVertices);
                gridViews.Add(gridview);

                // Camera state saved in the editor file is matched by grid name; without a match,
                // a default camera for the grid's kind is used.
                GridSaveData camSave = editorSaveData.gridData.Find(gd => gd.gridName == gridData.gridName);
                if(camSave == null)
                {
                    if(is2d) camSave = CameraController.instance.GetDefault2DCamera(gridData.gridName);
                    else camSave = CameraController.instance.GetDefault3DCamera(gridData.gridName);
                }
                gridSaveData.Add(camSave);               
            }
            // Shows the first kept grid; if every grid was skipped the list is empty and SetGrid
            // returns without doing anything.
            SetGrid(0);

            GridUI.VariablesScreen v = GridUI.UIController.instance.Get<GridUI.VariablesScreen>();
            if(v != null) v.ReloadData();

            GridFlags.syncedWithECU = true;
        }
        else
        {
            AugDebug.Log("Grid data is null");
        }
    }

    public GameObject GetLerpData()
    {
        if(currentRenderer != null)
        {
            return currentRenderer.lerpPoint;
        }
        return null;
    }

    public bool IsGridActive()
    {
        return currentGrid != null;
    }

    public bool IsGrid2D()
    {
        if(currentGrid == null) return false;
        return currentGrid.zStepArrayRaw == null;
    }

    public bool IsGrid3D()
    {
        if(currentGrid == null) return false;
        return currentGrid.zStepArrayRaw != null;
    }

    public void RemoveGrid(int gridIndex)        
    {
        // Removing the shown grid first clears the display. Removing one before it shifts
        // currentIndex down so it still points at the same grid: current 3, remove 1, current
        // becomes 2.
        if(currentGrid == grids[gridIndex])
        {
            SetGrid(-1);
        }
        else if(currentIndex > gridIndex)
        {
            currentIndex--;
        }
        grids.RemoveAt(gridIndex);
        gridViews.RemoveAt(gridIndex);
        gridSaveData.RemoveAt(gridIndex);
    }

    public void RemoveAllGrids()
    {
        // Drops the references without releasing the renderer, so the renderer must be released
        // first, as NewConfigLoaded does.
        currentView = null;
        currentGrid = null;
        currentRenderer = null;
        grids.Clear();
        gridViews.Clear();
        gridSaveData.Clear();        
    }

    /// <summary>
    /// Switches the shown grid. An out-of-range index such as -1 clears the display instead, an
    /// index of the grid already shown does nothing, and with no grids loaded the call is ignored.
    /// </summary>
    public void SetGrid(int gridIndex)
    {
        if(grids.Count == 0) return;

        // Any switch or clear leaves playback mode.
        GridFlags.playbackMode = false;

        if(gridIndex < 0 || gridIndex >= grids.Count)
        {
            if(currentRenderer != null)
            {
                currentRenderer.ReleaseGridData();
            }
            currentIndex = -1;
            currentGrid = null;
            currentView = null;
            currentRenderer = null;
            // Clearing the grid also removes every dial.
            DialManager.instance.RemoveAllDials();
            return; 
        }
        if(currentGrid == grids[gridIndex]) return;

        // Read before currentGrid changes, so it describes the outgoing grid; it is false when
        // nothing was shown.
        bool was2d = IsGrid2D();

        // Before the outgoing renderer is released, its selection is copied into that grid's view
        // and its camera saved into that grid's slot, so both come back when the grid is shown
        // again.
        if(currentRenderer != null)
        {
            //gridView
            currentView.selected = new List<int>(currentRenderer.selected);
            
            //gridData
            currentRenderer.ReleaseGridData();
            
            //gridSave
            if(was2d)
            {
                gridSaveData[currentIndex] = CameraController.instance.Save2DCamera(currentGrid.gridName);
            }
            else
            {
                gridSaveData[currentIndex] = CameraController.instance.Save3DCamera(currentGrid.gridName);
            }
        }

        currentIndex = gridIndex;

        currentGrid = grids[currentIndex];
        currentView = gridViews[currentIndex];

        // Sets the other kind's renderer visible only when the new grid is of that kind: going 3D
        // to 2D turns renderer2D on, while going 3D to 3D turns it off.
        if(!was2d) renderer2D.gameObject.SetActive(IsGrid2D());
        if(was2d) renderer3D.gameObject.SetActive(IsGrid3D());

        if(IsGrid2D())
        {
            currentRenderer = renderer2D;
            
            // Leaving a non-2D grid for a 2D one hides the ortho view screen and remembers whether
            // it had been open.
            CameraController.instance.Load2DCamera(gridSaveData[currentIndex]);
            if(!was2d)
            {
                renderer2D.gameObject.SetActive(true);
                orthoWasOpen = GridUI.UIController.instance.isOpen<GridUI.OrthoViewScreen>();
                if(orthoWasOpen) GridUI.UIController.instance.SetActive<GridUI.OrthoViewScreen>(false, false);
            }
        }
        else
        {
            currentRenderer = renderer3D;
     
            CameraController.instance.Load3DCamera(gridSaveData[currentIndex]);
            // Going from 2D back to 3D reopens the ortho view only if it was open before the
            // earlier switch to 2D and is closed now.
            if(was2d && orthoWasOpen && !GridUI.UIController.instance.isOpen<GridUI.OrthoViewScreen>()) GridUI.UIController.instance.SetActive<GridUI.OrthoViewScreen>(true, false);
        }

        // Loaded last, after the camera and screens are set, with the grid's stored view so its
        // earlier selection is restored.
        currentRenderer.LoadGridData(currentGrid, currentView);
    }

    /// <summary>
    /// These getters need a current renderer and throw NullReferenceException when no grid is
    /// shown.
    /// </summary>
    public int GetNumXSteps()
    {
        return currentRenderer.vx;
    }

    /// <summary>
    /// Valid only while a 3D grid is shown, since the cast to GridRenderer3D fails for any other
    /// renderer.
    /// </summary>
    public int GetNumZSteps()
    {
        return ((GridRenderer3D)currentRenderer).vy;
    }

    public float GetMaxWidth()
    {
        return currentRenderer.gridWidth;
    }

    public float GetMaxHeight()
    {
        return ((GridRenderer3D)currentRenderer).gridHeight;
    }

    /// <summary>
    /// Does nothing when no grid is shown. Turning the mode off releases and reloads the current
    /// grid, so the renderer is rebuilt from the grid data and view.
    /// </summary>
    public void SetGridManipMode(bool isActive)
    {
        if(currentRenderer != null)
        {
            Glue.GridManipulationModeEnabled(isActive);
            currentRenderer.SetGridManipMode(isActive);

            if(!isActive)
            {
                currentRenderer.ReleaseGridData();
                currentRenderer.LoadGridData(currentGrid, currentView);
            }
        }
    }

    public void ReleaseGridData()
    {
        if(currentRenderer != null)
        {
            currentRenderer.ReleaseGridData();
        }
    }

    public void HandleDragX(int x)
    {
        currentRenderer.HandleDragX(x);
    }

    public void HandleDragZ(int z)
    {
        ((GridRenderer3D)currentRenderer).HandleDragZ(z);
    }

    public void HandleAxisX(int x, bool isSelected)
    {
        currentRenderer.HandleAxisX(x, isSelected);
    }

    public void HandleAxisZ(int z, bool isSelected)
    {
        ((GridRenderer3D)currentRenderer).HandleAxisZ(z, isSelected);
    }

    /// <summary>
    /// Only the list is copied; the GridSaveData entries are shared. The shown grid's slot holds
    /// its camera from when it was loaded or last switched away from, because SetGrid saves cameras
    /// only on a switch.
    /// </summary>
    public List<GridSaveData> GetGridCameraSaveData()
    {
	    //need to return a copy
	    return new List<GridSaveData>(gridSaveData);
    }

    public void ResizeText(Transform cameraTransform)
    {
        if(currentRenderer != null)
        {
            currentRenderer.ResizeText(cameraTransform);
        }
    }

    public void LabelAllPoints(bool labelAll)
    {
        if(currentRenderer != null)
        {
            currentRenderer.LabelAllPoints(labelAll);
        }
    }

    /// <summary>
    /// Locking while grid manipulation mode is on also turns that mode off; unlocking leaves the
    /// mode as it is.
    /// </summary>
    public void LockData(bool isLocked)
    {
        dataLocked = isLocked;
        if(currentRenderer != null && GridFlags.gridManipMode && isLocked)
        {
            SetGridManipMode(false);
        }
    }

    /// <summary>
    /// Additive: starting from 1, steps of +0.1 and -0.3 give 0.8.
    /// </summary>
    public void DeltaAxisTextScale(float deltaScale)
    {
        axisTextScale += deltaScale;
        if(currentRenderer != null)
        {
            currentRenderer.SetAxisTextScale(axisTextScale);
        }
    }
    
    /// <summary>
    /// Draws the part of a live data stream between startTime and endTime into a UI line of the
    /// given size, inset by padding. Points run newest first, with X from 0 at startTime to 1 at
    /// endTime and Y from 0 at max down to -1 at min.
    /// </summary>
    public static void RenderLine(VelroTroLiveDataStream lds, UnityEngine.UI.Extensions.UILineRenderer lineRenderer, float startTime, float endTime, float width, float height, float padding, bool dymanicMinMax)
    {
        // An empty stream leaves the line as it was.
        if (lds.streamItems.Count <= 0)
			return;
		
		float paddingSide = padding / 2f;
        float timeWindow = endTime - startTime;
        float newWidth = width - padding;
        float newHeight = height - padding;
		// With dymanicMinMax the observed data range is used; otherwise the stream's fixed range
		// is used.
		float max = dymanicMinMax ? lds.dataMax : lds.max;
		float min = dymanicMinMax ? lds.dataMin : lds.min;
		
		// The existing point buffer is reused and trimmed at the end, so it grows only when more
		// points are needed.
		var points = new List<Vector2>(lineRenderer.Points);
		float divValue = max - min;
		// A flat range would divide by zero, so 1 is used instead.
		if (divValue == 0)
			divValue = 1;
		
		// iterate through data buckets
		int i = lds.streamItems.Count;
		int j = 0;
		float curTime = endTime;
		// Walks from the newest item backwards. curTime starts at endTime, so the loop runs at
		// least once, and it stops after the first item older than startTime.
		while (curTime >= startTime && --i >= 0)
		{
			VelroTroLiveDataStreamItem curItem = lds.streamItems[i];
			curTime = curItem.timeFromStart;
			
			// Items newer than the window are skipped.
			if (curTime > endTime)
				continue;
			
			float newX = (curItem.timeFromStart - startTime) / timeWindow;
            // Gives the value relative to max, clamped to the range: with max 100 and min 0, a
            // value of 25 gives (25-100)/100 = -0.75.
            float newY = Mathf.Clamp((curItem.liveDataValue - max) / divValue, -1, 0);

			// The first item before the window is moved along the segment toward the next newer
			// item until it sits at startTime. Example: next item at time 5 with y -0.2, this item
			// at time 3 with y -0.6, startTime 4 gives t 0.5, so the point lands at x 0 with y
			// -0.4. The newest item has no newer neighbour and is never moved.
			if (curTime < startTime && i < lds.streamItems.Count - 1) 
			{
				VelroTroLiveDataStreamItem nextItem = lds.streamItems[i+1];
				float nextX = (nextItem.timeFromStart - startTime) / timeWindow;
            	float nextY = Mathf.Clamp((nextItem.liveDataValue - max) / divValue, -1, 0);
				float t = (startTime - nextItem.timeFromStart) / (curItem.timeFromStart - nextItem.timeFromStart);
				newX = nextX + t * (newX - nextX);
				newY = nextY + t * (newY - nextY);
			}
			
			// X runs from paddingSide to width - paddingSide, and Y from -paddingSide at max down
			// to -(height - paddingSide) at min.
			Vector2 p = new Vector2(paddingSide + (newX * newWidth), (newY * newHeight) - paddingSide);
			
			if (j < points.Count)
				points[j] = p;
			else
				points.Add(p);
			++j;
        }
		
		// Drops points left over from a longer earlier draw.
		if (j < points.Count)
			points.RemoveRange(j, points.Count - j);
		
		lineRenderer.Points = points.ToArray();
    }

    /// <summary>
    /// Empties the line by giving it no points.
    /// </summary>
    public static void ClearLine(UnityEngine.UI.Extensions.UILineRenderer lineRenderer)
    {
        lineRenderer.Points = new Vector2[0];
    }
}
