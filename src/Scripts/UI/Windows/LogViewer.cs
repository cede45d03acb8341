/*
 * Draws selected live data streams in a time window centred on a time held by the owning
 * LogScreen, which also supplies the zoom scale and the min/max mode. Initialise must run first:
 * it stores the LogScreen, fills the dropdowns with "None" plus the stream names, and sizes the
 * drawing area from logRect. UpdateZoom and UpdateLog redraw the lines, and SetCurrentData shows
 * each stream's value at the centre time. A click moves the centre time to the clicked point and
 * asks the LogScreen to refresh all logs. CalculateTimeSpan and GetLatestTimeStamp report this
 * viewer's data range.
 */
using GridUI;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;

public class LogViewer : MonoBehaviour
{
    [SerializeField] private RectTransform logRect = null;

    [SerializeField] private Dropdown[] streamDropdowns = null;
    [SerializeField] private UILineRenderer[] streamLines = null;
    
    [SerializeField] private Text[] streamMaxText = null;
    [SerializeField] private Text[] streamMinText = null;
    [SerializeField] private Text[] streamCurrentText = null;
    [SerializeField] private UILineRenderer previewLine = null;

    #region LocalDataVariables

    /// <summary>
    /// Stream bound to each channel, null for None, indexed like the dropdowns, lines and labels.
    /// </summary>
    private VelroTroLiveDataStream[] liveDataStream;
    /// <summary>
    /// Per channel, the newest sample time already drawn, compared in UpdateLog to skip unchanged
    /// channels.
    /// </summary>
    private float[] previousTimeStamp;

    #endregion

    /// <summary>
    /// Time units across the drawing area; halfMsInWidth is the span on each side of the centre
    /// time.
    /// </summary>
    public float msInWidth { get; private set; }

    private const int padding = 8;
    private const int halfPadding = 4;
    private int width;
    private int height;

    public float halfMsInWidth;

    private LogScreen logScreen;

    public void Initialise(LogScreen logScreen)
    {
        this.logScreen = logScreen;

        List<string> options = new List<string>();

        VelroTroLiveDataManager augDataManager = VelroTroManager.instance.velroTroLiveDataManager;
        options.Add("None");
        augDataManager.dataStreams.ForEach(s => options.Add(s.streamName));

        liveDataStream = new VelroTroLiveDataStream[streamDropdowns.Length];
        previousTimeStamp = new float[streamDropdowns.Length];

        for (int i = 0; i < streamDropdowns.Length; i++)
        {
            SetupDropdown(streamDropdowns[i], options, i);
            ChangeStream(-1, i);
        }

        ActionManager.instance.AddMouseButtonAction(MouseClick, gameObject, 0);

        // width and height are read only here; UpdateZoom reuses them.
        width = (int)logRect.sizeDelta.x;
        height = (int)logRect.sizeDelta.y;

        int fWidth = width - padding;

        Vector2[] prevLine = previewLine.Points;
        prevLine[0].x = 0f;
        prevLine[0].y = 0f;
        prevLine[1].x = 0f;
        prevLine[1].y = logRect.sizeDelta.y;
        previewLine.Points = prevLine;

        // Example: width 508 and zoomScale 0.003 give msInWidth 1.5 and halfMsInWidth 0.75.
        msInWidth = fWidth * logScreen.zoomScale;
        halfMsInWidth = msInWidth * 0.5f;
    }

    public void SetWindowFromData(WindowSaveData windowSaveData)
    {
    }

    public WindowSaveData GetWindowSaveData()
    {
        WindowSaveData ret = new WindowSaveData();

        return ret;
    }

    /// <summary>
    /// Recomputes the span for a new zoom scale using the width from Initialise, then forces a
    /// redraw.
    /// </summary>
    public void UpdateZoom(float zoomScale)
    {
        msInWidth = (width - padding) * zoomScale;
        halfMsInWidth = msInWidth * 0.5f;
        UpdateLog(true);
    }

    private void MouseClick(ActionManager.ActionType action)
    {
        if(action == ActionManager.ActionType.Down)
        {
            if (RectTransformUtility.RectangleContainsScreenPoint(logRect, Input.mousePosition))
            {
                Vector2 localPoint;

                if (RectTransformUtility.ScreenPointToLocalPointInRectangle(logRect, Input.mousePosition, null, out localPoint))
                {
                    float fWidth = width - padding;

                    // Moves the centre time so the clicked point becomes the centre: offset 0.5
                    // leaves it unchanged, and with fWidth 500 and msInWidth 1.5, x 379 gives
                    // offset 0.75 and moves currentTime forward by 0.375.
                    float offsetTimeLocal = ((localPoint.x - halfPadding) / fWidth);
                    logScreen.currentTime = logScreen.currentTime + ((offsetTimeLocal - 0.5f) * msInWidth);
                    // currentTime belongs to the LogScreen, so every log is refreshed, not only
                    // this one.
                    logScreen.UpdateAllLogs();
                }
            }
        }
    }

    /// <summary>
    /// Uses the same skip rule as previousTimeStamp describes unless forced, and draws from
    /// currentTime - halfMsInWidth to currentTime + halfMsInWidth.
    /// </summary>
    public void UpdateLog(bool force = false)
    {
        for (int i = 0; i < liveDataStream.Length; i++)
        {
            VelroTroLiveDataStream stream = liveDataStream[i];
            if (stream != null && stream.streamItems.Count > 0)
            {
                int lastIndex = stream.streamItems.Count - 1;
                VelroTroLiveDataStreamItem item = stream.streamItems[lastIndex];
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

                GridManager.RenderLine(stream, streamLines[i], logScreen.currentTime - halfMsInWidth, logScreen.currentTime + halfMsInWidth, width, height, padding, logScreen.dynamicMinMaxMode);

                if (logScreen.dynamicMinMaxMode)
                {
                    streamMaxText[i].text = string.Format("{0:0.0}", stream.dataMax);
                    streamMinText[i].text = string.Format("{0:0.0}", stream.dataMin);
                }

                // SetCurrentData refreshes the current-value labels of every channel, not only
                // channel i.
                SetCurrentData();
            }
        }
    }

