using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace GridUI
{
	public class LogScreen
		: GameScreen
	{
		/// <summary>
		/// Adjusted in steps of zoomScaleDelta and kept between 0.001 and 0.1 by ChangeScale.
		/// </summary>
		public float zoomScale = 0.003f;
		public const float zoomScaleDelta = 0.001f;

		[SerializeField]
		List<LogViewer> logViewers;

		[SerializeField]
		Toggle dynamicMinMaxToggle;

		[SerializeField]
		Toggle liveModeToggle;

		[SerializeField]
		Text timeScaleText;
		[SerializeField]
		UnityEngine.UI.LayoutElement timeScaleLayout;
		[SerializeField]
		RectTransform spacerTransform;
		
		[SerializeField]
		Text startTimeText;

		[SerializeField]
		Text endTimeText;

		public float currentTime { get; set; }

		public bool dynamicMinMaxMode { get; private set; }
		public bool liveDataMode { get; private set; }

		/************************************************************************/

		public override void Initialise(PrefabManager prefabManager, SpriteManager spriteManager)
		{
			base.Initialise(prefabManager, spriteManager);

			ActionManager.instance.AddKeyAction((ActionManager.ActionType action) =>
			{
				ChangeScale(action, zoomScaleDelta);
			}
			, gameObject,
			KeyCode.O);

			ActionManager.instance.AddKeyAction((ActionManager.ActionType action) =>
			{
				ChangeScale(action, -zoomScaleDelta);
			}
			, gameObject,
			KeyCode.I);

			ActionManager.instance.AddMouseScrollAction((Vector2 scrollDelta) =>
			{
				// A wheel step with y of 1 adds 0.001 to the zoom; Down is passed directly so that
				// ChangeScale's guard lets it through.
				ChangeScale(ActionManager.ActionType.Down, scrollDelta.y * zoomScaleDelta);
			}, gameObject);

			for(int i=0; i<logViewers.Count; i++)
			{
				logViewers[i].Initialise(this);
			}

			currentTime = (logViewers.Count > 0) ? (logViewers[0].msInWidth * 0.5f) : 0f; // initial value half of log width, if it exists

			// Toggle values are set before the listeners are added, so these assignments do not
			// call back into SetLiveMode or SetDynamicMinMax.
			SetLiveMode(true);
			liveModeToggle.isOn = liveDataMode;
			dynamicMinMaxToggle.isOn = dynamicMinMaxMode;
			SetDynamicMinMax(dynamicMinMaxMode);
			liveModeToggle.onValueChanged.AddListener(SetLiveMode);
			dynamicMinMaxToggle.onValueChanged.AddListener(SetDynamicMinMax);

			// display time scale labelling
			float maxWidth = timeScaleLayout.minWidth + spacerTransform.sizeDelta.x - 64f;
			float scaleInSeconds = 1f;

			// When the width is under one unit, the label shows the largest fraction 1/n that
			// fits: for a maxWidth of 0.3, Ceil(1/0.3) is 4, so the text reads "0.25s" and
			// minWidth becomes 0.25.
			if (maxWidth < scaleInSeconds)
			{
				float scalingDiv = 1f / Mathf.Ceil(scaleInSeconds / maxWidth);
				timeScaleText.text = string.Format("{0:0.##}", scalingDiv) + "s";
				timeScaleLayout.minWidth = scalingDiv * scaleInSeconds;
			}
			else
			{
				timeScaleText.text = "1s";
				timeScaleLayout.minWidth = scaleInSeconds;
			}
		}

		public override void SetActive(bool isActive)
		{
			base.SetActive(isActive);
		}

		public void UpdateTimeText()
		{
			float minTime = float.MaxValue;
			float maxTime = float.MinValue;
			float logMin, logMax;

			foreach (LogViewer logv in logViewers)
			{
				logv.CalculateTimeSpan(out logMin, out logMax);

				if (logMin < minTime) minTime = logMin;
				if (logMax > maxTime) maxTime = logMax;
			}

			// With no viewers the bounds stay at MaxValue and MinValue, so min exceeds max and
			// both labels are cleared.
			if(minTime <= maxTime)
			{
				startTimeText.text = string.Format("{0:0.0}", minTime);
				endTimeText.text = string.Format("{0:0.0}", maxTime);
			}
			else
			{
				startTimeText.text = string.Empty;
				endTimeText.text = string.Empty;
			}
		}

		public void UpdateAllLogs()
		{
			for (int i = 0; i < logViewers.Count; i++)
			{
				logViewers[i].UpdateLog(force: true);
			}
		}
		
		void SetLiveMode(bool state)
		{
			liveDataMode = state;

			if(liveDataMode)
			{
				for (int i = 0; i < logViewers.Count; i++)
				{
					float latestTime = logViewers[i].GetLatestTimeStamp();
					// currentTime only moves forward here; turning live mode on never moves it
					// back to an earlier time.
					if (latestTime > currentTime) currentTime = latestTime;
				}
			}
		}

		void SetDynamicMinMax(bool state)
		{
			dynamicMinMaxMode = state;

			for (int i = 0; i < logViewers.Count; i++)
			{
				logViewers[i].UpdateLog(force: true);
			}
		}

		void ChangeScale(ActionManager.ActionType action, float amount)
		{
			if (action != ActionManager.ActionType.Down) return; // only trigger on down
			
			zoomScale = Mathf.Clamp(zoomScale + amount, zoomScaleDelta, 0.1f);

			for (int i = 0; i < logViewers.Count; i++)
			{
				logViewers[i].UpdateZoom(zoomScale);
			}
		}

		void Update()
		{
			if (liveDataMode)
			{
				// set log viewer max and min to latest timestamp
				for (int i = 0; i < logViewers.Count; i++)
				{
					float latestTime = logViewers[i].GetLatestTimeStamp();
					if (latestTime > currentTime) currentTime = latestTime;
				}

				UpdateAllLogs();
			}
		}
	}
}
