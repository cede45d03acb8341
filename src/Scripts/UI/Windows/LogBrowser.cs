/*
 * Plots one line per channel of selected live data streams over a time window whose right edge is
 * the latest sample of any selected stream, and lets the user pick streams, zoom and probe values
 * with the mouse. Init fills each dropdown with "None" followed by the stream names, so option n
 * maps to stream n-1, and registers the zoom keys and the scroll and mouse handlers.
 * SetWindowFromData restores the saved settings before calling Init. Update redraws every frame
 * through UpdateGraph, which skips channels with no new sample unless forced. OnWindowResized
 * derives the time span across the drawing area from zoomScale, and CoResize first runs it two
 * frames after Init.
 */
using GridUI;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;

public class LogBrowser : GameWindow
{
    [SerializeField] private RectTransform logRect = null;
    [SerializeField] private Image logFrame = null;

    [SerializeField] private Dropdown[] streamDropdowns = null;
    [SerializeField] private UILineRenderer[] streamLines = null;

    [SerializeField] private Text startTimeText = null;
    [SerializeField] private Text endTimeText = null;

    [SerializeField] private Text[] streamMaxText = null;
    [SerializeField] private Text[] streamMinText = null;
    [SerializeField] private Text[] streamCurrentText = null;

    [SerializeField] private UILineRenderer previewLine = null;
    [SerializeField] private Text[] streamSelectedText = null;

    [SerializeField] private Toggle dynamicMinMaxToggle = null;

    [SerializeField] private Text timeScaleText = null;
    [SerializeField] private LayoutElement timeScaleLayout = null;
    [SerializeField] private RectTransform spacerTransform = null;

    #region LocalDataVariables

    /// <summary>
    /// Selected stream per channel, null for None; its length equals streamDropdowns, and the line
    /// and text arrays are indexed by the same channel number.
    /// </summary>
    private VelroTroLiveDataStream[] liveDataStream;

    /// <summary>
    /// Per channel, the timeFromStart of the newest sample already drawn; UpdateGraph redraws a
    /// channel only when its newest sample is later than this, unless forced.
    /// </summary>
    private float[] previousTimeStamp;
    #endregion

    /// <summary>
    /// Step for the zoom keys and for each scroll unit, and also the lower clamp of zoomScale.
    /// </summary>
    private const float zoomScaleDelta = 0.001f;
    private const int padding = 8;
    private const int halfPadding = 4;
    private int width;
    private int height;
    /// <summary>
    /// Time units spanned by the drawing area, (width - padding) * zoomScale, set in
    /// OnWindowResized and zero before the first resize.
    /// </summary>
    private float msInWidth;
    /// <summary>
    /// Largest last-sample time over the selected streams, used as the right edge of the plotted
    /// window.
    /// </summary>
    private float endTime;
    /// <summary>
    /// Time units per pixel, kept within 0.001 to 0.1 by ChangeScale and ScrollScale and restored
    /// from save data.
    /// </summary>
    private float zoomScale = 0.003f;
    private float currentTime;
    private float previewTime;
    private bool dynamicMinMaxMode = true;
    /// <summary>
    /// Starts true so the frame alpha is set on the first UpdateGraph that finds the pointer
    /// outside the log.
    /// </summary>
    private bool logHovered = true;

