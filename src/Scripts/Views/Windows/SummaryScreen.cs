/*
 * Shows a fixed list of live data streams as rows inside a scrollable window, each row with its
 * latest value and its min/max. Initialise picks the streams, adding the dyno streams only when
 * the dyno interface flag is set, and creates one SummaryElement per stream, so elements[i] always
 * matches streamsInSummary[i]. Update relies on that pairing every frame. The dynamic min/max
 * toggle switches every row between fixed and observed ranges; it is saved with the window data
 * and restored from it, and the reset button clears the observed statistics.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System;
using UnityEngine.Events;

namespace GridUI
{
    public class SummaryScreen : ScrollWindow
    {
        [SerializeField] private RectTransform variableParent;
        [SerializeField] private Toggle dynamicMinMaxToggle;
        [SerializeField] private Button resetButton;

        public bool dynamicMinMaxMode { get; private set; }

        private int maxStreamNameLength;
        List<VelroTroLiveDataStream> streamsInSummary = new List<VelroTroLiveDataStream>();
        private List<SummaryElement> elements;

        public override void Initialise(PrefabManager prefabManager, SpriteManager spriteManager)
        {
            base.Initialise(prefabManager, spriteManager);

            var manager = VelroTroManager.instance.velroTroLiveDataManager;

            streamsInSummary.Add(manager.GetDataStreamFromLiveDataType(LiveDataTypes.ManifoldPressure));
            streamsInSummary.Add(manager.GetDataStreamFromLiveDataType(LiveDataTypes.TargetBoost));
            streamsInSummary.Add(manager.GetDataStreamFromLiveDataType(LiveDataTypes.BoostDuty));
            streamsInSummary.Add(manager.GetDataStreamFromLiveDataType(LiveDataTypes.EngineSpeed));
            streamsInSummary.Add(manager.GetDataStreamFromLiveDataType(LiveDataTypes.ThrottlePosition));
            streamsInSummary.Add(manager.GetDataStreamFromLiveDataType(LiveDataTypes.AirFuelRatio));
            streamsInSummary.Add(manager.GetDataStreamFromLiveDataType(LiveDataTypes.TargetAFR));
            streamsInSummary.Add(manager.GetDataStreamFromLiveDataType(LiveDataTypes.ClosedLoopFuelCorrection));
            streamsInSummary.Add(manager.GetDataStreamFromLiveDataType(LiveDataTypes.AirTemperature));
            streamsInSummary.Add(manager.GetDataStreamFromLiveDataType(LiveDataTypes.CoolantTemperature));
            streamsInSummary.Add(manager.GetDataStreamFromLiveDataType(LiveDataTypes.CompensatedFuelTime));
            streamsInSummary.Add(manager.GetDataStreamFromLiveDataType(LiveDataTypes.CompensatedIgnitionAdvance));
            streamsInSummary.Add(manager.GetDataStreamFromLiveDataType(LiveDataTypes.PositionErrors));
            streamsInSummary.Add(manager.GetDataStreamFromLiveDataType(LiveDataTypes.BatteryVoltage));
            streamsInSummary.Add(manager.GetDataStreamFromLiveDataType(LiveDataTypes.PWMValveDuty));
            streamsInSummary.Add(manager.GetDataStreamFromLiveDataType(LiveDataTypes.LaptopBattery));

            if(GridFlags.dynoInterfaceEnabled)
            {
                streamsInSummary.Add(manager.GetDataStreamFromLiveDataType(LiveDataTypes.DynoRollerSpeed));
                streamsInSummary.Add(manager.GetDataStreamFromLiveDataType(LiveDataTypes.DynoRollerDemand));
                streamsInSummary.Add(manager.GetDataStreamFromLiveDataType(LiveDataTypes.DynoRollerEngineSpeedRatio));
                streamsInSummary.Add(manager.GetDataStreamFromLiveDataType(LiveDataTypes.DynoRollerTorqueAveraged));
                streamsInSummary.Add(manager.GetDataStreamFromLiveDataType(LiveDataTypes.DynoRollerAccelTorque));
                streamsInSummary.Add(manager.GetDataStreamFromLiveDataType(LiveDataTypes.DynoRollerPowerAveraged));
            }

            resetButton.onClick.AddListener(OnReset);

            elements = new List<SummaryElement>();

            foreach (var stream in streamsInSummary)
            {
                if (stream.streamName.Length > maxStreamNameLength)
                {
                    maxStreamNameLength = stream.streamName.Length;
                }

                var element = prefabManager.Get<SummaryElement>();

                element.transform.SetParent(variableParent, false);
                element.SetData(stream, dynamicMinMaxMode);
                element.SetColor(Color.white);

                elements.Add(element);
            }

            // isOn is set before the listener is added, so SetDynamicMinMax is called directly
            // here to apply the mode to every row.
            dynamicMinMaxToggle.isOn = dynamicMinMaxMode;
            SetDynamicMinMax(dynamicMinMaxMode);
            dynamicMinMaxToggle.onValueChanged.AddListener(SetDynamicMinMax);

            // Fills in the values once at creation so rows show data, or "No Data", before the
            // first frame's Update.
            Update();
        }

        public override WindowSaveData GetWindowSaveData()
        {
            WindowSaveData data = base.GetWindowSaveData();

            string divider = ",";

            string dataString = data.windowData;

            // Appends the mode after the base window data, e.g. "True,".
            dataString += dynamicMinMaxMode.ToString() + divider;

            data.windowData = dataString;

            return data;
        }

        public override void SetWindowFromData(WindowSaveData windowSaveData)
        {
            base.SetWindowFromData(windowSaveData);

            var split = windowSaveData.windowData.Split(',');

            int index = 0;

            // Reads the first comma-separated field: "True," splits into ["True", ""] and turns
            // the mode on; a field that fails to parse keeps the current mode.
            if (bool.TryParse(split[index++], out var isDynamic))
            {
                dynamicMinMaxMode = isDynamic;
            }

            // Assigning isOn fires the listener only when the value changes, so SetDynamicMinMax
            // is also called directly to update the rows in every case.
            dynamicMinMaxToggle.isOn = dynamicMinMaxMode;
            SetDynamicMinMax(dynamicMinMaxMode);
        }

        void OnReset()
        {
            // Resets the stream statistics behind the dynamic min/max values, then reports this in
            // the message window.
            VelroTroManager.instance.velroTroLiveDataManager.ResetDataStreamStats();
            UIController.instance.Get<MessageScreen>().AddMessage("Reset Dynamic Min/Max Data");
        }

        private void SetDynamicMinMax(bool state)
        {
            dynamicMinMaxMode = state;

            for (int i = 0; i < elements.Count; i++)
            {
                elements[i].UpdateMinMax(dynamicMinMaxMode);
            }
        }

        private void Update()
        {
            for (int i = 0; i < streamsInSummary.Count; i++)
            {
                var stream = streamsInSummary[i];
                string dataString = "No Data";
                // Any exception while fetching or formatting the latest item leaves the text as
                // "No Data"; values use one decimal place, e.g. 13.27 becomes "13.3".
                try
                {
                    dataString = VelroTroManager.instance.velroTroLiveDataManager.GetLatestDataItemFromStream(stream).liveDataValue.ToString("F1");
                }
                catch (Exception)
                {
                }

                // Observed min/max can change with each new sample, so they are refreshed every
                // frame only in dynamic mode; fixed ranges are set by SetDynamicMinMax.
                if (dynamicMinMaxMode)
                {
                    elements[i].UpdateMinMax(true);
                }

                elements[i].SetValue(dataString);
            }
        }
    }
}