    private void SetupDropdown(Dropdown dropdown, List<string> options, int channelIndex)
    {
        dropdown.ClearOptions();
        dropdown.AddOptions(options);

        dropdown.onValueChanged.RemoveAllListeners();
        dropdown.value = 0;
        // The option index is passed unchanged; ChangeStream treats 0 as None and maps n to
        // dataStreams[n-1].
        dropdown.onValueChanged.AddListener((i) => { ChangeStream(i, channelIndex); });
    }

    /// <summary>
    /// Clears the channel's line. An id from 1 to the stream count binds dataStreams[id-1]; any
    /// other id unbinds the channel and blanks its labels. previousTimeStamp starts at the first
    /// sample's time.
    /// </summary>
    private void ChangeStream(int streamID, int channelIndex)
    {
        streamLines[channelIndex].Points = new Vector2[] { };

        VelroTroLiveDataManager augDataManager = VelroTroManager.instance.velroTroLiveDataManager;

        if (streamID > 0 && streamID <= augDataManager.dataStreams.Count)
        {
            VelroTroLiveDataStream stream = augDataManager.dataStreams[streamID - 1];
            liveDataStream[channelIndex] = stream;
            previousTimeStamp[channelIndex] = 0f;

            if (stream.streamItems.Count > 0)
            {
                previousTimeStamp[channelIndex] = stream.streamItems[0].timeFromStart;

                if (logScreen.dynamicMinMaxMode)
                {
                    streamMaxText[channelIndex].text = string.Format("{0:0.0}", stream.dataMax);
                    streamMinText[channelIndex].text = string.Format("{0:0.0}", stream.dataMin);
                }
                else
                {
                    streamMaxText[channelIndex].text = string.Format("{0:0.0}", stream.max);
                    streamMinText[channelIndex].text = string.Format("{0:0.0}", stream.min);
                }

                SetCurrentData();
            }
        }
        else
        {
            liveDataStream[channelIndex] = null;
            previousTimeStamp[channelIndex] = 0f;

            streamMaxText[channelIndex].text = string.Empty;
            streamMinText[channelIndex].text = string.Empty;
            streamCurrentText[channelIndex].text = string.Empty;
        }

        // Forced so the new channel is drawn at once, even with a single sample.
        UpdateLog(true);
    }

    /// <summary>
    /// min is the earliest first-sample time and max the latest last-sample time across the
    /// channels; with no channel holding samples, min stays float.MaxValue and max float.MinValue,
    /// so min &gt; max means no data.
    /// </summary>
    public void CalculateTimeSpan(out float min, out float max)
    {
        min = float.MaxValue;
        max = float.MinValue;

        for (int i = 0; i < liveDataStream.Length; i++)
        {
            VelroTroLiveDataStream stream = liveDataStream[i];
            if (stream != null)
            {
                if (stream.streamItems.Count > 0)
                {
                    VelroTroLiveDataStreamItem item = stream.streamItems[stream.streamItems.Count - 1];
                    if (item.timeFromStart > max)
                    {
                        max = item.timeFromStart;
                    }

                    item = stream.streamItems[0];
                    if(item.timeFromStart < min)
                    {
                        min = item.timeFromStart;
                    }
                }
            }
        }
    }

    /// <summary>
    /// For each channel, finds the first sample later than currentTime. Before the first sample it
    /// shows that sample's value; otherwise it interpolates from the previous sample, e.g. samples
    /// at 4.0 (10) and 5.0 (20) with currentTime 4.5 show 15.0. When no sample is later, the label
    /// keeps its old text.
    /// </summary>
    public void SetCurrentData()
    {
        for (int i = 0; i < liveDataStream.Length; i++)
        {
            VelroTroLiveDataStream stream = liveDataStream[i];
            if (stream != null && stream.streamItems.Count > 0)
            {
                for (int j = 0; j < stream.streamItems.Count; j++)
                {
                    if (stream.streamItems[j].timeFromStart > logScreen.currentTime)
                    {
                        if (j == 0)
                        {
                            streamCurrentText[i].text = string.Format("{0:0.0}", stream.streamItems[j].liveDataValue);
                            break;
                        }
                        else
                        {
                            VelroTroLiveDataStreamItem itemLower = stream.streamItems[j - 1];
                            VelroTroLiveDataStreamItem itemUpper = stream.streamItems[j];

                            float quadTime = (logScreen.currentTime - itemLower.timeFromStart) / (itemUpper.timeFromStart - itemLower.timeFromStart);
                            streamCurrentText[i].text = string.Format("{0:0.0}", Mathf.Lerp(itemLower.liveDataValue, itemUpper.liveDataValue, quadTime));
                            break;
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Largest per-channel drawn sample time, or 0 when every entry is 0 or below.
    /// </summary>
    public float GetLatestTimeStamp()
    {
        float ts = 0f;
        for (int i = 0; i < previousTimeStamp.Length; i++)
        {
            if(previousTimeStamp[i] > ts)
            {
                ts = previousTimeStamp[i];
            }
        }
        return ts;
    }
}