    public override void SetWindowFromData(WindowSaveData windowSaveData)
    {
        /*
         * 1 - Dynamic Min/Max State
         * 2 - Zoom Scale
         * 3 - Stream 1
         * 4 - Stream 2
         * 5 - Stream 3
         * 6 - Stream 4
         */

        string[] data = windowSaveData.windowData.Split(',');
        // dynamicMinMaxMode and zoomScale are parsed before Init so the toggle and handlers start
        // from the restored values; Init also allocates liveDataStream, which the loop below
        // indexes. On a failed parse TryParse writes false or 0 to the field.
        int i = 0;
        bool.TryParse(data[i++], out dynamicMinMaxMode);
        float.TryParse(data[i++], NumberStyles.Float, CultureInfo.InvariantCulture, out zoomScale);
        Init();

        VelroTroLiveDataManager dataManager = VelroTroManager.instance.velroTroLiveDataManager;

        // Remaining entries are stream names by channel; names beyond the channel count are
        // ignored, and empty entries (such as the one after the trailing separator) or names
        // matching no stream leave that channel at None.
        for (int j = 0; i + j < data.Length; j++)
        {
            if(j < liveDataStream.Length)
            {
                string streamName = data[i + j];
                if(!string.IsNullOrEmpty(streamName))
                {
                    int streamIndex = dataManager.dataStreams.FindIndex(s => s.streamName == streamName);

                    if(streamIndex >= 0)
                    {
                        // The dropdown option is the stream index plus one because option 0 is
                        // None.
                        streamDropdowns[j].value = streamIndex + 1;
                        ChangeStream(streamIndex, j);
                    }
                }
            }
        }

        base.SetWindowFromData(windowSaveData);

        // Runs last to refresh the min/max labels and force a redraw with the restored streams.
        SetDynamicMinMax(dynamicMinMaxMode);
    }

    public override WindowSaveData GetWindowSaveData()
    {
        WindowSaveData ret = base.GetWindowSaveData();

        /*
         * 1 - Dynamic Min/Max State
         * 2 - Zoom Scale
         * 3 - Stream 1
         * 4 - Stream 2
         * 5 - Stream 3
         * 6 - Stream 4
         */

        string seperator = ",";

        string saveData = ret.windowData;
        // Appended to the base data in the order SetWindowFromData reads it: mode, zoom in
        // invariant culture so the decimal point parses in any locale, then one name per channel,
        // each followed by a comma, e.g. "True,0.003,StreamA,None,".
        saveData += dynamicMinMaxMode.ToString();
        saveData += seperator;
        saveData += zoomScale.ToString(CultureInfo.InvariantCulture);
        saveData += seperator;
        foreach (VelroTroLiveDataStream stream in liveDataStream)
        {
            saveData += (stream != null ? stream.streamName : "None");
            saveData += seperator;
        }

        ret.windowData = saveData;

        return ret;
    }

    protected override void OnWindowResized()
    {
        // Width from Window Size
        width = (int)this.logRect.sizeDelta.x;
        height = (int)this.logRect.sizeDelta.y;

        // Width of scaled drawing area
        int fWidth = width - padding;

        // Preview Line
        Vector2[] prevLine = previewLine.Points;
        // The preview line is a vertical segment at local x 0 spanning the log height; MouseClick
        // moves it horizontally through its transform.
        prevLine[0].x = 0f;
        prevLine[0].y = 0f;
        prevLine[1].x = 0f;
        prevLine[1].y = logRect.sizeDelta.y;
        previewLine.Points = prevLine;

        // Example: width 508 gives fWidth 500, and zoomScale 0.003 then gives msInWidth 1.5.
        msInWidth = fWidth * zoomScale;

        // Space for the time scale marker; it reads the marker's current minWidth, so the result
        // depends on the layout left by the previous resize.
        float scaleWidth = timeScaleLayout.minWidth + spacerTransform.sizeDelta.x - 64;
        // Pixels per time unit, which reduces to 1 / zoomScale, about 333.3 at 0.003.
        float frameSizing = fWidth / msInWidth;

        // When one time unit is wider than the space, the marker shows the largest 1/n fraction
        // that fits: scaleWidth 100 and frameSizing 333.3 give n = 4, label "0.25s" and minWidth
        // 83.3.
        if(scaleWidth < frameSizing)
        {
            float newSecondsInFrame = 1 / Mathf.Ceil(frameSizing / scaleWidth);
            timeScaleText.text = string.Format("{0:0.##}", newSecondsInFrame) + "s";
            timeScaleLayout.minWidth = newSecondsInFrame * frameSizing;
        }
        else
        {
            timeScaleText.text = "1s";
            timeScaleLayout.minWidth = frameSizing;
        }

        // Forced because msInWidth changed, even for channels with no new sample.
        UpdateGraph(true);
    }

    protected override void OnClose()
    {
        LogManager.instance.RemoveLogBrowser(this);
    }

