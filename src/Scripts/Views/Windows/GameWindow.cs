/*
 * Base behaviour for movable, resizable windows. A pointer press focuses the window through
 * UIController. If the press lands in the drag zone or the resize zone, it starts a drag or a
 * resize that OnDrag follows until release. Every move and resize ends in KeepOnScreen, which
 * pushes the window back inside the window parent. Layout is saved and restored as fractions of
 * the canvas size. Closing goes through OnClose, from the close button or, when one exists,
 * Escape; it clears focus and deactivates the window via UIController.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
namespace GridUI
{
    public class GameWindow : GameScreen, IDragHandler, IPointerDownHandler, IPointerUpHandler
    {
        //Variables
        [SerializeField]
        protected Image dragZone;
        [SerializeField]
        protected Image resizeZone;
        [SerializeField]
        protected Image focusHighlight;

        [SerializeField]
        protected Button closeButton;

        [SerializeField]
        FocusHelper[] focusHelpers;

        /// <summary>
        /// Minimum size in canvas units, never undercut by SetWindowSize or a resize drag.
        /// </summary>
        [SerializeField]
        protected float minWidth;
        [SerializeField]
        protected float minHeight;

        protected bool resizing;
        protected bool dragging;
        /// <summary>
        /// Set on press. For dragging, it is the pointer minus the window position; for resizing,
        /// it is the pointer's distance from the resize zone's position, with y counted downward.
        /// </summary>
        protected Vector2 offset;
        /// <summary>
        /// Cached in Initialise and used by the methods here without a null check, so Initialise
        /// must run first.
        /// </summary>
        public RectTransform rectTransform;

        //Functions
        public override void Initialise(PrefabManager prefabManager, SpriteManager spriteManager)
        {

            base.Initialise(prefabManager, spriteManager);

            //Init close button
            if (closeButton != null)
                closeButton.onClick.AddListener(OnClose);
            // Escape is bound to this game object, and ActionClose ignores it for windows without
            // a close button.
            ActionManager.instance.AddKeyAction(ActionClose, gameObject, KeyCode.Escape);

            //Init focus delegate
            foreach (FocusHelper focus in focusHelpers)
            {
                focus.Clear();
                focus.onFocus += FocusThis;
            }

            rectTransform = transform as RectTransform;
        }

        protected virtual void OnWindowResized() { }

        public virtual void SetFocus(bool isFocused)
        {
            focusHighlight.gameObject.SetActive(isFocused);
        }

        /// <summary>
        /// Saved values are fractions of the canvas size, with y stored negative, and the size is
        /// held to at least the minimum fraction. On a 1000×500 canvas, scaleX 0.5 with positionX
        /// 0.7 gives 0.7 + 0.5 &gt; 1, so x becomes 0.5: the window sits at 500 units and is 500
        /// wide.
        /// </summary>
        public virtual void SetWindowFromData(WindowSaveData windowSaveData)
        {
            RectTransform canvas = UIController.instance.canvasTransform;
            float normalizedMinWidth = minWidth / canvas.sizeDelta.x;
            float normalizedMinHeight = minHeight / canvas.sizeDelta.y;

            float posX = Mathf.Clamp01(windowSaveData.positionX);
            float posY = Mathf.Clamp01(-windowSaveData.positionY);

            float scaleX = Mathf.Clamp(windowSaveData.scaleX, normalizedMinWidth, 1);
            float scaleY = Mathf.Clamp(windowSaveData.scaleY, normalizedMinHeight, 1);

            if ((posX + scaleX) > 1)
                posX = 1 - scaleX;

            if ((posY + scaleY) > 1)
                posY = 1 - scaleY;

            rectTransform.localPosition = new Vector3(posX * canvas.sizeDelta.x, -posY * canvas.sizeDelta.y, 0);
            SetWindowSize(scaleX * canvas.sizeDelta.x, scaleY * canvas.sizeDelta.y);

            // This fraction clamping ignores pivots, so KeepOnScreen then checks the result
            // against windowParent with both pivots.
            KeepOnScreen();
        }

        /// <summary>
        /// Inverse of SetWindowFromData: position and size are divided by the canvas size, so the
        /// layout is stored relative to it.
        /// </summary>
        public virtual WindowSaveData GetWindowSaveData()
        {
            RectTransform canvas = UIController.instance.canvasTransform;

            WindowSaveData data = new WindowSaveData()
            {
                windowName = gameObject.name,
                positionX = rectTransform.localPosition.x / canvas.sizeDelta.x,
                positionY = rectTransform.localPosition.y / canvas.sizeDelta.y,
                scaleX = rectTransform.sizeDelta.x / canvas.sizeDelta.x,
                scaleY = rectTransform.sizeDelta.y / canvas.sizeDelta.y,
                isActive = gameObject.activeSelf
            };

            return data;
        }

        /// <summary>
        /// The action type is ignored, and a window with no close button cannot be closed by key.
        /// </summary>
        protected void ActionClose(ActionManager.ActionType actionType)
        {
            if (closeButton != null)
                OnClose();
        }

        /// <summary>
        /// Focus is cleared only if this window holds it, so closing does not take focus from
        /// another window.
        /// </summary>
        protected virtual void OnClose()
        {
            if (UIController.instance.FocusWindow == this)
                UIController.instance.FocusWindow = null;

            UIController.instance.SetActive(this, false, false);
        }

        /// <summary>
        /// Dragging keeps the press offset between the pointer and anchoredPosition in windowParent
        /// space. Resizing reads the pointer in the window's own space and clamps the size between
        /// the minimum and a limit taken from the parent size and the current localPosition.
        /// </summary>
        public void OnDrag(PointerEventData eventData)
        {
            if (dragging)
            {
                Vector2 localPoint;
                //translate inputPos to parentSpace
                RectTransformUtility.ScreenPointToLocalPointInRectangle(UIController.instance.windowParent, eventData.position, null, out localPoint);

                //offset it so they aren't at the same place
                rectTransform.anchoredPosition = localPoint - offset;

                KeepOnScreen();
            }

            else if (resizing)
            {
                RectTransform windowParent = UIController.instance.windowParent;

                Vector2 localPoint;
                //translate inputPos to the window's local space
                RectTransformUtility.ScreenPointToLocalPointInRectangle(rectTransform, eventData.position, null, out localPoint);

                //offset it so they aren't at the same place
                float sizeDeltaX = Mathf.Clamp(localPoint.x - offset.x, minWidth, windowParent.rect.width - rectTransform.localPosition.x);
                // Negating y turns the downward pointer distance into a positive height. A
                // negative localPosition.y lowers the height limit by that amount.
                float sizeDeltaY = Mathf.Clamp(-localPoint.y - offset.y, minHeight, windowParent.rect.height + rectTransform.localPosition.y);

                // SetWindowSize sets sizeDelta again, applies the minimum, calls OnWindowResized
                // and re-clamps the position.
                rectTransform.sizeDelta = new Vector2(sizeDeltaX, sizeDeltaY);

                SetWindowSize(sizeDeltaX, sizeDeltaY);
            }
        }

        /// <summary>
        /// Any press focuses the window, even outside both zones. Where the two zones overlap, the
        /// drag zone wins.
        /// </summary>
        public void OnPointerDown(PointerEventData eventData)
        {
            UIController.instance.FocusWindow = this;

            if (dragZone != null && RectTransformUtility.RectangleContainsScreenPoint(dragZone.rectTransform, eventData.position))
            {
                Vector2 localPoint;

                //translate inputPos to parentSpace
                RectTransformUtility.ScreenPointToLocalPointInRectangle(UIController.instance.windowParent, eventData.position, null, out localPoint);

                dragging = true;

                //generate the offset
                offset = localPoint - rectTransform.anchoredPosition;

            }

            else if (resizeZone != null && RectTransformUtility.RectangleContainsScreenPoint(resizeZone.rectTransform, eventData.position))
            {
                resizing = true;

                // Offset of the press from the resize zone's position, with y counted downward to
                // match the negated y in OnDrag.
                float x = eventData.position.x - resizeZone.rectTransform.position.x;
                float y = resizeZone.rectTransform.position.y - eventData.position.y;

                offset = new Vector2(x, y);
            }
        }

        public void OnPointerUp(PointerEventData eventData)
        {
            dragging = false;
            resizing = false;
        }

        /// <summary>
        /// Moves to the given local position and shrinks to the minimum size, after which
        /// KeepOnScreen still applies.
        /// </summary>
        public void ResetWindow(Vector3 position)
        {
            rectTransform.localPosition = position;

            SetWindowSize(minWidth, minHeight);
        }

        /// <summary>
        /// Path for size changes that subclasses observe: it enforces the minimums, calls
        /// OnWindowResized, then re-clamps the position, since a larger window can overflow.
        /// </summary>
        protected void SetWindowSize(float x, float y)
        {
            x = Mathf.Max(minWidth, x);
            y = Mathf.Max(minHeight, y);

            rectTransform.sizeDelta = new Vector2(x, y);
            OnWindowResized();

            KeepOnScreen();
        }

        private void FocusThis()
        {
            UIController.instance.FocusWindow = this;
        }

        //Ensures the window stays on screen
        private void KeepOnScreen()
        {
            // Each check reads the current anchoredPosition, not the value corrected just before
            // it, so in a window larger than the parent the bottom and left corrections win. For
            // example, with a parent 800 high and a window 100 high, both pivots 0.5, at y 380:
            // the top edge 430 > 400, so y becomes 400 − 50 = 350.
            RectTransform canvas = UIController.instance.windowParent;

            float posX = rectTransform.anchoredPosition.x;
            float posY = rectTransform.anchoredPosition.y;

            if (IsTooHigh(canvas))
                posY = (canvas.rect.height * (1 - canvas.pivot.y)) - (rectTransform.sizeDelta.y * (1 - rectTransform.pivot.y));

            if (IsTooLow(canvas))
                posY = -canvas.rect.height * canvas.pivot.y + rectTransform.sizeDelta.y * rectTransform.pivot.y;

            if (IsTooFarRight(canvas))
                posX = (canvas.rect.width * (1 - canvas.pivot.x)) - (rectTransform.sizeDelta.x * (1 - rectTransform.pivot.x));

            if (IsTooFarLeft(canvas))
                posX = -canvas.rect.width * canvas.pivot.x + rectTransform.sizeDelta.x * rectTransform.pivot.x;

            rectTransform.anchoredPosition = new Vector2(posX, posY);
        }

        /// <summary>
        /// The top edge is the position plus the part of the height above the pivot, compared with
        /// the part of the parent above its pivot. The other three checks mirror this for their own
        /// edges.
        /// </summary>
        private bool IsTooHigh(RectTransform parent)
        {
            return rectTransform.anchoredPosition.y + rectTransform.sizeDelta.y * (1 - rectTransform.pivot.y) >
                        parent.rect.height * (1 - parent.pivot.y);
        }

        private bool IsTooLow(RectTransform parent)
        {
            return rectTransform.anchoredPosition.y - rectTransform.sizeDelta.y * rectTransform.pivot.y <
                        -parent.rect.height * parent.pivot.y;
        }

        private bool IsTooFarRight(RectTransform parent)
        {
            return rectTransform.anchoredPosition.x + rectTransform.sizeDelta.x * (1 - rectTransform.pivot.x) >
                        parent.rect.width * (1 - parent.pivot.x);
        }

        private bool IsTooFarLeft(RectTransform parent)
        {
            return rectTransform.anchoredPosition.x - rectTransform.sizeDelta.x * rectTransform.pivot.x <
                        -parent.rect.width * parent.pivot.x;
        }
    }
}
