// Stand-in for Unity's UGUI (UnityEngine.UI, UnityEngine.Events, UnityEngine.EventSystems) and UI Extensions' UILineRenderer: widgets keep state and fire their events
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public delegate void UnityAction<T0>(T0 arg0);

    // Marks the events Instantiate gives a fresh, listener-free copy of.
    internal interface IUnityEvent
    {
    }

    public class UnityEvent : IUnityEvent
    {
        private readonly List<UnityAction> calls = new List<UnityAction>();

        public void AddListener(UnityAction call) => calls.Add(call);
        public void RemoveAllListeners() => calls.Clear();

        public void Invoke()
        {
            foreach (UnityAction call in calls.ToArray())
            {
                call();
            }
        }
    }

    public class UnityEvent<T0> : IUnityEvent
    {
        private readonly List<UnityAction<T0>> calls = new List<UnityAction<T0>>();

        public void AddListener(UnityAction<T0> call) => calls.Add(call);
        public void RemoveListener(UnityAction<T0> call) => calls.Remove(call);
        public void RemoveAllListeners() => calls.Clear();

        public void Invoke(T0 arg0)
        {
            foreach (UnityAction<T0> call in calls.ToArray())
            {
                call(arg0);
            }
        }
    }
}

namespace UnityEngine.EventSystems
{
    public class PointerEventData
    {
        public Vector2 position { get; set; }
    }

    public interface IDragHandler
    {
        void OnDrag(PointerEventData eventData);
    }

    public interface IPointerDownHandler
    {
        void OnPointerDown(PointerEventData eventData);
    }

    public interface IPointerUpHandler
    {
        void OnPointerUp(PointerEventData eventData);
    }
}

namespace UnityEngine.UI
{
    public abstract class Graphic : Behaviour, IRectComponent
    {
        public Color color = Color.white;

        public RectTransform rectTransform => transform as RectTransform;
    }

    public class Image : Graphic
    {
    }

    public class RawImage : Graphic
    {
        public Texture texture;
    }

    public class Text : Graphic
    {
        private string value = "";

        public string text
        {
            get => value;
            set
            {
                if (this.value != value)
                {
                    this.value = value;
                    PlayerLoop.TextChanged(this, value);
                }
            }
        }
    }

    public class Selectable : Behaviour, IRectComponent
    {
        public bool interactable = true;

        /// <summary>
        /// Does nothing in this stub, unlike UGUI, where it makes this widget the EventSystem's
        /// selected object.
        /// </summary>
        public void Select()
        {
        }
    }

    public class Button : Selectable
    {
        public UnityEvent onClick = new UnityEvent();
    }

    public class Toggle : Selectable
    {
        private bool on;
        private ToggleGroup toggleGroup;

        public UnityEvent<bool> onValueChanged = new UnityEvent<bool>();

        public bool isOn
        {
            get => on;
            set => Set(value, true);
        }

        public ToggleGroup group
        {
            get => toggleGroup;
            set
            {
                toggleGroup?.toggles.Remove(this);
                toggleGroup = value;
                Join();
            }
        }

        public void SetIsOnWithoutNotify(bool value) => Set(value, false);

        /// <summary>
        /// This stub has no allowSwitchOff check, so switching off the only lit toggle of a group
        /// always succeeds here; UGUI keeps that toggle on unless the group allows switching off.
        /// </summary>
        private void Set(bool value, bool notify)
        {
            if (value == on)
            {
                return;
            }
            on = value;
            if (on && toggleGroup != null)
            {
                foreach (Toggle other in toggleGroup.toggles.ToArray())
                {
                    if (other && other != this)
                    {
                        other.Set(false, notify);
                    }
                }
            }
            if (notify)
            {
                onValueChanged.Invoke(on);
            }
        }

        private void Join()
        {
            if (toggleGroup != null && !toggleGroup.toggles.Contains(this))
            {
                toggleGroup.toggles.Add(this);
            }
        }

        internal override void OnCloned() => Join();
    }

    public class ToggleGroup : Behaviour
    {
        [NonSerialized] internal readonly List<Toggle> toggles = new List<Toggle>();
    }

    // What Dropdown and TMPro's TMP_Dropdown share here: the options and the chosen one
    public class DropdownBase : Selectable
    {
        [Serializable]
        public class OptionData
        {
            public string text;
        }

        private int selected;

        public List<OptionData> options = new List<OptionData>();
        public UnityEvent<int> onValueChanged = new UnityEvent<int>();

        public int value
        {
            get => selected;
            set
            {
                int v = Mathf.Clamp(value, 0, options.Count - 1);
                if (options.Count > 0 && v != selected)
                {
                    selected = v;
                    onValueChanged.Invoke(v);
                }
            }
        }

        public void SetValueWithoutNotify(int input)
        {
            selected = options.Count == 0 ? 0 : Mathf.Clamp(input, 0, options.Count - 1);
        }

        public void ClearOptions()
        {
            options.Clear();
            selected = 0;
        }

        public void AddOptions(List<string> names)
        {
            foreach (string n in names)
            {
                options.Add(new OptionData { text = n });
            }
        }
    }

    public class Dropdown : DropdownBase
    {
    }

    public class ScrollRect : Behaviour, IRectComponent
    {
        public float scrollSensitivity = 1f;
    }

    public class LayoutElement : Behaviour, IRectComponent
    {
        public float minWidth = -1f;
    }

    public class CanvasGroup : Behaviour
    {
        public float alpha = 1f;
    }
}

namespace UnityEngine.UI.Extensions
{
    public class UILineRenderer : Graphic
    {
        public Vector2[] Points = new Vector2[0];
    }
}