    public void Init()
    {
        SetFocus(false);
        List<string> options = new List<string>();

        VelroTroLiveDataManager augDataManager = VelroTroManager.instance.velroTroLiveDataManager;
        // Option 0 is None and option n is dataStreams[n-1], the mapping relied on by
        // SetupDropdown's listener and SetWindowFromData.
        options.Add("None");
        augDataManager.dataStreams.ForEach(s => options.Add(s.streamName));

        liveDataStream = new VelroTroLiveDataStream[streamDropdowns.Length];
        previousTimeStamp = new float[streamDropdowns.Length];
        for (int i = 0; i < streamDropdowns.Length; i++)
        {
            SetupDropdown(streamDropdowns[i], options, i);
            // Every channel starts unbound.
            ChangeStream(-1, i);
        }

        dynamicMinMaxToggle.isOn = dynamicMinMaxMode;
        SetDynamicMinMax(dynamicMinMaxMode);
        dynamicMinMaxToggle.onValueChanged.AddListener(SetDynamicMinMax);

        ActionManager.instance.AddKeyAction(action => ChangeScale(action, zoomScaleDelta), gameObject, KeyCode.O);
        ActionManager.instance.AddKeyAction(action => ChangeScale(action, -zoomScaleDelta), gameObject, KeyCode.I);
        ActionManager.instance.AddMouseScrollAction(ScrollScale, gameObject);
        ActionManager.instance.AddMouseButtonAction(MouseClick, gameObject, 0);

        // Hidden until the mouse button is pressed over the log.
        previewLine.gameObject.SetActive(false);

        // The first OnWindowResized is deferred two frames; until it runs, width, height and
        // msInWidth stay zero.
        StartCoroutine(CoResize());
    }

    /// <summary>
    /// Stores the mode; when switching to fixed it writes each stream's max and min to the labels,
    /// while in dynamic mode UpdateGraph writes dataMax and dataMin as it redraws. It ends with a
    /// forced redraw so RenderLine gets the new mode.
    /// </summary>
    private void SetDynamicMinMax(bool state)
    {
        dynamicMinMaxMode = state;

        if(!dynamicMinMaxMode)
        {
            for (int i = 0; i < liveDataStream.Length; i++)
            {
                if(liveDataStream[i] != null)
                {
                    streamMaxText[i].text = string.Format("{0:0.0}", liveDataStream[i].max);
                    streamMinText[i].text = string.Format("{0:0.0}", liveDataStream[i].min);
                }
            }
        }

        UpdateGraph(true);
    }

    /// <summary>
    /// Acts only on key-down, clamps zoomScale to 0.001..0.1 and reruns the resize logic so
    /// msInWidth and the scale marker follow.
    /// </summary>
    private void ChangeScale(ActionManager.ActionType action, float amount)
    {
        if(action == ActionManager.ActionType.Down)
        {
            zoomScale = Mathf.Clamp(zoomScale + amount, zoomScaleDelta, 0.1f);
            OnWindowResized();
        }
    }

    /// <summary>
    /// Only applies with the pointer over the log; each scroll unit changes zoomScale by 0.001,
    /// e.g. y = -2 from 0.003 gives 0.001, the clamp floor.
    /// </summary>
    private void ScrollScale(Vector2 amount)
    {
        if(RectTransformUtility.RectangleContainsScreenPoint(logRect, Input.mousePosition))
        {
            zoomScale = Mathf.Clamp(zoomScale + (amount.y * zoomScaleDelta), zoomScaleDelta, 0.1f);
            OnWindowResized();
        }
    }

