/*
 * Base class for the grid renderers: it holds per-vertex drag handles, height indices, lock flags
 * and the selection, and shares the logic that does not depend on 2D or 3D layout. Initialise
 * binds keyboard and mouse input to virtual handlers that subclasses fill in. LoadGridData
 * restores selection and lock visuals, and ReleaseGridData destroys the handles and hides the
 * object. Min/max tracking finds the highest and lowest vertex across selected and unselected
 * sets, and SetVertexColour maps a height onto the grid's colour ramp. A group of height callbacks
 * share the DoMath signature to set, add, scale or fill values per vertex.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class GridRenderer : MonoBehaviour
{
    public float minGap = 3.5f;
    protected float MinGapConst = 3.5f;
    protected float WidthConst = 80f;
    protected GridData gridData;
    protected GridView gridView;
    /// <summary>
    /// Not serialized, so each instance starts at 20 rather than at a saved inspector value.
    /// </summary>
    [NonSerialized]
    public int vx = 20; // number of steps in X
    public float gridWidth;
    public float maxWidth;
    /// <summary>
    /// graphLabel is also the source of material and font for every label made by CreateTextMesh,
    /// so it must be assigned.
    /// </summary>
    [SerializeField]
    protected TextMesh graphLabel;
    [SerializeField]
    protected TextMesh xAxisLabel1;
    [SerializeField]
    protected TextMesh zAxisLabel1;
    /// <summary>
    /// Destroyed and set to null by ReleaseGridData; GridManager.GetLerpData hands it out.
    /// </summary>
    [NonSerialized]
    public GameObject lerpPoint;

    //logic for device test mode 1 steps
    protected int[] xStepArray; 
    /// <summary>
    /// Searched by GetXFromConverted, which expects the values in ascending order.
    /// </summary>
    protected float[] xStepConvertedArray;

    /// <summary>
    /// Per-vertex indices into the grid's human-readable value table (see LoadGridData), not the
    /// readable values themselves; the height callbacks read and write these.
    /// </summary>
    protected int[] heightValues;
    /// <summary>
    /// One drag handle per vertex. It is null after ReleaseGridData, so anything that indexes it
    /// needs a loaded grid.
    /// </summary>
    protected Drag[] heightDrag;
    protected TextMesh[] xTextArray;    //top labels (if grid requires)
    protected TextMesh[] zTextArray;    //ditto
    protected TextMesh[] xTextArray2;   //lower labels (if grid requires)
    protected TextMesh[] zTextArray2;   //ditto
    protected DragAxisX[] gridHandlesX;

    /// <summary>
    /// Axis being dragged in grid manipulation mode, or -1 for none; the axis handlers set at most
    /// one of the two at a time.
    /// </summary>
    protected int draggingX = -1;
    protected int draggingZ = -1;

    protected Color[] colors;               //colors in the point above
    /// <summary>
    /// Must stay in ascending vertex order, because CalculateMinMax, LoadGridData and
    /// LabelAllPoints walk it with a single cursor that advances only on a match.
    /// </summary>
    public List<int> selected;              //the grid points that are currently selected
    public bool[] locked;                   //hidden locked flags, that are displayed on selection

    protected GUIStyle selectStyle;         //style for when you hover over a grid vertex

    protected int hiVert, loVert;           // keep track of the hi and lowest vertex (in grid mode, the lowest maps to blue, hi maps to red - otherwise it's hi, mid, lo)
    /// <summary>
    /// loSelect and hiSelect index into selected, while loUnselect and hiUnselect are vertex
    /// indices; CalculateMinMax fills them and SetMinMax combines them.
    /// </summary>
    protected int loSelect, hiSelect, loUnselect, hiUnselect;                           //utility quick search index so deselect doesn't always need to check entire array
    
    protected Vector2 oldMouse;
    protected bool canSelect;               //cache whether or not a new selection can be made 
    protected float idleTimer;                              //cache time the mouse has spent idling without moving
    protected float downCounter;
    protected bool mapLoaded;

    protected bool updateEEPROMRequest;     //USB - cached value so that EEPROM writes are moved to the next FixedUpdate
    protected bool dragSelect;              //cache whether or not you just wrote a value, so you can't select another vertex

    protected float gridMinX;
    protected float gridMaxX;
    protected float extremeMinX;
    protected float extremeMaxX;
    
    protected Drag dragPrefab;
    protected GameObject spherePrefab;
    protected GameObject cylinderPrefab;
    
    /// <summary>
    /// Binds keys on this object. Up/Down pass 0.01 and -0.01 with relativeBased false, and Q/A
    /// pass 5 and -5 with relativeBased true. L and U lock and unlock the selection, C opens the
    /// command window, and mouse button 0 goes to ActionMouseClick. What a height change does is
    /// left to each subclass's AlterSelectionHeight.
    /// </summary>
    public virtual void Initialise()
    {
        ActionManager.instance.AddKeyAction( (action)=>AlterSelectionHeight(action,   0.01f, false), gameObject, KeyCode.UpArrow);
        ActionManager.instance.AddKeyAction( (action)=>AlterSelectionHeight(action,  -0.01f, false), gameObject, KeyCode.DownArrow);
        ActionManager.instance.AddKeyAction( (action)=>AlterSelectionHeight(action,   5f, true), gameObject, KeyCode.Q);
        ActionManager.instance.AddKeyAction( (action)=>AlterSelectionHeight(action,  -5f, true), gameObject, KeyCode.A);
        ActionManager.instance.AddKeyAction( (action)=>ActionLockedSelected(action, true), gameObject, KeyCode.L);
        ActionManager.instance.AddKeyAction( (action)=>ActionLockedSelected(action, false), gameObject, KeyCode.U);
        ActionManager.instance.AddKeyAction(ActionCommandWindow, gameObject, KeyCode.C);

        ActionManager.instance.AddMouseButtonAction(ActionMouseClick, gameObject, 0);

        selected = new List<int>();
        
        // Prefabs are loaded by name from a Resources folder, and a missing asset gives null.
        dragPrefab = Resources.Load<Drag>("DataPointPrefab");
        spherePrefab = Resources.Load<GameObject>("HandleSphere");
        cylinderPrefab = Resources.Load<GameObject>("MarkerCylinder");

        
        selectStyle = new GUIStyle();
        selectStyle.normal.textColor = new Color(1.0f, 1.0f, 1.0f, 1f);
        selectStyle.normal.background = Resources.Load<Texture2D>("LabelBackground");
    }

    /// <summary>
    /// Needs hiVert and loVert set by CalculateMinMax, and colors sized to the vertex count.
    /// </summary>
    protected void SetVertexColour(int i)
    {     
        float lerp;
        // On a flat grid (equal raw values at hiVert and loVert) only absolute height counts,
        // mapping y -10..10 to 0.35..0.65. Otherwise 70% comes from the position between loVert
        // and hiVert and 30% from absolute height, so y 10 at hiVert gives 0.7 + 0.3 = 1.
        if(gridData.dataPointsRaw[hiVert]==gridData.dataPointsRaw[loVert])
        {
            lerp = 0.35f + 0.3f * ((heightDrag[i].transform.position.y + 10) / 20.0f);
        }
        else
        {
            lerp = 0.7f * ((heightDrag[i].transform.position.y - heightDrag[loVert].transform.position.y) / (heightDrag[hiVert].transform.position.y - heightDrag[loVert].transform.position.y));          
            lerp += 0.3f * ((heightDrag[i].transform.position.y + 10) / 20.0f);
        }
     
        

        // Finds the colour segment: the first key whose next scalar is above lerp, clamped to the
        // last segment. With scalars {0, 0.5, 1} and lerp 0.75, key is 1 and the local lerp is
        // (0.75-0.5)/0.5 = 0.5, so the colour is halfway between colors[1] and colors[2].
        int key = 0;
        for(; key < gridData.colourScalar.Length-1; key++)
        {
            if(lerp < gridData.colourScalar[key+1])
            {
                break;
            }
        }

        // A two-entry ramp has a single segment.
        if(gridData.colourScalar.Length == 2)
        {
            key = 0;
        }
        else if(key == gridData.colourScalar.Length-1)
        {
            key--;
        }
        
        lerp = (lerp-gridData.colourScalar[key]) / (gridData.colourScalar[key+1]-gridData.colourScalar[key]);
        colors[i] = gridData.colors[key] + (lerp*(gridData.colors[key+1] - gridData.colors[key]));
    }

    public void CanSelectGrid(bool canSelect)
    {
        this.canSelect = canSelect;
    }

    /// <summary>
    /// Picks the overall highest and lowest vertex by comparing the extreme selected vertex with
    /// the extreme unselected one; with nothing selected, the unselected extremes are used
    /// directly.
    /// </summary>
    protected void SetMinMax()
    {
        if(selected.Count > 0)
        {
            hiVert = heightDrag[selected[hiSelect]].transform.position.y > heightDrag[hiUnselect].transform.position.y ? selected[hiSelect] : hiUnselect;
            loVert = heightDrag[selected[loSelect]].transform.position.y < heightDrag[loUnselect].transform.position.y ? selected[loSelect] : loUnselect;
        }
        else
        {
            hiVert = hiUnselect;
            loVert = loUnselect;
        }

        //Error catching
        if(heightDrag[hiVert].transform.position.y < heightDrag[loVert].transform.position.y)
        {
            AugDebug.Log("hiVert < loVert: ERROR");
        }
    }

    /// <summary>
    /// Recomputes the extremes in one pass over all vertices, splitting them into selected and
    /// unselected as it goes. With no selection every vertex counts as unselected, and
    /// hiSelect/loSelect then hold vertex indices that SetMinMax ignores.
    /// </summary>
    protected void CalculateMinMax()
    {
        hiVert = loVert = 0;
        hiUnselect = loUnselect = -1;
        hiSelect = loSelect = -1;

        if(selected.Count > 0)
        {
            int selectedIndex = 0;
            for(int ki = 0; ki < heightDrag.Length; ki ++)
            {
                if(selectedIndex < selected.Count && ki == selected[selectedIndex])
                {
                    if(hiSelect == -1 || heightDrag[selected[selectedIndex]].transform.position.y > heightDrag[selected[hiSelect]].transform.position.y) hiSelect = selectedIndex;
                    if(loSelect == -1 || heightDrag[selected[selectedIndex]].transform.position.y < heightDrag[selected[loSelect]].transform.position.y) loSelect = selectedIndex; 
                    selectedIndex++;
                }
                else
                {
                    if(hiUnselect == -1 || heightDrag[ki].transform.position.y > heightDrag[hiUnselect].transform.position.y) hiUnselect = ki;
                    if(loUnselect == -1 || heightDrag[ki].transform.position.y < heightDrag[loUnselect].transform.position.y) loUnselect = ki;
                }
            }
        }
        else
        {
            for(int ki = 0; ki < heightDrag.Length; ki++)
            {
                if(hiUnselect == -1 || heightDrag[ki].transform.position.y > heightDrag[hiUnselect].transform.position.y) hiUnselect = hiSelect = ki;
                if(loUnselect == -1 || heightDrag[ki].transform.position.y < heightDrag[loUnselect].transform.position.y) loUnselect = loSelect = ki;
            }
        }
        
        // A set with no members, such as the unselected set when every vertex is selected, leaves
        // its index at -1. Clamping it to 0 keeps array reads in range. The result is still right,
        // because vertex 0 then belongs to the other set, whose extreme already bounds it.
        loSelect = Mathf.Max(loSelect, 0);
        hiSelect = Mathf.Max(hiSelect, 0);
        loUnselect = Mathf.Max(loUnselect, 0);
        hiUnselect = Mathf.Max(hiUnselect, 0); 

        SetMinMax();
    }
    
    protected void ActionLockedSelected(ActionManager.ActionType action, bool isLocked)
    {
        if(action == ActionManager.ActionType.Down)
        {
            LockSelected(isLocked);
        }
    }
    
    /// <summary>
    /// Sets both the lock look of each selected handle and its locked flag. Locking then clears the
    /// selection, while unlocking keeps it.
    /// </summary>
    protected void LockSelected(bool isLocked)
    {
        if(selected.Count == 0) return;
        for(int ki=0; ki<selected.Count; ki++)
        {
            heightDrag[selected[ki]].Lock(isLocked);
            locked[selected[ki]] = isLocked;
        }
        if(isLocked) DeselectAll();
    }

    /// <summary>
    /// Locked vertices are shown locked again instead of plainly deselected. hiVert and loVert
    /// become -1, so CalculateMinMax must run before they are read again.
    /// </summary>
    protected virtual void DeselectAll()
    {
        hiVert = -1;
        loVert = -1;
        int index;

        for(int ki = 0; ki < selected.Count; ki++)
        {
            index = selected[ki];
            if(!locked[index])
            {
                heightDrag[index].Deselect();
            }
            else
            {
                heightDrag[index].Lock(true);
            }
        }

        selected.Clear();
    }

    /// <summary>
    /// Parents without keeping world position, then sets the world position and turns the label to
    /// face lookAt; character size 0.7 and font size 20 are fixed.
    /// </summary>
    protected TextMesh CreateTextMesh(Transform parent, Vector3 position, Vector3 lookAt, Vector3 scale, TextAnchor anchor, string text)
    {
        GameObject go = new GameObject();
        go.transform.SetParent(parent, false);
        go.transform.localScale = scale;
        go.transform.position = position;
        go.transform.LookAt(lookAt);

        TextMesh textMesh = go.AddComponent<TextMesh>();
        textMesh.text = text;
        textMesh.GetComponent<Renderer>().materials = graphLabel.GetComponent<Renderer>().materials;
        textMesh.font = graphLabel.font;
        textMesh.characterSize = 0.7f;
        textMesh.anchor = anchor;
        textMesh.fontSize = 20;

        return textMesh;
    }
    
    /// <summary>
    /// Base part of loading: shows the object and restores selection and lock looks. heightDrag,
    /// heightValues and locked must already match the new grid. Each selected vertex's label shows
    /// its readable value to at most two decimals plus the units label, e.g. 12.5 with units kPa
    /// gives "12.5 kPa".
    /// </summary>
    public virtual void LoadGridData(GridData grid, GridView view)
    {
        gameObject.SetActive(true);

        int i = 0;
        if(selected.Count > 0)
        {
            for(int ki = 0; ki < locked.Length; ki++)
            {
                if(i < selected.Count && ki == selected[i])
                { 
                    heightDrag[ki].valueText.SetText(grid.dataPointHumanReadableArray[heightValues[ki]].ToString("0.##") + " " + grid.dataPointsValueLabel);
                    heightDrag[ki].Select(locked[ki]);
                    i++;
                }
                else
                {
                    if(locked[ki])
                    {
                        heightDrag[ki].Lock(locked[ki]);
                    }
                }
            }       
        }
        else
        {
            for(int ki = 0; ki < locked.Length; ki++)
            {
                if(locked[ki])
                {
                    heightDrag[ki].Lock(locked[ki]);
                }
            }
        }
    }

    /// <summary>
    /// Turns off grid manipulation first, then recycles every value label, destroys every handle
    /// and the lerp point, and clears the selection. Any selection to keep must be copied out
    /// before this call, as GridManager.SetGrid does.
    /// </summary>
    public virtual void ReleaseGridData()
    {
        if(GridFlags.gridManipMode) SetGridManipMode(false);

        for(int ki = 0; ki < heightDrag.Length; ki++)
        {
            GridUI.UIController.instance.RecycleFloatingText(heightDrag[ki].valueText);
            Destroy(heightDrag[ki].gameObject);
        }
        heightDrag = null;
        selected.Clear();
        Destroy(lerpPoint);
        lerpPoint = null;
        gridView = null;
        gridData = null;

        gameObject.SetActive(false);
    }

    /// <summary>
    /// Also cancels any axis drag in progress.
    /// </summary>
    public virtual void SetGridManipMode(bool isOn)
    {
        GridFlags.gridManipMode = isOn;
        draggingX = -1;
        draggingZ = -1;
    }
    
    /// <summary>
    /// Selecting an axis clears the vertex selection and makes this the only dragged axis; a call
    /// with isSelected false changes nothing.
    /// </summary>
    public virtual void HandleAxisX(int xStep, bool isSelected)
    {
        if(isSelected)
        {
            DeselectAll();
            draggingX = xStep; draggingZ = -1;
        }
    }

    public virtual void HandleAxisZ(int zStep, bool isSelected)
    {   
        if(isSelected) 
        {
            DeselectAll();
            draggingZ = zStep; draggingX = -1;
        }
    }

    #region OVERLOADED FUNCTIONS
    
    public virtual void HandleDragX(int step) {}

    public virtual void HandleDragZ(int step) {}

    public virtual void ResizeText(Transform cameraTransform) {} 

    protected virtual void AlterSelectionHeight(ActionManager.ActionType action, float amount, bool relativeBased) 
    {
    }   

    /// <summary>
    /// On key down, opens the command screen and routes the entered text to the axis or data-point
    /// interpreter depending on grid manipulation mode, then gives the screen focus.
    /// </summary>
    protected virtual void ActionCommandWindow(ActionManager.ActionType actionType)
    {
        if(actionType == ActionManager.ActionType.Down)
        {
            GridUI.CommandScreen command = GridUI.UIController.instance.SetActive<GridUI.CommandScreen>(true, false);

            if(GridFlags.gridManipMode)
            {
                command.SetCommand(InterpretAxisCommand, "Enter Text...");
            }
            else
            {
                command.SetCommand(InterpretDataPointCommand, "Enter Text...");
            }
            GridUI.UIController.instance.FocusWindow = command;
        }
    }

    protected virtual void ActionMouseClick(ActionManager.ActionType actionType){}

    public virtual void InterpretDataPointCommand(string commandString){}

    public virtual void InterpretAxisCommand(string commandString){}
    
    /// <summary>
    /// The base scales only the top X labels, so xTextArray must already be built.
    /// </summary>
    public virtual void SetAxisTextScale(float scale)
    {
        SetTextArrayScale(xTextArray, Vector3.one * scale);
    }

    #endregion
    #region HELPER FUNCTIONS

    protected void SetTextArrayScale(TextMesh[] text, Vector3 scale)
    {
        for(int ki = 0; ki < text.Length; ki++)
        {
            text[ki].transform.localScale = scale;
        }
    }

    /// <summary>
    /// Returns the first X step whose converted value is at or above val; values outside the range
    /// clamp to the ends. With {0, 10, 20}, 12 gives 2, -5 gives 0 and 25 gives 2.
    /// </summary>
    protected int GetXFromConverted(float val)
    {
        if(val <= xStepConvertedArray[0]) return 0;
        if(val >= xStepConvertedArray[xStepConvertedArray.Length-1]) return xStepConvertedArray.Length-1;
        
        for(int ki = 0; ki < xStepConvertedArray.Length; ki++)
        {
            if(xStepConvertedArray[ki] >= val)
            {
                return ki;
            }
        }
        return 0;
    }

    /// <summary>
    /// With labelAll every value label is shown; otherwise only selected vertices keep theirs, and
    /// all are hidden when nothing is selected.
    /// </summary>
    public void LabelAllPoints(bool labelAll)
    {
        int selectedIndex = 0;
        if(labelAll)
        {
            for(int ki = 0; ki < heightDrag.Length; ki++)
            {
                heightDrag[ki].valueText.Show();
            }
            return;
        }
        else
        {
            if(selected.Count == 0)
            {
                for(int ki = 0; ki < heightDrag.Length; ki++)
                {
                    heightDrag[ki].valueText.Hide();
                }
                return;
            }
            else
            {
                for(int ki = 0; ki < heightDrag.Length; ki ++)
                {
                    if(selectedIndex < selected.Count && selected[selectedIndex] == ki)
                    {
                        selectedIndex++; heightDrag[ki].valueText.Show();
                    }
                    else
                    {
                        heightDrag[ki].valueText.Hide();
                    }
                }
            }
        }
    }

    #endregion

    protected enum SelectionType
    {
        Clear,
        Over,
        Selected
    }

    /// <summary>
    /// DoMath is the common shape of the height callbacks below: value is changed in place from
    /// input and the vertex index.
    /// </summary>
    protected delegate int DoConvert(float input);
    protected delegate void DoMath(ref int value, float input, int index);

    /// <summary>
    /// Truncates toward zero: input 3.9 gives 3, and -3.9 gives -3.
    /// </summary>
    protected void EqualsMaths(ref int value, float input, int index)
    {
        value = (int)input;
    }

    protected void DeltaMaths(ref int value, float input, int index)
    {
        value += (int)input;
    }

    /// <summary>
    /// Scaling truncates too: 10 times 1.25 gives 12.
    /// </summary>
    protected void ScaleMaths(ref int value, float input, int index)
    {
        value = (int)(value * input);
    }

    //insert the same value twice for every xstep
    protected void LMaths(ref int value, float input, int index)
    {
        // input is ignored. Any index not at the start of an X row copies the height at index - 1:
        // with 4 X steps, index 4 keeps its value while 5, 6 and 7 take heightValues[4], [5] and
        // [6].
        int numVals = gridData.xStepArrayRaw.Length;
        float idx = (float)index / numVals;
        int rounded = (int)idx;
        if(index != 0 && idx != rounded)
        {
            value = heightValues[index - 1];
        }
    }

    //handled for us in 3d arrays.
    protected void DMaths(ref int value, float input, int index)
    {
        // Input is ignored. The first row keeps its values, and each later vertex copies the one
        // at the same X in the previous row: with 4 X steps, index 6 takes heightValues[2].
        if(index >= gridData.xStepArrayRaw.Length)
        {
            value = heightValues[index-gridData.xStepArrayRaw.Length];
        }
    }

    //the midpoint between the previous z steps is what you would expect
    protected void IMaths(ref int value, float input, int index)
    {
        // Input is ignored. The first two rows are kept, and from the third row on each vertex
        // continues the slope along Z from the two rows before it, scaled by the next Z gap.
        // Example: 4 X steps, Z steps {0, 10, 30}, index 9 gives z 2; heightValues[5] 20 and [1]
        // 10 give a change of 10 over a gap of 10, so 1 per Z unit; times 20 gives 20, so the
        // value becomes 40.
        if(index >= gridData.xStepArrayRaw.Length * 2)
        {
            int changeVal = heightValues[index - gridData.xStepArrayRaw.Length] - heightValues[index - (2*gridData.xStepArrayRaw.Length)];
            int z = index / gridData.xStepArrayRaw.Length;
            int z2_to_z1_scale = gridData.zStepArrayRaw[z] - gridData.zStepArrayRaw[z-1];
            int prevZ = z-1;
            int prevPrevZ = z-2;
            
            float zGap = (float)changeVal / (gridData.zStepArrayRaw[prevZ]-gridData.zStepArrayRaw[prevPrevZ]);
            int addval = (int)(zGap * z2_to_z1_scale);
            value = heightValues[index - gridData.xStepArrayRaw.Length] + addval;
        }
    }
}
