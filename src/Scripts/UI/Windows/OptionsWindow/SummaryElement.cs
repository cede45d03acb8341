/*
 * Read-only row showing a live data stream's name, unit, min, max and a value set by the caller,
 * with a settable background colour. SetData must be called first, since UpdateMinMax reads the
 * stored stream.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class SummaryElement : MonoBehaviour
{
    [SerializeField] private Image background;
    [SerializeField] private TextMeshProUGUI nameText;
    [SerializeField] private TextMeshProUGUI unitText;
    [SerializeField] private TextMeshProUGUI valueText;
    [SerializeField] private TextMeshProUGUI minText;
    [SerializeField] private TextMeshProUGUI maxText;

    private VelroTroLiveDataStream stream;

    public void SetData(VelroTroLiveDataStream stream, bool dynamicMinMax = false)
    {
        this.stream = stream;

        nameText.text = stream.streamName;
        unitText.text = stream.streamUnitString;

        UpdateMinMax(dynamicMinMax);
    }

    /// <summary>
    /// Dynamic mode shows the range of the held samples, or "-" when there are none; otherwise it
    /// shows the stream's fixed min and max, each to one decimal place.
    /// </summary>
    public void UpdateMinMax(bool dynamicMinMax = false)
    {
        if (dynamicMinMax)
        {
            if(stream.streamItems == null || stream.streamItems.Count == 0)
            {
                minText.text = "-";
                maxText.text = "-";
            }
            else
            {
                minText.text = string.Format("{0:0.0}", stream.dataMin);
                maxText.text = string.Format("{0:0.0}", stream.dataMax);
            }
        }
        else
        {
            minText.text = string.Format("{0:0.0}", stream.min);
            maxText.text = string.Format("{0:0.0}", stream.max);
        }
    }

    public void SetValue(string str)
    {
        valueText.text = str;
    }

    public void SetColor(Color color)
    {
        background.color = color;
    }
}
