/*
 * Shows one live data stream in a grid window: its latest value, min/max labels, an optional
 * scrolling line graph, and an optional alarm that flashes a warning image when the value leaves a
 * user-set range. GetWindowSaveData writes the settings as a comma-separated string, and
 * SetWindowFromData reads it back and calls Init. Init rewires every UI listener and selects the
 * stream through SetLiveDataStream. UpdateDial is public and refreshes the labels, checks the
 * alarm and then redraws the graph through UpdateGraph. Alarm bounds typed into the input fields
 * take effect only when the set button runs SetAlarmMinMax.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;

public class Dial : GridUI.GameWindow
{
    [SerializeField] private Image warningImage;
    [SerializeField] private TMP_Dropdown dialSelectDropdown;
    [SerializeField] private TextMeshProUGUI valueText;
    [SerializeField] private TextMeshProUGUI minText;
    [SerializeField] private TextMeshProUGUI maxText;
    [SerializeField] private UILineRenderer streamLine;
    [SerializeField] private RectTransform streamRect;
    [SerializeField] private Toggle graphToggle;
    [SerializeField] private Toggle alarmToggle;
    [SerializeField] private Toggle dynamicMinMaxToggle;
    [SerializeField] private RectTransform alarmParent;
    [SerializeField] private TMP_InputField minInputField;
    [SerializeField] private TMP_InputField maxInputField;
    [SerializeField] private Image minBackground;
    [SerializeField] private Image maxBackground;
    [SerializeField] private Button setButton;


    [SerializeField] private GameObject graphParent;
    public Color graphColor { set {streamLine.color = value; } }
    private float min;
    private float max = 1f;
    private float alarmMin;
    private float alarmMax = 1f;

    [SerializeField] private Color normalColor;
    [SerializeField] private Color warningColor;

    /// <summary>
    /// Pixel size of streamRect, cached by RecalcRect and passed to GridManager.RenderLine.
    /// </summary>
    private int width, height;
    /// <summary>
    /// Time span shown across the graph, set by RecalcRect as (width - padding) * zoomScale; for a
    /// width of 208 that is 200 * 0.01 = 2.
    /// </summary>
    private float msInWidth;
    /// <summary>
    /// Dropdown index of the selected stream, saved as the last save-data field; -1 until a stream
    /// is set.
    /// </summary>
    private int streamIndex = -1;


    float zoomScale = 1f / 100f;
    private int padding = 8;
    private int halfPadding = 4;

    private bool showGraph = true;
    private bool dynamicMinMaxMode = true;
    private bool alarmEnabled = false;
    /// <summary>
    /// Handle to the running flash coroutine, so StartAlarm and StopAlarm can stop it before
    /// starting another.
    /// </summary>
    private Coroutine coFlash;
    protected override void OnClose()
    {
        DialManager.instance.RemoveDial(this);
    }

    /// <summary>
    /// Writes "dynamicMinMax,alarmEnabled,showGraph,alarmMin,alarmMax,streamIndex", for example
    /// "True,False,True,0,1.5,2". The floats use the invariant culture so their decimal separator
    /// is always '.' and never the comma used between fields.
    /// </summary>
    public override WindowSaveData GetWindowSaveData()
    {
        WindowSaveData wsd = base.GetWindowSaveData();
        string data = string.Empty;
        data += dynamicMinMaxMode.ToString() + ",";
        data += alarmEnabled.ToString() + ",";
        data += showGraph.ToString() + ",";
        data += alarmMin.ToString(CultureInfo.InvariantCulture) + ",";
        data += alarmMax.ToString(CultureInfo.InvariantCulture) + ",";

        data += streamIndex.ToString();
        wsd.windowData = data;
        return wsd;
    }

    public override void  SetWindowFromData(WindowSaveData windowSaveData)
    {
        // The position is stored as fractions of the canvas size, with Y negative going down:
        // positionY -0.25 becomes y 0.25 and a local Y of -0.25 * canvas height.
        RectTransform canvas = GridUI.UIController.instance.canvasTransform;
        float x = Mathf.Clamp01(windowSaveData.positionX);
        float y = Mathf.Clamp01(-windowSaveData.positionY);
        rectTransform.localPosition = new Vector3(x * canvas.sizeDelta.x, -y * canvas.sizeDelta.y, 0f);

        string[] data = windowSaveData.windowData.Split(',');
        // A string with fewer than six fields throws on the array index, and the empty catch turns
        // that into the fallback below. A failed bool or float TryParse writes false or 0 into its
        // field and carries on.
        try
        {
            int startIndex = 0;
            bool.TryParse(data[startIndex++], out dynamicMinMaxMode);
            bool.TryParse(data[startIndex++], out alarmEnabled);
            bool.TryParse(data[startIndex++], out showGraph);
            float.TryParse(data[startIndex++], NumberStyles.Float, CultureInfo.InvariantCulture, out alarmMin);
            float.TryParse(data[startIndex++], NumberStyles.Float, CultureInfo.InvariantCulture, out alarmMax);
            int index;
            if (int.TryParse(data[startIndex++], out index))
            {
                Init(index, false);
                return;
            }
        }
        catch
        {

        }

        // Fallback when the stream index can't be read: turns off dynamic range and the alarm,
        // picks stream 0 and resets the alarm bounds to that stream's range. showGraph keeps
        // whatever was parsed.
        dynamicMinMaxMode = false;
        alarmEnabled = false;
        Init(0, true);
    }
    public void Init(int streamID, bool resetAlarm)
    {
        SetFocus(false);
        coFlash = null;
        alarmTime = 0f;
        // Each control's listeners are removed before its isOn or value is set, so the assignment
        // doesn't call the handler; the handler is then called once explicitly where needed and
        // added back.
        alarmToggle.onValueChanged.RemoveAllListeners();

        alarmToggle.isOn = this.alarmEnabled;
        SetAlarm(alarmEnabled);
        alarmToggle.onValueChanged.AddListener(SetAlarm);

        List<string> options = new List<string>();
        // Options are added in GetLiveDataStreams order, so a dropdown index is the streamID that
        // SetLiveDataStream looks up in the same list.
        VelroTroManager.instance.GetLiveDataStreams().ForEach(s => { options.Add(s.streamName); });
        dialSelectDropdown.ClearOptions();
        dialSelectDropdown.AddOptions(options);
        dialSelectDropdown.onValueChanged.RemoveAllListeners();
        dialSelectDropdown.value = streamID;
        // A stream picked by the user resets the alarm bounds to the new stream's min and max.
        dialSelectDropdown.onValueChanged.AddListener(delegate { SetLiveDataStream(dialSelectDropdown.value, true); });
        dynamicMinMaxToggle.onValueChanged.RemoveAllListeners();
        dynamicMinMaxToggle.isOn = dynamicMinMaxMode;
        dynamicMinMaxToggle.onValueChanged.AddListener(SetDynamicMinMax);
        graphToggle.onValueChanged.RemoveAllListeners();
        graphToggle.isOn = showGraph;
        ShowGraph(showGraph);
        graphToggle.onValueChanged.AddListener(ShowGraph);
        setButton.onClick.RemoveAllListeners();
        setButton.onClick.AddListener(SetAlarmMinMax);

        // Runs before SetDynamicMinMax so liveDataStream is already set when that writes the
        // min/max labels.
        SetLiveDataStream(streamID, resetAlarm);
        SetDynamicMinMax(dynamicMinMaxMode);
    }

    public VelroTroLiveDataStream liveDataStream;

    /// <summary>
    /// Selects a stream by index and resets the range, alarm inputs and labels. An index out of
    /// range, including -1, gives a 0..1 range and a null stream, which UpdateDial shows as
    /// "Error".
    /// </summary>
    public void SetLiveDataStream(int streamID, bool resetAlarm)
    {
        List<VelroTroLiveDataStream> streams = VelroTroManager.instance.GetLiveDataStreams();
        streamIndex = streamID;

        if(streamID < 0 || streamID >= streams.Count)
        {
            alarmMax = max = 1f;
            alarmMin = min = 0f;
            liveDataStream = null;
            valueText.text = string.Empty;
            GridManager.ClearLine(streamLine);
        }
        else
        {
            liveDataStream = streams[streamID];
            max = liveDataStream.max;
            min = liveDataStream.min;
            if (resetAlarm)
            {
                alarmMax = max;
                alarmMin = min;
            }
            // The new stream has no data yet, so the line left from the previous stream is
            // cleared.
            if (VelroTroManager.instance.velroTroLiveDataManager.GetLatestDataItemFromStream(liveDataStream) == null)
            {
                GridManager.ClearLine(streamLine);
            }
        }
        // Fields are rewritten with their listeners removed so AlarmMinChanged and AlarmMaxChanged
        // don't tint them; the text uses the current culture, unlike the save data.
        minInputField.onValueChanged.RemoveAllListeners();
        minInputField.text = alarmMin.ToString();
        minInputField.onValueChanged.AddListener(AlarmMinChanged);
        maxInputField.onValueChanged.RemoveAllListeners();
        maxInputField.text = alarmMax.ToString();
        maxInputField.onValueChanged.AddListener(AlarmMaxChanged);

        minBackground.color = Color.white;
        maxBackground.color = Color.white;
        UpdateDial();
    }

    /// <summary>
    /// Returns before redrawing the graph when there is no stream or the stream has no data yet.
    /// </summary>
    public void UpdateDial()
    {
        if (liveDataStream != null)
        {
            VelroTroLiveDataStreamItem latestDataItem =  VelroTroManager.instance.velroTroLiveDataManager.GetLatestDataItemFromStream(liveDataStream);
            if (latestDataItem !=null)
            {
                valueText.text = string.Format("{0} {1}", latestDataItem.liveDataValue.ToString(), liveDataStream.streamUnitString);
                // Dynamic mode shows the observed dataMin/dataMax; otherwise it shows the stream's
                // configured min/max.
                minText.text = string.Format("{0:0.0} {1}", dynamicMinMaxMode? liveDataStream.dataMin: liveDataStream.min, liveDataStream.streamUnitString);
                maxText.text = string.Format("{0:0.0} {1}", dynamicMinMaxMode ? liveDataStream.dataMax : liveDataStream.max, liveDataStream.streamUnitString);
                if (alarmEnabled)
                {
                    // Scales the value into the alarm range. With bounds 10 and 20, a value of 25
                    // gives 1.5 and starts the alarm, and 15 gives 0.5 and stops it. Equal bounds
                    // give infinity, or NaN when the value equals them, and NaN fails both tests
                    // below and counts as in range.
                    float value01 = (latestDataItem.liveDataValue - alarmMin) / (alarmMax - alarmMin);
                    if(value01 > 1 || value01 < 0)
                    {
                        // The alarm is started only on entering the alarm state, so the flash
                        // isn't restarted on every update.
                        if (!isInAlarm)
                        {
                            StartAlarm();
                        }
                    }
                    else
                    {
                        if(isInAlarm)
                        {
                            StopAlarm();
                        }
                    }
                }
            }
            else
            {
                valueText.text = "No Data";
                // With no data, dynamic mode has no observed range yet, so it shows 0.0 for both
                // labels.
                minText.text = string.Format("{0:0.0} {1}", dynamicMinMaxMode ? 0f : liveDataStream.min, liveDataStream.streamUnitString);
                maxText.text = string.Format("{0:0.0} {1}", dynamicMinMaxMode ? 0f : liveDataStream.max, liveDataStream.streamUnitString);
                return;
            }
        }
        else
        {
            valueText.text = "Error";
            minText.text = "";
            maxText.text = "";
            return;
        }
        UpdateGraph();
    }

    /// <summary>
    /// Draws the last msInWidth of time, ending at the newest item: newest time 10 and msInWidth 2
    /// draw 8 to 10. Nothing is drawn for a null or empty stream.
    /// </summary>
    public void UpdateGraph()
    {
        if (liveDataStream != null && liveDataStream.streamItems.Count > 0)
        {
            if (dynamicMinMaxMode)
            {
                // In dynamic mode the labels are rewritten on every redraw, because the observed
                // range can grow.
                minText.text = string.Format("{0:0.0} {1}", liveDataStream.dataMin, liveDataStream.streamUnitString);
                maxText.text = string.Format("{0:0.0} {1}", liveDataStream.dataMax, liveDataStream.streamUnitString);
            }
            int index = liveDataStream.streamItems.Count - 1;
            float time = liveDataStream.streamItems[index].timeFromStart;
            GridManager.RenderLine(liveDataStream, streamLine, time - msInWidth, time, width, height, padding, dynamicMinMaxMode);
        }
    }

    public bool isInAlarm = false;
    private float alarmTime = 0f;
    /// <summary>
    /// Resets the flash phase and replaces any running flash coroutine, so only one runs at a time.
    /// </summary>
    public void StartAlarm()
    {
        isInAlarm = true;
        alarmTime = 0f;
        if(coFlash!=null)
        {
            StopCoroutine(coFlash);
        }
        coFlash = StartCoroutine(CoFlashImage());
    }
    public void StopAlarm()
    {
        isInAlarm = false;
        if (coFlash != null)
        {
            StopCoroutine(coFlash);
        }
        // Stopping the coroutine can leave the image mid-fade, so the normal colour is restored.
        warningImage.color = normalColor;
    }

    /// <summary>
    /// A triangle wave with a 2-second period: the colour fades to warningColor over the first
    /// second and back over the next. At alarmTime 1.5 the lerp factor is 2 - 1.5 = 0.5.
    /// </summary>
    private IEnumerator CoFlashImage()
    {
        while(true)
        {
            alarmTime += Time.deltaTime;
            if(alarmTime > 2f)
            {
                alarmTime -= 2f;
            }
            if(alarmTime < 1f)
            {
                warningImage.color = Color.Lerp(normalColor, warningColor, alarmTime);
            }
            else
            {
                warningImage.color = Color.Lerp(normalColor, warningColor, 2f - alarmTime);
            }
               
            yield return null;
        }
    }
    private void ShowGraph(bool showing)
    {
        showGraph = showing;
        graphParent.SetActive(showing);
    }
    /// <summary>
    /// Showing or hiding the alarm panel changes the layout, so RecalcRect measures the graph area
    /// again.
    /// </summary>
    private void SetAlarm(bool isSet)
    {
        alarmEnabled = isSet;
        alarmParent.gameObject.SetActive(alarmEnabled);
        if(!alarmEnabled && isInAlarm)
        {
            StopAlarm();
        }
        RecalcRect();
    }

    /// <summary>
    /// Red means the typed text doesn't parse or differs from the committed alarmMin; white means
    /// it matches. Only the set button commits a value.
    /// </summary>
    private void AlarmMinChanged(string text)
    {
        float newValue;
        if(float.TryParse(text, out newValue)&& newValue == alarmMin)
        {
            minBackground.color = Color.white;
        }
        else
        {
            minBackground.color = Color.red;
        }
    }

    private void AlarmMaxChanged(string text)
    {
        float newValue;
        if (float.TryParse(text, out newValue) && newValue == alarmMax)
        {
            maxBackground.color = Color.white;
        }
        else
        {
            maxBackground.color = Color.red;
        }
    }

    /// <summary>
    /// Commits both typed bounds, limited to the stream's range. With min 0 and max 100, typing -5
    /// gives (-5 - 0) / 100 = -0.05 &lt; 0, so alarmMin becomes 0 and the field is rewritten. Text
    /// that doesn't parse is replaced by the current bound. Green marks a committed field.
    /// </summary>
    private void SetAlarmMinMax()
    {
        float newValue;
        if(float.TryParse(minInputField.text, out newValue))
        {
            if((newValue - min)/(max - min) < 0)
            {
                alarmMin = min;
                minInputField.text = alarmMin.ToString();
            }
            else
            {
                alarmMin = newValue;
            }
            minBackground.color = Color.green;
        }
        else
        {
            minInputField.text = alarmMin.ToString();
        }

        if (float.TryParse(maxInputField.text, out newValue))
        {
            if ((newValue - min) / (max - min) > 1)
            {
                alarmMax = max;
                maxInputField.text = alarmMax.ToString();
            }
            else
            {
                alarmMax = newValue;
            }
            maxBackground.color = Color.green;
        }
        else
        {
            maxInputField.text = alarmMax.ToString();
        }
    }

    /// <summary>
    /// Turning dynamic mode off writes the configured range at once. Turning it on leaves the
    /// labels to UpdateGraph, which writes the observed range only when the stream has items.
    /// </summary>
    private void SetDynamicMinMax(bool state)
    {
        dynamicMinMaxMode = state;
        if (liveDataStream != null)
        {
            if (!state)
            {
                minText.text = string.Format("{0:0.0}{1}", dynamicMinMaxMode ? liveDataStream.dataMin : liveDataStream.min, liveDataStream.streamUnitString);
                maxText.text = string.Format("{0:0.0}{1}", dynamicMinMaxMode ? liveDataStream.dataMax : liveDataStream.max, liveDataStream.streamUnitString);
            }
        }
        UpdateGraph();
    }

    /// <summary>
    /// ForceUpdateCanvases makes the layout match the alarm panel's new active state before
    /// streamRect's size is read.
    /// </summary>
    private void RecalcRect()
    {
        Canvas.ForceUpdateCanvases();
        width = (int)streamRect.sizeDelta.x;
        height = (int)streamRect.sizeDelta.y; 
        msInWidth = (width - padding) * zoomScale;
        UpdateGraph();
    }
}
