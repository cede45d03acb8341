/*
 * Draws a data set as a 2D line graph and lets the user edit it. LoadGridData must run first: it
 * builds one Drag point per x step, a LineRenderer for each pair of neighbouring points, x-axis
 * labels and the axis lines. Until then gridData is null and Update does nothing. Mouse clicks and
 * the per-frame Update share dragSelect, firstPoint, lastPoint and lastOver to drive hover and
 * range selection. AlterSelectionHeight and InterpretDataPointCommand change the heightValues of
 * the selected points, then reposition them. HandleDragX and InterpretAxisCommand move a single x
 * step, turning a screen position into a raw x step value or the reverse, and only work while
 * grid-manip mode has created the gridHandlesX handles.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class GridRenderer2D : GridRenderer
{
    //Text
    [SerializeField]
    protected TextMesh yMinText;
    [SerializeField]
    protected TextMesh yMaxText;

    //Lines
    [SerializeField]
    protected LineRenderer lineAxis1;
    [SerializeField]
    protected LineRenderer lineAxis2;

    //Members
    protected LineRenderer[] lineRenderers;

    //MouseOver
    protected int lastOver = -1;

    /// <summary>
    /// The two ends of a drag selection, as point indexes. Their order does not matter, because
    /// SelectArray swaps them when needed.
    /// </summary>
    protected int firstPoint = -1;
    protected int lastPoint = -1;

    //Fields
    protected int leftValue;
    protected int rightValue;

    public override void Initialise()
    {
        base.Initialise();
    }

    /// <summary>
    /// Changes the heights of the selected, unlocked points. Relative adjustments act only on the
    /// initial press. Absolute ones act on the press and again once a hold has lasted more than 0.3
    /// s. Up actions, and any action while the data is locked, are ignored.
    /// </summary>
    protected override void AlterSelectionHeight(ActionManager.ActionType action, float amount, bool relativeBased)
    {
        if (GridManager.instance.dataLocked)
        {
            return;
        }

        if(action == ActionManager.ActionType.Up)
        {
            return;
        }

        if(relativeBased)
        {
            if(action != ActionManager.ActionType.Down)
            {
                return;
            }
        }

        if (action == ActionManager.ActionType.Down)
        {
            downCounter = 0f;
        }

        //Set data changed
        if(action != ActionManager.ActionType.Up)
        {
            GridFlags.gridDataChanged = true;
            idleTimer = 0;

            float valueChange = 0f;
            int intValueChange = 0;
            // Raw span of the vertical axis. It scales the step size and maps heights onto the
            // -10..10 world range.
            float rangeRaw = gridData.maxDataPointValueRaw - gridData.minDataPointValueRaw;
            if(!relativeBased)
            {
                //Only use smooth amounts when pressing hold key
                if (Input.GetKey(KeyCode.LeftShift))
                {
                    // With LeftShift held, heights move smoothly by a quarter of the range per
                    // second, using only the sign of amount.
                    valueChange = (amount > 0 ? 1 : -1) * rangeRaw * Time.deltaTime / 4f;
                }
                else
                {
                    // Otherwise amount is a percentage of the range: range 1000 and amount 5 give
                    // a step of 50.
                    valueChange = (rangeRaw * amount) / 100f;
                }

                // Non-zero steps smaller than one are pushed out to ±1, so the integer cast below
                // never turns a small request into no movement. For example, range 10 and amount 5
                // give 0.5, which becomes 1.
                if (valueChange > 0 && valueChange < 1)
                {
                    valueChange = 1;
                }
                else if (valueChange < 0 && valueChange > -1)
                {
                    valueChange = -1;
                }
                intValueChange = (int)valueChange;
            }

            for (int i = 0; i < selected.Count; i++)
            {
                //Ignore locked objects if they got into the selected list
                int index = selected[i];
                if(locked[index])
                {
                    continue;
                }

                Drag drag = heightDrag[index];

                if (relativeBased)
                {
                    // In relative mode the step is amount percent of the point's distance above
                    // the minimum. Height 600, minimum 100 and amount 10 give 50. The cast
                    // truncates, so points near the minimum may not move.
                    valueChange = (heightValues[index] - gridData.minDataPointValueRaw) * amount / 100f;
                    intValueChange = (int)valueChange;
                }

                //if the button is held down, wait a bit before moving to add some arc ease
                if (action == ActionManager.ActionType.Down || downCounter > 0.3f)
                {
                    heightValues[index] += intValueChange;
                }
                // Clamping keeps the value a valid index into dataPointHumanReadableArray, which
                // is looked up by raw height below.
                heightValues[index] = Mathf.Clamp(heightValues[index], gridData.minDataPointValueRaw, gridData.maxDataPointValueRaw);

                //Do drag movement updates
                Vector3 temp = drag.transform.position;
                // Maps the raw height onto -10..10. With minimum 100, range 1000 and height 600,
                // the result is 0.5 * 20 - 10 = 0.
                temp.y = (heightValues[index] - gridData.minDataPointValueRaw) / rangeRaw * 20f - 10f;
                drag.transform.position = temp;

                //Value Text
                drag.valueText.SetText(string.Format("{0}{1}",
                    gridData.dataPointHumanReadableArray[heightValues[index]].ToString("0.##"),
                    gridData.dataPointsValueLabel));

                //Other
                SetVertexColour(index);
                UpdateLine(index);
            }

            // Called once after the loop, not once per point.
            SetMinMax();
        }

        if(action == ActionManager.ActionType.Hold)
        {
            // Held time is counted only after this frame's move, so the first Hold frames after a
            // Down stay within the 0.3 s wait.
            downCounter += Time.deltaTime;
        }
    }

    /// <summary>
    /// Press and release bound a drag selection. On press, a nearby point starts the range and is
    /// highlighted; pressing on empty space clears the selection. On release, the range is
    /// committed as selected. Without LeftShift held, it replaces the existing selection instead of
    /// adding to it.
    /// </summary>
    protected override void ActionMouseClick(ActionManager.ActionType actionType)
    {
        if(actionType == ActionManager.ActionType.Down)
        {
            int index = GetNearestPoint(Input.mousePosition);
            if (index > -1)
            {
                dragSelect = true;

                firstPoint = lastPoint = index;
                SelectArray(firstPoint, lastPoint, SelectionType.Over);
            }
            else
            {
                DeselectAll();
            }
        }
        else if(actionType == ActionManager.ActionType.Up)
        {
            if (dragSelect)
            {
                // If the release is not near any point, the range ends at the last point the drag
                // passed over, which Update recorded in lastPoint.
                int index = GetNearestPoint(Input.mousePosition);
                if (index > -1)
                {
                    lastPoint = index;
                }

                dragSelect = false;

                if (!Input.GetKey(KeyCode.LeftShift))
                {
                    DeselectAll();
                }

                SelectArray(firstPoint, lastPoint, SelectionType.Selected);
                // The hover marker is dropped so the next Update does not clear the highlight of a
                // point that was just selected.
                lastOver = -1;
            }
        }
    }

    /// <summary>
    /// Runs every frame. It moves the live-data marker, then handles hover and drag highlighting
    /// unless grid-manip mode is on, and counts the tuning idle time.
    /// </summary>
    private void Update()
    {
        if (gridData == null)
        {
            return;
        }

        //Interpolation in Auto Select Mode, should happen every frame
        VelroTroLiveDataStreamItem liveDataItem = VelroTroManager.instance.velroTroLiveDataManager.GetDataItemFromLiveDataType(gridData.xStepLiveData);

        //Value may not exist, if it doesn't then don't show highlighting
        if (liveDataItem != null)
        {
            // The live value is in raw x step units, the same units as xStepArray.
            LerpValues(liveDataItem.rawValue);
        }

        // The below all exists for mouseover highlighting, we don't want this to be available in grid manip mode
        // going to just return early
        if (GridFlags.gridManipMode)
        {
            return;
        }

        //Swap mouseover to new point

        int index = GetNearestPoint(Input.mousePosition);
        //If dragging, then create selection
        if (dragSelect)
        {
            if (index > -1)
            {
                // The old range is cleared before the new one is drawn, so points the drag has
                // moved back over lose their highlight.
                SelectArray(firstPoint, lastPoint, SelectionType.Clear);
                lastPoint = index;
                SelectArray(firstPoint, lastPoint, SelectionType.Over);
            }
        }
        //Mouse Over
        else
        {
            //Deselect last over
            if (lastOver > -1)
            {
                // SelectionType.Clear falls through to the default case in SelectArray, which
                // restores the normal point colour.
                SelectArray(lastOver, lastOver, SelectionType.Clear);
            }
            if (index > -1)
            {
                SelectArray(index, index, SelectionType.Over);
                lastOver = index;
            }
        }

        //If tuning mode and the mouse hasn't moved in a half second
        if (GridFlags.tuningMode && idleTimer < 0.5f)
        {
            // idleTimer counts up to 0.5 s and is reset to zero by every height or command edit.
            idleTimer += Time.deltaTime;
        }

        oldMouse.x = Input.mousePosition.x;
        oldMouse.y = Input.mousePosition.y;
    }

    /// <summary>
    /// Builds the whole graph from data. It sizes the x axis, creates the points, lines and labels,
    /// and records the extreme x positions used when moving x steps. A null data set is ignored. A
    /// data set whose x step count differs from its height count is rejected and leaves gridData
    /// null.
    /// </summary>
    public override void LoadGridData(GridData data, GridView view)
    {
        if(data == null)
        {
            return;
        }

        gridData = data;
        gridView = view;

        //Display axis
        lineAxis1.gameObject.SetActive(true);
        lineAxis2.gameObject.SetActive(true);

        //Get UI Controller for easy UI Handling
        GridUI.UIController UIController = GridUI.UIController.instance;

        //Make new selected list
        selected = new List<int>();
        gridWidth = WidthConst;

        vx = data.xStepArrayRaw.Length;
        xStepArray = data.xStepArrayRaw;
        xStepConvertedArray = data.xStepArrayHumanReadable;
        // Height edits in this class are made through this reference.
        heightValues = data.dataPointsRaw;

        leftValue = xStepArray[0];
        rightValue = xStepArray[xStepArray.Length - 1];

        // The two arrays must pair one height with each x step. Returning here, after gridData is
        // set to null, keeps Update idle.
        if (vx != heightValues.Length)
        {
            AugDebug.Log("The length of x step array does not match the number of points in the height values array.");
            gridData = null;
            return;
        }

        downCounter = 0f;

        xTextArray = new TextMesh[vx];
        heightDrag = new Drag[vx];

        locked = view.locked;
        selected = new List<int>(view.selected);

        float minGap = MinGapConst;

        //WIDTH
        //Default values
        gridWidth = WidthConst;
        // World units per raw x step across the default width.
        float xPerUnit = gridWidth / (Mathf.Abs(rightValue - leftValue));

        for (int i = 1; i < vx; i++)
        {
            // Smallest on-screen gap between neighbouring points at the default width.
            float gap = Mathf.Abs(xStepArray[i] - xStepArray[i - 1]) * xPerUnit;
            if (gap < minGap)
            {
                minGap = gap;
            }
        }

        //If the gap is too small, extend the width so the gap is suitable size
        if (minGap < MinGapConst)
        {
            // Widens the grid in proportion. If the smallest gap is half of MinGapConst, the width
            // doubles.
            float newMultiplier = MinGapConst / minGap;
            gridWidth = WidthConst * newMultiplier;

            //recalc the x per unit
            xPerUnit = gridWidth / (Mathf.Abs(rightValue - leftValue));
        }

        //set the min x position
        //We base stuff off x so many times we are going to calculate it now
        float minX = -gridWidth / 2;
        gridMinX = minX;
        gridMaxX = minX + gridWidth;

        //Calculate the length of the graph if the max x values were set
        float maxPerUnit = (float)(data.maxXStepRaw - data.minXStepRaw) / Mathf.Abs(rightValue - leftValue);
        // Width the graph would have if it spanned the full minXStepRaw..maxXStepRaw range. If the
        // points cover raw 0..100 of an allowed 0..200, it is twice gridWidth.
        maxWidth = gridWidth * maxPerUnit;

        //The the smallest value but locale, or the greatest value but locale, depending on inverted or not
        int diffs = leftValue < rightValue ? data.minXStepRaw - leftValue : leftValue - data.maxXStepRaw;

        //Get the extreme min and max positions we can store the handle
        extremeMinX = gridMinX + (diffs * xPerUnit);
        // extremeMinX..extremeMaxX is the world span of the full allowed x range. HandleDragX and
        // InterpretAxisCommand convert between positions and raw steps across it. With diffs -20
        // and 0.5 units per step, extremeMinX is 10 units left of gridMinX.
        extremeMaxX = extremeMinX + maxWidth;

        //POSITIONS
        Vector3[] positions = new Vector3[vx];
        colors = new Color[vx];

        for (int i = 0; i < vx; i++)
        {
            //X
            float posX = minX;

            if (i > 0)
            {
                // Places the point by its fraction of the way from the first x step to the last.
                // This also works when the steps decrease, because both differences are then
                // negative.
                posX += (float)(xStepArray[i] - xStepArray[0]) / (xStepArray[xStepArray.Length - 1] - xStepArray[0]) * gridWidth;
            }

            //Y
            //Turn gradient into value between -10 and 10
            float posY = ((float)(heightValues[i] - data.minDataPointValueRaw)) / (data.maxDataPointValueRaw - data.minDataPointValueRaw) * 20 - 10f;

            positions[i] = new Vector3(posX, posY, 0);

            //Set Point
            Drag d = Instantiate(dragPrefab);
            d.transform.SetParent(transform, false);
            d.transform.position = positions[i];
            d.transform.localScale = new Vector3(0.8f, 0.8f, 0.8f);
            d.Initialise();

            //Get and assign floating text
            FloatingText ft = UIController.CreateFloatingText(d.ui2DParent, true);
            // dataPointHumanReadableArray is indexed by raw height, so each raw height must lie
            // within its bounds.
            ft.SetText(string.Format("{0}{1}", gridData.dataPointHumanReadableArray[heightValues[i]].ToString("0.##"), gridData.dataPointsValueLabel));

            //Either show or hide
            if(GridFlags.labelAllPoints)
            {
                ft.Show();
            }
            else
            {
                ft.Hide();
            }
                
            d.valueText = ft;
            d.id = i;
            d.x = i;

            if (locked[i])
            {
                // Locked points come from the view and are skipped by every height edit.
                d.Lock(true);
            }

            heightDrag[i] = d;
        }

        //Material
        Material material = Resources.Load("mat") as Material;

        //LINES
        lineRenderers = new LineRenderer[vx - 1];

        for (int i = 0; i < lineRenderers.Length; i++)
        {
            // Each segment is attached to the point at its left end.
            LineRenderer l = heightDrag[i].gameObject.AddComponent<LineRenderer>();
            l.material = material;
            l.positionCount = 2;
            l.startWidth = 1.0f;
            l.endWidth = 1.0f;

            lineRenderers[i] = l;
        }

        CalculateMinMax();

        // SetVertexColour(i + 1) has not yet run when UpdateLine(i) reads colors[i + 1]. Segment i
        // gets its end colour again when UpdateLine(i + 1) runs, so every segment is correct once
        // the loop ends.
        for (int i = 0; i < vx; i++)
        {
            SetVertexColour(i);
            UpdateLine(i);
            SetXAxisPosition(i, heightDrag[i].transform.position.x);
        }

        //Persistant UI

        //Axis labels x
        for (int i = 0; i < vx; i++)
        {
            // xStepConvertedArray is indexed by raw x step value, not by point index.
            string posText = xStepConvertedArray[xStepArray[i]].ToString();
            xTextArray[i] = CreateTextMesh(transform, new Vector3(positions[i].x, -12, -1), new Vector3(positions[i].x, -12, 1), Vector3.one * GridManager.instance.axisTextScale, TextAnchor.UpperCenter, posText);
        }

        //Store mouse position last frame
        oldMouse = new Vector2(Input.mousePosition.x, Input.mousePosition.y);

        //Assign text from data
        graphLabel.text = data.gridName;
        xAxisLabel1.text = data.xStepLabel;
        zAxisLabel1.text = string.Format("{0} ({1})", data.dataPointsLabel, data.dataPointsValueLabel);
        yMinText.text = data.dataPointHumanReadableArray[data.minDataPointValueRaw].ToString();
        yMaxText.text = data.dataPointHumanReadableArray[data.maxDataPointValueRaw].ToString();

        //Assign x text handles to move with Drag objects
        for (int i = 0; i < heightDrag.Length; i++)
        {
            heightDrag[i].AddTextMesh(xTextArray[i], Drag.AnchorType.X);
        }

        //Start with None Index
        lastOver = -1;

        // The base class load runs last, after all points and labels exist.
        base.LoadGridData(data, view);
    }

    /// <summary>
    /// Besides the base release, this destroys the x-axis labels that LoadGridData created.
    /// </summary>
    public override void ReleaseGridData()
    {
        base.ReleaseGridData();

        //Destroy UI
        for (int i = 0; i < xTextArray.Length; i++)
        {
            Destroy(xTextArray[i].gameObject);
        }
        xTextArray = null;
    }

    /// <summary>
    /// Only the first and last points move axis decorations. The first moves the value labels, the
    /// vertical axis, the start of the horizontal axis and the centred x-axis label. The last sets
    /// gridMaxX and the end of the horizontal axis. Any other index does nothing.
    /// </summary>
    protected void SetXAxisPosition(int index, float posX)
    {
        if (index == 0)
        {
            gridMinX = posX;

            //Set Values Pos
            Vector3 tempText = yMinText.transform.position;
            tempText.x = posX - 2;
            yMinText.transform.position = tempText;

            tempText = yMaxText.transform.position;
            tempText.x = posX - 2;
            yMaxText.transform.position = tempText;

            //set Axis1 label
            tempText = zAxisLabel1.transform.position;
            tempText.x = posX - 6;
            zAxisLabel1.transform.position = tempText;

            //Axis Lines
            lineAxis1.SetPosition(0, new Vector3(posX - 0.5f, 10, 5));
            lineAxis1.SetPosition(1, new Vector3(posX - 0.5f, -11, 5));

            lineAxis2.SetPosition(0, new Vector3(posX - 1, -11, 5));

            //Axis 2 Label
            float xPos = (gridMinX + gridMaxX) * 0.5f;
            tempText = xAxisLabel1.transform.position;
            tempText.x = xPos;
            xAxisLabel1.transform.position = tempText;
        }
        else if (index == vx - 1)
        {
            gridMaxX = posX;

            lineAxis2.SetPosition(1, new Vector3(posX + 0.5f, -11, 5));
        }
    }

    /// <summary>
    /// Point index is the end of segment index - 1 and the start of segment index. Both segments
    /// get their colours and the shared endpoint refreshed. The first and last points each touch
    /// only one segment, because segments -1 and vx - 1 do not exist.
    /// </summary>
    protected void UpdateLine(int index)
    {
        if (index == 0)
        {
            lineRenderers[0].startColor = colors[0];
            lineRenderers[0].endColor = colors[1];
            lineRenderers[0].SetPosition(0, heightDrag[0].transform.position);
        }
        else if (index == vx - 1)
        {
            lineRenderers[index - 1].startColor = colors[index - 1];
            lineRenderers[index - 1].endColor = colors[index];
            lineRenderers[index - 1].SetPosition(1, heightDrag[index].transform.position);
        }
        else
        {
            lineRenderers[index - 1].startColor = colors[index - 1];
            lineRenderers[index - 1].endColor = colors[index];
            lineRenderers[index].startColor = colors[index];
            lineRenderers[index].endColor = colors[index + 1];
            lineRenderers[index - 1].SetPosition(1, heightDrag[index].transform.position);
            lineRenderers[index].SetPosition(0, heightDrag[index].transform.position);
        }
    }

    /// <summary>
    /// Entering grid-manip mode creates one DragAxisX sphere below each point, at y -15. Its step
    /// field records which x step it moves. Leaving the mode destroys the spheres. The selection is
    /// cleared either way.
    /// </summary>
    public override void SetGridManipMode(bool isOn)
    {
        base.SetGridManipMode(isOn);

        if (GridFlags.gridManipMode)
        {
            gridHandlesX = new DragAxisX[vx];

            //instaniate handles
            for (int i = 0; i < vx; i++)
            {
                //X Only for now
                GameObject o = Instantiate(spherePrefab);
                o.transform.position = new Vector3(heightDrag[i].transform.position.x, -15, 0);
                o.transform.localScale = new Vector3(0.8f, 0.8f, 0.8f);
                DragAxisX d = o.AddComponent<DragAxisX>();
                d.Initialise();
                d.step = i;

                //Add to respective lists
                gridHandlesX[i] = d;
            }

            DeselectAll();
        }
        else
        {
            //Destroy handles
            for (int i = 0; i < gridHandlesX.Length; i++)
            {
                Destroy(gridHandlesX[i].gameObject);
            }

            gridHandlesX = null;

            DeselectAll();
        }
    }

    public override void HandleAxisX(int xStep, bool isSelected)
    {
        base.HandleAxisX(xStep, isSelected);
    }

    public override void HandleAxisZ(int zStep, bool isSelected)
    {
        base.HandleAxisZ(zStep, isSelected);
    }

    /// <summary>
    /// Applies a drag of the handle for one x step. The handle is kept at least MinGapConst from
    /// each neighbouring point, and the end points are held inside the extreme span. The point, its
    /// label, the x step value and the axis decorations then follow the handle.
    /// </summary>
    public override void HandleDragX(int step)
    {
        DragAxisX d = gridHandlesX[step];
        Vector3 temp = d.transform.position;

        // The last point may move right only as far as extremeMaxX. Every other point stays at
        // least MinGapConst left of its right neighbour.
        if (step == xTextArray.Length - 1)
        {
            if (temp.x > extremeMaxX)
            {
                temp.x = extremeMaxX;
            }
        }
        else
        {
            //Clamp to left anchor point
            if (temp.x > heightDrag[step + 1].transform.position.x - MinGapConst)
            {
                temp.x = heightDrag[step + 1].transform.position.x - MinGapConst;
            }
        }

        // The lower-bound check runs second, so when neighbours are closer than two gaps it
        // decides the final position.
        if (step == 0)
        {
            if (temp.x < extremeMinX)
            {
                temp.x = extremeMinX;
            }
        }
        else
        {
            //Clamp to right anchor point
            if (temp.x < heightDrag[step - 1].transform.position.x + MinGapConst)
            {
                temp.x = heightDrag[step - 1].transform.position.x + MinGapConst;
            }
        }

        //Set Final Pos
        d.transform.position = temp;

        //Get point
        Component point = heightDrag[step];
        temp = point.transform.position;
        temp.x = d.transform.position.x;
        point.transform.position = temp;

        //Get text
        TextMesh t = xTextArray[step];
        temp = t.transform.position;
        temp.x = d.transform.position.x;
        t.transform.position = temp;

        //update x step value
        float percent = (d.transform.position.x - extremeMinX) / (extremeMaxX - extremeMinX);
        if (gridData.xStepArrayRaw[0] > gridData.xStepArrayRaw[gridData.xStepArrayRaw.Length - 1])
        {
            percent = 1 - percent;
        }
        int newValue = gridData.minXStepRaw + Mathf.RoundToInt((gridData.maxXStepRaw - gridData.minXStepRaw) * percent);
        newValue = Mathf.Clamp(newValue, gridData.minXStepRaw, gridData.maxXStepRaw);

        xStepArray[step] = newValue;
        // The label is looked up by the new raw value, which the clamp above keeps within
        // minXStepRaw..maxXStepRaw.
        t.text = xStepConvertedArray[newValue].ToString("0.#");

        UpdateLine(step);
        SetXAxisPosition(step, d.transform.position.x);
    }

    /// <summary>
    /// Applies one selection state to every point from pointOne to pointTwo inclusive, in either
    /// order. A pointOne of -1 means no range was started, so nothing happens.
    /// </summary>
    private void SelectArray(int pointOne, int pointTwo, SelectionType selectionType)
    {
        //Can only select between two actual points
        if (pointOne == -1)
        {
            return;
        }

        //Swap lazy
        if (pointOne > pointTwo)
        {
            int t = pointOne;
            pointOne = pointTwo;
            pointTwo = t;
        }

        for (int i = pointOne; i <= pointTwo; i++)
        {
            Drag d = heightDrag[i];
            switch (selectionType)
            {
                case SelectionType.Selected:
                    // Any state other than Selected or Over, including Clear, restores the normal
                    // colour.
                    d.Select(locked[i]);
                    SelectPoint(i);
                    break;
                case SelectionType.Over:
                    d.MouseOverColour();
                    break;
                default:
                    d.MouseOutColour();
                    break;
            }
        }
    }

    /// <summary>
    /// Adds a point to the selection, keeping the list sorted ascending. Selecting a point that is
    /// already selected changes nothing. Inserting 6 into [2, 5, 9] gives [2, 5, 6, 9]. The point's
    /// value label is shown whatever the labelAllPoints setting.
    /// </summary>
    private void SelectPoint(int index)
    {
        if (selected.Contains(index))
        {
            return;
        }

        heightDrag[index].Select(locked[index]);

        //Value Text
        heightDrag[index].valueText.SetText(string.Format("{0} {1}",
                    gridData.dataPointHumanReadableArray[heightValues[index]].ToString("0.##"),
                    gridData.dataPointsValueLabel));

        heightDrag[index].valueText.Show();

        for (int i = 0; i < selected.Count; i++)
        {
            if (index < selected[i])
            {
                selected.Insert(i, index);
                CalculateMinMax();
                return;
            }
        }

        selected.Add(index);
        CalculateMinMax();
    }

    /// <summary>
    /// Removes a point from the selection if it is there. Min and max are recalculated only when
    /// something was removed.
    /// </summary>
    private void DeselectPoint(int index)
    {
        int selIndex = selected.IndexOf(index);
        if (selIndex != -1)
        {
            heightDrag[index].Deselect();
            selected.RemoveAt(selIndex);
            CalculateMinMax();
        }
    }

    /// <summary>
    /// Finds where a live x value falls along the x steps and places the marker there. Values
    /// before the first step pin it to the first point; values past the last pin it to the last.
    /// Otherwise it is placed within the segment it falls in. It needs at least two x steps and
    /// returns true on every path.
    /// </summary>
    private bool LerpValues(float x)
    {
        bool getOut = false;

        //Is before the first point
        if (GetFactor(xStepArray[0], xStepArray[1], x) < 0)
        {
            LerpGridHeight(0, 1);
            return true;
        }

        int i = 1;
        float factor = 0f;
        while (!getOut && i < xStepArray.Length)
        {
            // Stops at the first segment whose factor is at most 1. With steps [0, 10, 20] and x
            // 15, segment 1 gives 1.5 and segment 2 gives 0.5, so the marker sits halfway between
            // points 1 and 2.
            factor = GetFactor(xStepArray[i - 1], xStepArray[i], x);
            if (factor <= 1)
            {
                break;
            }
            i++;
        }

        if (i >= xStepArray.Length)
        {
            // Is Greater than Last Point
            LerpGridHeight(1, xStepArray.Length - 1);
            return true;
        }

        //Is Between Points
        LerpGridHeight(factor, i);
        return true;
    }

    /// <summary>
    /// Fraction of the way val lies from a to b. It is below 0 before a and above 1 past b,
    /// whichever of a and b is larger.
    /// </summary>
    private float GetFactor(int a, int b, float val)
    {
        return (val - a) / (b - a);
    }

    /// <summary>
    /// Places the red marker cylinder xT of the way between the screen x of points xStep - 1 and
    /// xStep, creating it on first use without its collider. In auto-select mode this clears the
    /// selection on every call, which happens each frame.
    /// </summary>
    private void LerpGridHeight(float xT, int xStep)
    {
        if (lerpPoint == null)
        {
            lerpPoint = GameObject.Instantiate(cylinderPrefab);
            Destroy(lerpPoint.GetComponent<CapsuleCollider>());
            lerpPoint.GetComponent<Renderer>().material.color = Color.red;
            lerpPoint.transform.localScale = new Vector3(0.5f, 10f, 0.5f);
        }

        float posX = heightDrag[xStep - 1].transform.position.x + (xT * (heightDrag[xStep].transform.position.x - heightDrag[xStep - 1].transform.position.x));
        lerpPoint.transform.position = new Vector3(posX, 0, 0);

        //Just in case it was previously selected
        if (GridFlags.autoSelectMode)
        {
            DeselectAll();
        }
    }

    /// <summary>
    /// Destroys the marker so the next LerpGridHeight builds it again. It always returns false.
    /// </summary>
    private bool LerpFail()
    {
        if (lerpPoint != null)
        {
            Destroy(lerpPoint);
            lerpPoint = null;
        }

        return false;
    }

    /// <summary>
    /// Returns the point whose screen position is nearest screenPoint among those under 100 pixels
    /// away, or -1 if none is. On a tie, the lower index wins.
    /// </summary>
    protected int GetNearestPoint(Vector3 screenPoint)
    {
        int index = -1;
        float closestDistance = float.MaxValue;
        for (int i = 0; i < vx; i++)
        {
            float distance = Vector2.Distance(Camera.main.WorldToScreenPoint(heightDrag[i].transform.position), screenPoint);
            //First, within bounds
            if (distance < 100)
            {
                if (distance < closestDistance)
                {
                    index = i;
                    closestDistance = distance;
                }
            }
        }
        return index;
    }

    /// <summary>
    /// Applies a typed command to every selected, unlocked point, in tuning mode only. The first
    /// character picks the operation: '=', '+' and '-' take a human-readable value converted to
    /// raw, '*' and '/' take a plain factor, and 'l', 'd' and 'i' take no argument. An empty or
    /// unparsable command is logged and leaves the heights unchanged. The data-changed flag and
    /// idle timer are still set.
    /// </summary>
    public override void InterpretDataPointCommand(string commandString)
    {
        //Check it is acceptable
        if (!GridFlags.tuningMode)
        {
            return;
        }

        GridFlags.gridDataChanged = true;
        idleTimer = 0;

        //Only done to line renders
        DoMath math = null;
        string resString = "";
        float value = 0;
        float valueUse = 0;

        try
        {
            switch (commandString[0])
            {
                case '=':

                    resString = commandString.Substring(1);
                    value = float.Parse(resString);
                    valueUse = gridData.GetRawValueFromHumanReadable(value);
                    // math is assigned only after parsing and conversion succeed, so an exception
                    // in either leaves it null and no point changes.
                    math = new DoMath(EqualsMaths);
                    break;
                case '+':

                    resString = commandString.Substring(1);
                    value = float.Parse(resString);
                    valueUse = gridData.GetRawValueFromHumanReadable(value);

                    math = new DoMath(DeltaMaths);
                    break;
                case '-':

                    resString = commandString.Substring(1);
                    value = float.Parse(resString);
                    // Subtraction reuses DeltaMaths with the raw amount negated.
                    valueUse = -gridData.GetRawValueFromHumanReadable(value);

                    math = new DoMath(DeltaMaths);
                    break;
                case '*':

                    resString = commandString.Substring(1);
                    value = float.Parse(resString);
                    valueUse = value;

                    math = new DoMath(ScaleMaths);
                    break;
                case '/':

                    resString = commandString.Substring(1);
                    // Division reuses ScaleMaths with the reciprocal of the typed factor.
                    value = 1 / float.Parse(resString);
                    valueUse = value;

                    math = new DoMath(ScaleMaths);
                    break;
                case 'l':
                    //Linear
                    math = new DoMath(LMaths);
                    break;
                case 'd':
                    //Drop
                    math = new DoMath(DMaths);
                    break;
                case 'i':
                    //Ease
                    math = new DoMath(IMaths);
                    break;
                default:
                    AugDebug.Log("Command execution failed");
                    break;
            }
        }
        catch
        {
            AugDebug.Log("Command execution failed");
        }

        if (math != null)
        {
            float rawRange = gridData.maxDataPointValueRaw - gridData.minDataPointValueRaw;
            for (int i = 0; i < selected.Count; i++)
            {
                int index = selected[i];
                if(locked[index])
                {
                    continue;
                }

                // The operation writes straight into the height array entry through the ref
                // parameter. The point index is passed as well.
                math(ref heightValues[index], valueUse, index);

                if (heightValues[index] > gridData.maxDataPointValueRaw)
                {
                    heightValues[index] = gridData.maxDataPointValueRaw;
                }
                else if (heightValues[index] < gridData.minDataPointValueRaw)
                {
                    heightValues[index] = gridData.minDataPointValueRaw;
                }

                Drag drag = heightDrag[index];
                heightValues[index] = Mathf.Clamp(heightValues[index], gridData.minDataPointValueRaw, gridData.maxDataPointValueRaw);

                //Do drag movement updates
                Vector3 temp = drag.transform.position;
                // Same -10..10 mapping as AlterSelectionHeight: raw height minus minimum, divided
                // by the range, times 20, minus 10.
                temp.y = (heightValues[index] - gridData.minDataPointValueRaw) / rawRange * 20f - 10f;
                drag.transform.position = temp;

                //Value Text
                drag.valueText.SetText(string.Format("{0}{1}",
                    gridData.dataPointHumanReadableArray[heightValues[index]].ToString("0.##"),
                    gridData.dataPointsValueLabel));

                //Other
                SetVertexColour(index);
                UpdateLine(index);
            }

            SetMinMax();
        }
    }

    /// <summary>
    /// Moves the single x step whose handle is being dragged (draggingX) by a typed command, in
    /// tuning mode only. It reads gridHandlesX, so grid-manip mode must be on. The result is
    /// clamped to the allowed raw range and kept MinGapConst away from its neighbours, then the
    /// handle, point and label are moved as in HandleDragX.
    /// </summary>
    public override void InterpretAxisCommand(string commandString)
    {
        //Check it is acceptable
        if (!GridFlags.tuningMode)
        {
            return;
        }

        GridFlags.gridDataChanged = true;
        idleTimer = 0;

        //Only done to line renders
        DoMath math = null;
        string resString = "";
        float value = 0;
        float valueUse = 0;

        try
        {
            switch (commandString[0])
            {
                case '=':
                    resString = commandString.Substring(1);
                    value = float.Parse(resString);
                    valueUse = GetXFromConverted(value);
                    math = new DoMath(EqualsMaths);
                    break;
                case '+':
                    resString = commandString.Substring(1);
                    value = float.Parse(resString);
                    valueUse = GetXFromConverted(value);
                    math = new DoMath(DeltaMaths);
                    break;
                case '-':
                    resString = commandString.Substring(1);
                    value = float.Parse(resString);
                    valueUse = GetXFromConverted(value);
                    valueUse = -valueUse;
                    math = new DoMath(DeltaMaths);
                    break;
                case '*':
                    resString = commandString.Substring(1);
                    value = float.Parse(resString);
                    valueUse = value;
                    math = new DoMath(ScaleMaths);
                    break;
                case '/':
                    resString = commandString.Substring(1);
                    value = 1 / float.Parse(resString);
                    valueUse = value;
                    math = new DoMath(ScaleMaths);
                    break;
                default:
                    AugDebug.Log("Command execution failed");
                    break;
            }
        }
        catch
        {
            AugDebug.Log("Command execution failed");
        }

        if (math != null)
        {
            float xRange = gridData.maxXStepRaw - gridData.minXStepRaw;

            int index = draggingX;

            DragAxisX d = gridHandlesX[index];
            Drag drag = heightDrag[index];
            TextMesh t = xTextArray[index];

            int newXStep = xStepArray[index];

            math(ref newXStep, valueUse, index);
            newXStep = Mathf.Clamp(newXStep, gridData.minXStepRaw, gridData.maxXStepRaw);

            // MinGapConst expressed as a fraction of the extreme span. With a span of 40 and a gap
            // of 2, this is 0.05.
            float minGapf = xRange > 0 ? MinGapConst / (extremeMaxX - extremeMinX) : 1;
            float percent = xRange > 0 ? (newXStep - gridData.minXStepRaw) / xRange : 0;

            //Where the x steps decrease from left to right, the upper bound is the left neighbour and the position is mirrored
            bool inverted = xStepArray[0] > xStepArray[xStepArray.Length - 1];

            //Check upper bounds
            if (inverted ? index > 0 : index < xStepArray.Length - 1)
            {
                // With raw range 0..200, a neighbour at 120 and a typed 125, percent 0.625 exceeds
                // 0.6 - 0.05. It becomes 0.55, which is raw step 110.
                float upperValue = xRange > 0 ? (xStepArray[inverted ? index - 1 : index + 1] - gridData.minXStepRaw) / xRange : 0;
                if (percent > upperValue - minGapf)
                {
                    percent = upperValue - minGapf;
                    // The cast truncates, so the corrected step can fall just below the exact gap
                    // boundary.
                    newXStep = gridData.minXStepRaw + (int)(percent * xRange);
                }
            }

            //Check lower bounds
            if (inverted ? index < xStepArray.Length - 1 : index > 0)
            {
                // Lower bound, checked after the upper bound, so it wins when both cannot hold.
                float lowerValue = xRange > 0 ? (xStepArray[inverted ? index + 1 : index - 1] - gridData.minXStepRaw) / xRange : 0;
                if (percent < lowerValue + minGapf)
                {
                    percent = lowerValue + minGapf;
                    newXStep = gridData.minXStepRaw + (int)(percent * xRange);
                }
            }

            // Mirrors the fraction back for decreasing x steps, so the point stays on the same
            // side as in HandleDragX.
            float newPosX = extremeMinX + (inverted ? 1 - percent : percent) * (extremeMaxX - extremeMinX);

            Vector3 temp = d.transform.position;
            temp.x = newPosX;
            d.transform.position = temp;

            temp = drag.transform.position;
            temp.x = newPosX;
            drag.transform.position = temp;

            //Get text
            temp = t.transform.position;
            temp.x = newPosX;
            t.transform.position = temp;
            t.text = xStepConvertedArray[newXStep].ToString("0.#");

            xStepArray[index] = newXStep;

            UpdateLine(index);
            SetXAxisPosition(index, newPosX);
        }
    }
}
