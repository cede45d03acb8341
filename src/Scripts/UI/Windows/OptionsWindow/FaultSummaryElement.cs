/*
 * A row whose setters write a name text, a value text and a background colour into its three
 * inspector-assigned fields.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class FaultSummaryElement : MonoBehaviour
{
    [SerializeField] private Image background;
    [SerializeField] private TextMeshProUGUI nameText;
    [SerializeField] private TextMeshProUGUI valueText;

    public void SetName(string str)
    {
        nameText.text = str;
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
