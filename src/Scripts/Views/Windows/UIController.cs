/*
 * Holds the UI screens and the floating value labels. Initialise, which must run before the other
 * members, pulls one object per screen type from the prefab pool, puts windows under windowParent
 * and other screens under the canvas, then initialises and hides each; later calls find screens by
 * type. Window layouts are saved and restored as WindowSaveData matched by object name, and labels
 * are pooled, scaled per 2D or 3D group and repositioned with whichever camera the caller passes.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace GridUI
{
    public class UIController : MonoBehaviour
    {
        public static UIController instance;

        public RectTransform canvasTransform;
        public RectTransform windowParent;
        public Camera orthoCamera;

        //Every screen is made once from its prefab, named by type as PrefabManager.Get<T> names them
        static readonly Type[] screenTypes =
        {
            typeof(HudScreen), typeof(AcceptScreen), typeof(LogScreen), typeof(CommsScreen), typeof(VariablesScreen),
            typeof(SummaryScreen), typeof(FaultSummaryScreen), typeof(ScatterGraphScreen), typeof(OrthoViewScreen),
            typeof(AboutScreen), typeof(FileBrowserScreen), typeof(InputScreen), typeof(CommandScreen), typeof(MessageScreen)
        };

        List<GameScreen> screens;
        List<FloatingText> floatingTexts;
        float floatingTextScale2D = 1f;
        float floatingTextScale3D = 1f;
        GameWindow focusWindow;

        public GameWindow FocusWindow
        {
            get { return focusWindow; }
            set
            {
                // The old window is unfocused first; setting the current window again unfocuses
                // and then refocuses it.
                if (focusWindow != null)
                    focusWindow.SetFocus(false);

                focusWindow = value;

                if (focusWindow != null)
                    focusWindow.SetFocus(true);
            }
        }

        public void Initialise()
        {
            instance = this;
            screens = new List<GameScreen>();
            floatingTexts = new List<FloatingText>();

            foreach (Type type in screenTypes)
            {
                // type.ToString() is the namespace-qualified name; GetComponent(type) picks the
                // screen component from the pooled object.
                GameScreen screen = (GameScreen)Main.instance.prefabManager.Get(type.ToString()).GetComponent(type);
                screen.transform.SetParent(screen is GameWindow ? windowParent : canvasTransform, false);
                screen.Initialise(Main.instance.prefabManager, Main.instance.spriteManager);
                screen.SetActive(false);
                screens.Add(screen);
            }
        }

        public T Get<T>() where T : GameScreen
        {
            // The first screen assignable to T, in screenTypes order; a type not listed gives
            // null.
            return (T)screens.Find(screen => screen is T);
        }

        public bool isOpen<T>() where T : GameScreen
        {
            // activeSelf is the screen's own flag, so a screen reads as open even under a hidden
            // parent.
            return Get<T>().gameObject.activeSelf;
        }

        public T SetActive<T>(bool isActive, bool suppressMessage = false) where T : GameScreen
        {
            T screen = Get<T>();
            SetActive(screen, isActive, suppressMessage);
            return screen;
        }

        //An opened screen comes to the front; messages stay in front of it unless suppressed
        public void SetActive(GameScreen screen, bool isActive, bool suppressMessage)
        {
            screen.SetActive(isActive);

            if (isActive)
            {
                screen.transform.SetAsLastSibling();
                if (!suppressMessage)
                    Get<MessageScreen>().transform.SetAsLastSibling();
            }
        }

        public List<WindowSaveData> GetWindowSaveData()
        {
            List<WindowSaveData> windowData = new List<WindowSaveData>();
            foreach (GameScreen screen in screens)
            {
                // Only windows carry layout, so the result follows screenTypes order and skips
                // plain screens.
                if (screen is GameWindow)
                    windowData.Add(((GameWindow)screen).GetWindowSaveData());
            }
            return windowData;
        }

        public void SetWindowsFromData(List<WindowSaveData> windowData)
        {
            foreach (WindowSaveData data in windowData)
            {
                // Entries naming no screen, or a screen that is no GameWindow, are skipped.
                GameWindow window = screens.Find(screen => screen.name == data.windowName) as GameWindow;
                if (window != null)
                {
                    window.SetWindowFromData(data);
                    // false keeps MessageScreen in front of each restored window that opens.
                    SetActive(window, data.isActive, false);
                }
            }
        }

        public FloatingText CreateFloatingText(Transform parent, bool is2D)
        {
            FloatingText floatingText = Main.instance.prefabManager.Get<FloatingText>();
            floatingText.transform.SetParent(canvasTransform, false);
            // First sibling under the canvas, so labels draw behind every screen.
            floatingText.transform.SetAsFirstSibling();
            floatingText.target = parent;
            floatingText.is2D = is2D;
            // A new label takes its group's current scale, e.g. 1.5 after two +0.25 steps on the
            // 2D group.
            floatingText.transform.localScale = Vector3.one * (is2D ? floatingTextScale2D : floatingTextScale3D);
            floatingTexts.Add(floatingText);
            floatingText.UpdatePosition(Camera.main);
            return floatingText;
        }

        public void RecycleFloatingText(FloatingText floatingText)
        {
            // Dropped from the list before recycling so UpdateFloatingText no longer moves the
            // pooled object.
            floatingTexts.Remove(floatingText);
            Main.instance.prefabManager.Recycle(floatingText.gameObject);
        }

        public void UpdateFloatingText(Transform cameraTransform)
        {
            Camera camera = cameraTransform.GetComponent<Camera>();
            foreach (FloatingText floatingText in floatingTexts)
            {
                floatingText.UpdatePosition(camera);
            }
        }

        public void DeltaFloatingTextScale(float delta, bool is2D)
        {
            // Floored at 0.1 so a label never collapses or flips; e.g. 0.3 with delta -0.5 gives
            // 0.1, not -0.2.
            if (is2D)
                floatingTextScale2D = Mathf.Max(0.1f, floatingTextScale2D + delta);
            else
                floatingTextScale3D = Mathf.Max(0.1f, floatingTextScale3D + delta);

            foreach (FloatingText floatingText in floatingTexts)
            {
                // Only labels of the changed group are rescaled.
                if (floatingText.is2D == is2D)
                    floatingText.transform.localScale = Vector3.one * (is2D ? floatingTextScale2D : floatingTextScale3D);
            }
        }
    }
}