    /// <summary>
    /// A button release hides the preview line. Any other action over the log moves the line to the
    /// pointer and shows each stream's value at that time; outside the log the line is hidden.
    /// </summary>
    private void MouseClick(ActionManager.ActionType action)
    {
        if(action == ActionManager.ActionType.Up)
        {
            previewLine.gameObject.SetActive(false);
            return;
        }

        if(RectTransformUtility.RectangleContainsScreenPoint(logRect, Input.mousePosition))
        {
            if(!previewLine.gameObject.activeInHierarchy)
            {
                previewLine.gameObject.SetActive(true);
            }

            Vector2 localPoint;

            if(RectTransformUtility.ScreenPointToLocalPointInRectangle(logRect, Input.mousePosition, null, out localPoint))
            {
                Vector3 pPos = previewLine.transform.localPosition;
                pPos.x = localPoint.x;
                previewLine.transform.localPosition = pPos;

                float fWidth = width - padding;

                // Maps pointer x to a time with the right edge at endTime: fWidth 500 and x 250
                // give offset 0.5, and with endTime 10 and msInWidth 1.5, previewTime = 10 - 0.75
                // = 9.25.
                float offsetTimeLocal = 1 - (localPoint.x / fWidth);
                previewTime = endTime + (offsetTimeLocal * -msInWidth);

                for (int i = 0; i < liveDataStream.Length; i++)
                {
                    VelroTroLiveDataStream ds = liveDataStream[i];
                    // Streams with fewer than two samples, or with previewTime outside their first
                    // and last sample times, get a blank label; this guard also ensures the search
                    // below finds a bracketing pair.
                    if(ds == null || ds.streamItems.Count < 2 || previewTime < ds.streamItems[0].timeFromStart || previewTime > ds.streamItems[ds.streamItems.Count - 1].timeFromStart)
                    {
                        streamSelectedText[i].text = string.Empty;
                        continue;
                    }

                    // Leaves index at the first sample j >= 1 whose time is at or after
                    // previewTime, so samples index-1 and index bracket it.
                    int index = 1;
                    for (int j = 1; j < liveDataStream[i].streamItems.Count; j++)
                    {
                        if (liveDataStream[i].streamItems[j].timeFromStart >= previewTime)
                        {
                            break;
                        }
                        index++;
                    }

                    VelroTroLiveDataStreamItem itemLower = liveDataStream[i].streamItems[index - 1];
                    VelroTroLiveDataStreamItem itemUpper = liveDataStream[i].streamItems[index];

                    // Linear interpolation: samples at 9.0 (value 20) and 10.0 (value 30) with
                    // previewTime 9.25 give fraction 0.25 and value 22.5.
                    float quadTime = (previewTime - itemLower.timeFromStart) / (itemUpper.timeFromStart - itemLower.timeFromStart);
                    float value = itemLower.liveDataValue + (quadTime * (itemUpper.liveDataValue - itemLower.liveDataValue));

                    streamSelectedText[i].text = string.Format("{0:0.0}", value);
                }
            }
        }
        else
        {
            if (previewLine.gameObject.activeInHierarchy)
            {
                previewLine.gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Unforced, so only channels with new samples are re-rendered each frame.
    /// </summary>
    public void Update()
    {
        UpdateGraph();
    }

    public void UpdateGraph(bool force = false)
    {
        // endTime is recomputed from the streams on every call, and CalculateTimeSpan also writes
        // the end time label.
        endTime = currentTime = 0f;
        CalculateTimeSpan();
        
        for (int i = 0; i < liveDataStream.Length; i++)
        {
            VelroTroLiveDataStream stream = liveDataStream[i];
            if (stream != null && stream.streamItems.Count > 0)
            {
                int lastIndex = stream.streamItems.Count - 1;
                VelroTroLiveDataStreamItem item = stream.streamItems[lastIndex];
                // A channel whose newest sample is no later than the last one drawn is skipped
                // unless forced.
                if (item.timeFromStart <= previousTimeStamp[i])
                {
                    if (!force)
                    {
                        continue;
                    }
                }
                else
                {
                    previousTimeStamp[i] = item.timeFromStart;
                }

                // Every channel uses the shared endTime, so the lines share one time axis even
                // when a stream lags.
                GridManager.RenderLine(stream, streamLines[i], endTime - msInWidth, endTime, width, height, padding, dynamicMinMaxMode);

                if (dynamicMinMaxMode)
                {
                    streamMaxText[i].text = string.Format("{0:0.0}", stream.dataMax);
                    streamMinText[i].text = string.Format("{0:0.0}", stream.dataMin);
                }
                // The current label always shows the newest sample.
                streamCurrentText[i].text = string.Format("{0:0.0}", stream.streamItems[lastIndex].liveDataValue);
            }
        }

        // Log Frame
        bool oldLogHover = logHovered;
        // The frame is highlighted only when the pointer is over the log and this window has
        // focus; the alpha is written only when that state changes.
        logHovered = RectTransformUtility.RectangleContainsScreenPoint(logRect, Input.mousePosition) && UIController.instance.FocusWindow == this;

        if(oldLogHover != logHovered)
        {
            Color col = logFrame.color;
            col.a = logHovered ? 0.6f : 0.2f;
            logFrame.color = col;
        }
    }

    /// <summary>
    /// Listeners are removed before value is reset to 0, so the reset calls no earlier handler and
    /// repeated setup adds no duplicates; the new listener turns option i into stream i-1, so
    /// option 0 becomes -1, meaning None.
    /// </summary>
    private void SetupDropdown(Dropdown dropdown, List<string> options, int channelIndex)
    {
        dropdown.ClearOptions();
        dropdown.AddOptions(options);

        dropdown.onValueChanged.RemoveAllListeners();
        dropdown.value = 0;
        dropdown.onValueChanged.AddListener((i) => { ChangeStream(i - 1, channelIndex); });
    }

    /// <summary>
    /// Clears the channel's line; a non-negative id binds that stream, and a negative one unbinds
    /// the channel and blanks its labels and both time labels.
    /// </summary>
    private void ChangeStream(int streamID, int channelIndex)
    {
        streamLines[channelIndex].Points = new Vector2[] { };

        VelroTroLiveDataManager augDataManager = VelroTroManager.instance.velroTroLiveDataManager;

        if(streamID >= 0 && streamID <= augDataManager.dataStreams.Count)
        {
            VelroTroLiveDataStream stream = augDataManager.dataStreams[streamID];
            liveDataStream[channelIndex] = stream;
            previousTimeStamp[channelIndex] = 0f;

            if (stream.streamItems.Count > 0)
            {
                int lastIndex = stream.streamItems.Count - 1;
                VelroTroLiveDataStreamItem item = stream.streamItems[lastIndex];

                // previousTimeStamp starts at the first sample's time, so the UpdateGraph call at
                // the end draws the channel when a later sample exists.
                previousTimeStamp[channelIndex] = stream.streamItems[0].timeFromStart;

                // Dynamic mode shows the range of the held samples; fixed mode shows the stream's
                // fixed max and min.
                if (dynamicMinMaxMode)
                {
                    streamMaxText[channelIndex].text = string.Format("{0:0.0}", stream.dataMax);
                    streamMinText[channelIndex].text = string.Format("{0:0.0}", stream.dataMin);
                }
                else
                {
                    streamMaxText[channelIndex].text = string.Format("{0:0.0}", stream.max);
                    streamMinText[channelIndex].text = string.Format("{0:0.0}", stream.min);
                }

                streamCurrentText[channelIndex].text = string.Format("{0:0.0}", item.liveDataValue);
            }
        }
        else
        {
            liveDataStream[channelIndex] = null;
            previousTimeStamp[channelIndex] = 0f;

            streamMaxText[channelIndex].text = string.Empty;
            streamMinText[channelIndex].text = string.Empty;
            streamCurrentText[channelIndex].text = string.Empty;

            startTimeText.text = string.Empty;
            endTimeText.text = string.Empty;
        }

        UpdateGraph();
    }

    /// <summary>
    /// endTime becomes the largest last-item time across the channels, taking each stream's last
    /// item as its newest, or 0 when no channel has samples.
    /// </summary>
    private void CalculateTimeSpan()
    {
        endTime = 0f;
        for (int i = 0; i < liveDataStream.Length; i++)
        {
            VelroTroLiveDataStream stream = liveDataStream[i];
            if (stream != null)
            {
                if (stream.streamItems.Count > 0)
                {
                    VelroTroLiveDataStreamItem item = stream.streamItems[stream.streamItems.Count - 1];
                    if (item.timeFromStart > endTime)
                    {
                        endTime = item.timeFromStart;
                    }
                }
            }
        }

        endTimeText.text = string.Format("{0:0.0}", endTime);
    }

    private IEnumerator CoResize()
    {
        yield return null;
        yield return null;
        OnWindowResized();
    }
}
