/*
 * Plots two live data streams against each other as a scatter graph drawn into a RenderTexture
 * shown on a RawImage. The two dropdowns pick the X and Y streams, with entry 0 meaning none. Once
 * both are set, SetGraph resets the texture to the base image, and Update stamps the newest pair
 * of values onto it every unpaused frame, so points build up until the next reset. Resizing, the
 * reset button, activation and the min/max toggle all go through OnWindowResized, which rebuilds
 * the texture at the image's current size and so wipes the plotted points. The toggle chooses
 * between each stream's fixed range and its observed data range, both for scaling and for the axis
 * labels.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace GridUI
{
    public class ScatterGraphScreen : GameWindow
    {
        [SerializeField] private RawImage image;
        [SerializeField] private Button resetButton;
        [SerializeField] private Toggle dynamicMinMaxToggle;
        [SerializeField] private Toggle pauseToggle;
        [SerializeField] private TextMeshProUGUI minXValueText;
        [SerializeField] private TextMeshProUGUI maxXValueText;
        [SerializeField] private TextMeshProUGUI minYValueText;
        [SerializeField] private TextMeshProUGUI maxYValueText;
        [SerializeField] private Dropdown xDropDown;
        [SerializeField] private Dropdown yDropDown;
        [SerializeField] private Texture2D baseTexture;
        [SerializeField] private Texture2D stampTexture;
        [SerializeField] private Material stampMaterial;

        /// <summary>
        /// Recreated at the image size on every resize; it holds the plotted points, which stay
        /// between frames because Update draws onto it without clearing.
        /// </summary>
        private RenderTexture renderTexture;
        private Texture2D cameraTexture;

        private bool dataMinMax = false;
        private bool paused;

        private VelroTroLiveDataStream xStream;
        private VelroTroLiveDataStream yStream;

        /// <summary>
        /// Pixel size of the render texture; the Corrected values subtract the stamp size so a
        /// stamp at 100% still fits inside, e.g. 256 - 4 = 252 for a 4 pixel stamp.
        /// </summary>
        private int width = 256;
        private int height = 256;
        private int widthCorrected = 256;
        private int heightCorrected = 256;
        private int halfStampWidth = 2;
        private int halfStampHeight = 2;

        private List<string> options = new List<string>();
        /// <summary>
        /// Index of the newest X stream item that was plotted; Update skips drawing while the X
        /// stream has no item at this index, e.g. when it is empty.
        /// </summary>
        private int lastIndex;

        public override void Initialise(PrefabManager prefabManager, SpriteManager spriteManager)
        {
            base.Initialise(prefabManager, spriteManager);

            var manager = VelroTroManager.instance.velroTroLiveDataManager;

            // Entry 0 is "None", so dropdown index n maps to dataStreams[n - 1] in ChangeXValue
            // and ChangeYValue.
            options.Add("None");
            manager.dataStreams.ForEach(s => { options.Add(s.streamName); });

            halfStampWidth = stampTexture.width / 2;
            halfStampHeight = stampTexture.height / 2;

            SetupDropdown(xDropDown, options, ChangeXValue);
            SetupDropdown(yDropDown, options, ChangeYValue);

            // Set without notify so that applying the current flags does not fire the listeners
            // added below.
            pauseToggle.SetIsOnWithoutNotify(paused);
            dynamicMinMaxToggle.SetIsOnWithoutNotify(dataMinMax);

            pauseToggle.onValueChanged.AddListener(value =>
            {
                paused = value;
            });

            dynamicMinMaxToggle.onValueChanged.AddListener(ToggleDynamicMinMax);
            resetButton.onClick.AddListener(OnWindowResized);
        }

        public override void SetActive(bool isActive)
        {
            base.SetActive(isActive);

            // the window state does not appear to be set instantly after being made active, so we wait a couple of frames to resize the window
            // OnWindowResize calls the contained graph base texture to be redrawn
            if (isActive)
            {
                StartCoroutine(CoResizeWindow());
            }
        }

        private IEnumerator CoResizeWindow()
        {
            yield return null;
            yield return null;

            OnWindowResized();
        }

        protected override void OnWindowResized()
        {
            width = (int)image.rectTransform.sizeDelta.x;
            height = (int)image.rectTransform.sizeDelta.y;

            // A zero or negative size, e.g. before layout has run, falls back to 256 so the
            // RenderTexture can still be created.
            if (width <= 0)
            {
                width = 256;
            }

            if (height <= 0)
            {
                height = 256;
            }

            widthCorrected = width - stampTexture.width;
            heightCorrected = height - stampTexture.height;

            // The previous texture is released before it is replaced so that its GPU memory is
            // freed.
            if (renderTexture != null)
            {
                renderTexture.Release();
            }

            renderTexture = new RenderTexture(width, height, 24, RenderTextureFormat.ARGB32);
            image.texture = renderTexture;

            SetGraph();
        }

        private void SetupDropdown(Dropdown dropdown, List<string> options, UnityAction<int> callback)
        {
            dropdown.ClearOptions();
            dropdown.AddOptions(options);
            dropdown.onValueChanged.RemoveAllListeners();
            // Listeners are removed before the value is reset to 0, so this assignment does not
            // call the stream callbacks.
            dropdown.value = 0;

            dropdown.onValueChanged.AddListener(callback);
        }

        private void ToggleDynamicMinMax(bool value)
        {
            dataMinMax = value;
            // Switching range changes the scaling, so existing points would sit at the wrong
            // positions; rebuilding the texture clears them.
            OnWindowResized();
            SetMinMax();
        }

        private void ChangeXValue(int streamIndex)
        {
            if (streamIndex == 0)
            {
                xStream = null;
            }
            else
            {
                var manager = VelroTroManager.instance.velroTroLiveDataManager;

                xStream = manager.dataStreams[streamIndex - 1];
            }

            // Clears the plot to the base texture once both axes are set; while either axis is
            // None, nothing is drawn.
            SetGraph();
        }

        private void ChangeYValue(int streamIndex)
        {
            if (streamIndex == 0)
            {
                yStream = null;
            }
            else
            {
                var manager = VelroTroManager.instance.velroTroLiveDataManager;

                yStream = manager.dataStreams[streamIndex - 1];
            }

            SetGraph();
        }

        private void SetMinMax()
        {
            if (xStream == null || yStream == null)
            {
                return;
            }

            if (dataMinMax)
            {
                minXValueText.text = $"{xStream.dataMin:0.0}";
                maxXValueText.text = $"{xStream.dataMax:0.0}";
                minYValueText.text = $"{yStream.dataMin:0.0}";
                maxYValueText.text = $"{yStream.dataMax:0.0}";
            }
            else
            {
                minXValueText.text = $"{xStream.min:0.0}";
                maxXValueText.text = $"{xStream.max:0.0}";
                minYValueText.text = $"{yStream.min:0.0}";
                maxYValueText.text = $"{yStream.max:0.0}";
            }
        }

        private void SetGraph()
        {
            if (xStream == null || yStream == null)
            {
                return;
            }

            SetMinMax();

            // Copying the base texture over the render texture erases every stamped point.
            Graphics.Blit(baseTexture, renderTexture);
        }

        private void Update()
        {
            if(paused)
            {
                return;
            }

            if (xStream == null || yStream == null)
            {
                return;
            }

            // Count - 1 is -1 for an empty stream, so lastIndex 0 exceeds it and nothing is drawn.
            if(lastIndex > xStream.streamItems.Count - 1)
            {
                return;
            }

            SetMinMax();

            // Only the newest item is plotted; items that arrived while paused or between frames
            // are never drawn.
            lastIndex = xStream.streamItems.Count - 1;

            float xMin = dataMinMax ? xStream.dataMin : xStream.min;
            float yMin = dataMinMax ? yStream.dataMin : yStream.min;
            float xMax = dataMinMax ? xStream.dataMax : xStream.max;
            float yMax = dataMinMax ? yStream.dataMax : yStream.max;

            // Normalises each value to 0..1 of its range, e.g. 50 in a range of 0 to 100 gives
            // 0.5; Mathf.Max keeps the divisor positive when max equals min.
            float xPercent = (xStream.streamItems[lastIndex].liveDataValue - xMin) / Mathf.Max(0.000001f, (xMax - xMin));
            float yPercent = (yStream.streamItems[lastIndex].liveDataValue - yMin) / Mathf.Max(0.000001f, (yMax - yMin));

            RenderTexture.active = renderTexture;
            GL.PushMatrix();
            // Maps drawing coordinates to pixels with y = 0 at the top, which is why Y is flipped
            // below.
            GL.LoadPixelMatrix(0, width, height, 0);

            float xVal = xPercent * widthCorrected;
            // Example with 252 usable pixels: xPercent 0.5 gives x = 126, and yPercent 0.25 gives
            // y = 252 * 0.75 = 189, so higher values sit nearer the top.
            float yVal = heightCorrected * (1.0f - yPercent);

            Graphics.DrawTexture(new Rect(xVal, yVal, stampTexture.width, stampTexture.height), stampTexture, stampMaterial);

            GL.PopMatrix();
            // Clearing the active target stops later rendering from going into the graph texture.
            RenderTexture.active = null;
        }
    }
}
