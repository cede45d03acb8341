/*
 * Routes Unity keyboard, mouse-button and scroll input to registered callbacks. Callers register
 * actions through the Add methods, each tying a callback to a receiving GameObject. On each frame
 * with input, Update hands the UI controller's focus window to every action's TestAction in
 * registration order. An action fires only when its object is active and passes the focus rule.
 * Initialise must run before any input arrives, because Update reads the controller it stores.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ActionManager : MonoBehaviour
{
    /// <summary>
    /// Phase passed to key and mouse-button callbacks; the actions shown here never pass None.
    /// </summary>
    public enum ActionType { None, Down, Up, Hold }

    /// <summary>
    /// Actions are only ever added, never removed, and are tested in the order they were added.
    /// </summary>
    List<InputAction> actions = new List<InputAction>();

    public static ActionManager instance;
    GridUI.UIController uiController;
    public void Initialise(GridUI.UIController uiController)
    {
        this.uiController = uiController;
        instance = this;
    }

    public void AddKeyAction(Action<ActionType> callback, GameObject receivingObject,
       KeyCode keyCode)
    {
        actions.Add(new KeyboardAction(callback, receivingObject, keyCode));
    }

    public void AddMouseButtonAction(Action<ActionType> callback, GameObject receivingObject, int buttonIndex)
    {
        actions.Add(new MouseButtonAction(callback, receivingObject, buttonIndex));
    }

    public void AddMouseScrollAction(Action<Vector2> callback, GameObject receivingObject)
    {
        actions.Add(new MouseScrollAction(callback, receivingObject));
    }

    /// <summary>
    /// Whether any key was held on the previous frame, so the frame on which a key is released
    /// still counts as input and Up callbacks can fire.
    /// </summary>
    bool anyKeyLastFrame;

    void Update()
    {
        // Read before it is overwritten: true here means a key was down last frame, even if
        // nothing is down now.
        bool keyReleased = anyKeyLastFrame;
        anyKeyLastFrame = Input.anyKey;
        // Idle-frame exit: mouse buttons 0 to 2 are checked only when no key is held, pressed or
        // just released and the scroll is zero; if none of them is held or released either, no
        // action is tested.
        if (!Input.anyKey && !Input.anyKeyDown && !keyReleased && Input.mouseScrollDelta == Vector2.zero)
        {
            bool mouseInput = false;
            for (int i = 0; i < 3; i++)
            {
                if (Input.GetMouseButton(i) || Input.GetMouseButtonUp(i))
                {
                    mouseInput = true;
                    break;
                }
            }
            if (!mouseInput)
                return;
        }

        // Null when no window has focus, which makes the actions skip window objects instead.
        GridUI.GameWindow priorityWindow = uiController.FocusWindow;

        for (int i = 0; i < actions.Count; i++)
        {
            actions[i].TestAction(priorityWindow);
        }
    }
}

/// <summary>
/// Subclasses override TestAction to check their own input and the focus rule, and RunAction to
/// invoke the callback.
/// </summary>
public class InputAction
{
    protected Action<ActionManager.ActionType> callback;
    protected GameObject receivingObject;

    public InputAction(Action<ActionManager.ActionType> callback, GameObject receivingObject)
    {
        this.callback = callback;
        this.receivingObject = receivingObject;
    }

    public virtual void TestAction(GridUI.GameWindow priorityWindow) { }

    protected virtual void RunAction() { }
}

public class KeyboardAction: InputAction
{
    KeyCode keyCode;

    public KeyboardAction(Action<ActionManager.ActionType> callback, GameObject receivingObject, KeyCode keyCode): base(callback, receivingObject)
    {
        this.keyCode = keyCode;
    }

    public override void TestAction(GridUI.GameWindow priorityWindow)
    {
        //Return if object is not currently active
        if (!receivingObject.activeSelf)
            return;

        if (Input.GetKeyUp(keyCode) || Input.GetKey(keyCode))
        {
            // Example: with window A focused, an action bound to A's GameObject runs, while one
            // bound to any other object, window or not, is dropped.
            if (priorityWindow != null)
            {
                if (receivingObject != priorityWindow.gameObject)
                    return;
            }
            else 
            {
                // No window has focus, so only receivers without a GameWindow component get the
                // input.
                if (receivingObject.GetComponent<GridUI.GameWindow>() != null)
                    return;
            }

            RunAction();
        }
    }

    /// <summary>
    /// On the frame a key goes down, both Down and Hold are reported; on later held frames only
    /// Hold is reported; Up is reported when the key is released.
    /// </summary>
    protected override void RunAction()
    {
        //Don't wait until key is off to track for hold
        if (Input.GetKeyDown(keyCode))
            callback(ActionManager.ActionType.Down);

        if (Input.GetKeyUp(keyCode))
            callback(ActionManager.ActionType.Up);

        if (Input.GetKey(keyCode))
            callback(ActionManager.ActionType.Hold);
    }
}

public class MouseButtonAction : InputAction
{
    int buttonIndex;

    public MouseButtonAction(Action<ActionManager.ActionType> callback, GameObject receivingObject, int buttonIndex) : base(callback, receivingObject)
    {
        this.buttonIndex = buttonIndex;
    }

    public override void TestAction(GridUI.GameWindow priorityWindow)
    {
        //Return if object is not currently active
        if (!receivingObject.activeSelf)
            return;

        // Same focus rule as KeyboardAction; buttonIndex is Unity's mouse button number.
        if (Input.GetMouseButtonUp(buttonIndex) || Input.GetMouseButton(buttonIndex))
        {
            if (priorityWindow != null)
            {
                if (receivingObject != priorityWindow.gameObject)
                    return;
            }
            else
            {
                if (receivingObject.GetComponent<GridUI.GameWindow>() != null)
                    return;
            }

            RunAction();
        }
           
    }

    protected override void RunAction()
    {
        //Don't wait until key is off to track for hold
        if (Input.GetMouseButtonDown(buttonIndex))
            callback(ActionManager.ActionType.Down);

        if (Input.GetMouseButtonUp(buttonIndex))
            callback(ActionManager.ActionType.Up);

        if (Input.GetMouseButton(buttonIndex))
            callback(ActionManager.ActionType.Hold);
    }
}

public class MouseScrollAction : InputAction
{
    int buttonIndex;

    Action<Vector2> scrollCallback;

    /// <summary>
    /// Scroll reports a Vector2 delta rather than a phase, so the base callback is null and
    /// scrollCallback is used instead.
    /// </summary>
    public MouseScrollAction(Action<Vector2> scrollCallback, GameObject receivingObject) : base(null, receivingObject)
    {
        this.scrollCallback = scrollCallback;
    }

    public override void TestAction(GridUI.GameWindow priorityWindow)
    {
        //Return if object is not currently active
        if (!receivingObject.activeSelf)
            return;

        // Any nonzero scroll on either axis triggers the action.
        if (Input.mouseScrollDelta != Vector2.zero)
        {
            if (priorityWindow != null)
            {
                if (receivingObject != priorityWindow.gameObject)
                    return;
            }
            else
            {
                if (receivingObject.GetComponent<GridUI.GameWindow>() != null)
                    return;
            }

            RunAction();
        }
    }

    protected override void RunAction()
    {
        scrollCallback(Input.mouseScrollDelta);
    }
}
