/*
 * Shows one row per ECU fault flag. Initialise creates 23 rows labelled "ECU not connected." and
 * subscribes to Glue.onSetFaultSummaryElements, which renames the rows when a list of matching
 * length arrives. Each frame, Update reads the ErrorFlags live value and sets each row from one
 * bit, where bit i drives row i. Any exception while reading or updating stops that frame's update
 * silently.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace GridUI
{
    public class FaultSummaryScreen : ScrollWindow
    {
        [SerializeField]
        RectTransform variableParent;

        List<FaultSummaryElement> elements;

        private PrefabManager _prefabManager;

        [SerializeField]
        Color okColor = new Color(0.1f, 0.96f, 0);

        [SerializeField]
        Color errorColor = new Color(0.96f, 0.72f, 0);

        public override void Initialise(PrefabManager prefabManager, SpriteManager spriteManager)
        {
            base.Initialise(prefabManager, spriteManager);

            _prefabManager = prefabManager;

            elements = new List<FaultSummaryElement>();

            // This row count fixes the exact list length that SetFaultSummaryElements accepts.
            for (int i = 0; i < 23; i++)
            {
                FaultSummaryElement element = _prefabManager.Get<FaultSummaryElement>();
                element.transform.SetParent(variableParent, false);
                element.SetName("ECU not connected.");
                elements.Add(element);
            }

            Glue.onSetFaultSummaryElements += SetFaultSummaryElements;
        }

        public void SetFaultSummaryElements(string[] faultTypeDescriptions)
        {
            // A null or wrong-length list only logs the row count and, when present, the list
            // length, and the row names stay as they were.
            if (faultTypeDescriptions == null || faultTypeDescriptions.Length != elements.Count)
            {
                AugDebug.Log("Fault summary elements failed");
                AugDebug.Log(elements.Count.ToString());
                if (faultTypeDescriptions == null)
                {
                    AugDebug.Log("No fault list");
                    return;
                }
                AugDebug.Log(faultTypeDescriptions.Length.ToString());
                return;
            }

            for (int i = 0; i < faultTypeDescriptions.Length; i++)
            {
                    elements[i].SetName(faultTypeDescriptions[i]);
            }
        }


        void Update()
        {
            int flags = 0;

            try
            {
                flags = VelroTroManager.instance.velroTroLiveDataManager.GetDataItemFromLiveDataType(LiveDataTypes.ErrorFlags).rawValue;

                // For example, flags 0b101 set rows 0 and 2 to TRUE and row 1 to FALSE.
                for (int bit = 0; bit < 32; bit++)
                {
                    if ((flags & (1 << bit)) != 0)
                    {
                        elements[bit].SetValue("TRUE");
                        elements[bit].SetColor(okColor);
                    }
                    else
                    {
                        elements[bit].SetValue("FALSE");
                        elements[bit].SetColor(errorColor);
                    }
                }
            }
            catch
            {
            }
        }
    }
}
