/*
 * Drives one camera in two modes, chosen each frame by GridManager. In a 2D grid it pans an
 * orthographic camera and changes its orthographic size. In a 3D grid it orbits a perspective
 * camera around a ground target held in positionX, positionY, rotationX, rotationY and distance.
 * Key, wheel and drag handlers change that state, and RecalculateCamera is the one place the 3D
 * transform is built from it. Each change of view raises onCameraReposition with the camera
 * transform, and the save and load methods copy the state to and from GridSaveData.
 */
using System;
using GridUI;
using UnityEngine;

public class CameraController : MonoBehaviour
{
    public static CameraController instance;
    public Camera targetCamera;
    /// <summary>
    /// Holds 1 - distance / camDistMax, so it is 0 at the far 3D limit and rises as the camera
    /// closes in; distance 50 of 200 gives 0.75. Zooming in 2D leaves it unchanged.
    /// </summary>
    public float zoomFactor { get; private set; }

    /// <summary>
    /// Pitch and yaw in radians; Update keeps rotationX within ±1.57.
    /// </summary>
    private float rotationX;
    private float rotationY;
    /// <summary>
    /// Ground point the 3D camera orbits; positionY is world Z, not height.
    /// </summary>
    private float positionX;
    private float positionY;
    /// <summary>
    /// Orbit radius, which the zoom handlers keep within 10 to 200.
    /// </summary>
    private float distance;
    /// <summary>
    /// Mouse position from the previous frame of a drag; each drag delta is measured from it.
    /// </summary>
    private float oldMouseX;
    private float oldMouseY;
    /// <summary>
    /// Zoom step for the current key frame or wheel event; its sign sets the direction.
    /// </summary>
    private float mouseScroll;
    private float camDistMax;
    /// <summary>
    /// Key zoom speed: reset to 10 on key down and growing while the key is held.
    /// </summary>
    private float scrollVel;
    public float zoomScrollSpeed2D = 2;
    public float zoomScrollSpeed3D = 8;

    public void Initialise()
    {
        instance = this;

        ActionManager.instance.AddKeyAction(ScrollIn, targetCamera.gameObject, KeyCode.O);
        ActionManager.instance.AddKeyAction(ScrollOut, targetCamera.gameObject, KeyCode.I);
        ActionManager.instance.AddMouseScrollAction(MouseScroll, targetCamera.gameObject);

        ResetCamera();
    }

    /// <summary>
    /// Down only primes the speed at 10. Any other action type adds 100 per second to the speed and
    /// zooms by speed times frame time, so holding the key accelerates. At 50 fps the first held
    /// frame gives speed 12 and a step of -0.24, which KeyScroll turns into a larger orthographic
    /// size or distance.
    /// </summary>
    void ScrollIn(ActionManager.ActionType actionType)
    {
        if (actionType == ActionManager.ActionType.Down)
        {
            scrollVel = 10;
        }
        else
        {
            scrollVel += 100 * Time.deltaTime;
            mouseScroll = -scrollVel * Time.deltaTime;
            KeyScroll();
        }
    }

    /// <summary>
    /// Mirror of ScrollIn with a positive step, so KeyScroll shrinks the orthographic size or
    /// distance.
    /// </summary>
    void ScrollOut(ActionManager.ActionType actionType)
    {
        if (actionType == ActionManager.ActionType.Down)
        {
            scrollVel = 10;
        }
        else
        {
            scrollVel += 100 * Time.deltaTime;
            mouseScroll = scrollVel * Time.deltaTime;
            KeyScroll();
        }
    }

    /// <summary>
    /// Subtracts mouseScroll, whereas MouseScroll adds it, so the sign convention is reversed here.
    /// Key zoom allows orthographic sizes of 10 to 100, while the wheel allows 25 to 50. A size
    /// outside the wheel's range is pulled back into it on the next wheel event.
    /// </summary>
    void KeyScroll()
    {
        if (GridManager.instance.IsGrid2D())
        {
            targetCamera.orthographicSize -= mouseScroll;
            if (targetCamera.orthographicSize < 10) targetCamera.orthographicSize = 10;
            if (targetCamera.orthographicSize > 100) targetCamera.orthographicSize = 100;
            onCameraReposition(targetCamera.transform);
        }
        else
        {
            // The transform is rebuilt before zoomFactor is updated; both key and wheel zoom use
            // the same 10 to 200 limits.
            distance -= mouseScroll;
            if (distance > 200) distance = 200;
            else if (distance < 10)
            {
                distance = 10;
            }
            RecalculateCamera();
            zoomFactor = 1 - (distance / camDistMax);
        }
    }

    /// <summary>
    /// In 2D, one notch with y = 1 gives a step of -2, shrinking the orthographic size by 2 within
    /// 25 to 50. In 3D it gives a step of -8, and distance moves by four times that, 32 units,
    /// within 10 to 200.
    /// </summary>
    void MouseScroll(Vector2 scrollDelta)
    {
        if (GridManager.instance.IsGrid2D())
        {
            mouseScroll = -scrollDelta.y * zoomScrollSpeed2D;
            targetCamera.orthographicSize += mouseScroll;
            if (targetCamera.orthographicSize < 25) targetCamera.orthographicSize = 25;
            if (targetCamera.orthographicSize > 50) targetCamera.orthographicSize = 50;
            onCameraReposition(targetCamera.transform);
        }
        else
        {
            mouseScroll = -scrollDelta.y * zoomScrollSpeed3D;
            distance += mouseScroll * 4;
            if (distance > 200) distance = 200;
            else if (distance < 10)
            {
                distance = 10;
            }

            RecalculateCamera();
            zoomFactor = 1 - (distance / camDistMax);
        }
    }

    /// <summary>
    /// Polls input every frame. In 2D the middle button or Tab pans. In 3D the right button orbits
    /// unless Left Shift is held, and the middle button or Tab pans. The first frame of a drag only
    /// records the mouse position, so the view does not jump.
    /// </summary>
    void Update()
    {
        if (GridManager.instance.IsGrid2D())
        {
            if (Input.GetMouseButtonDown(2) || Input.GetKeyDown(KeyCode.Tab)) // middle-mouse / Tab
            {
                oldMouseX = Input.mousePosition.x;
                oldMouseY = Input.mousePosition.y;
            }
            else if(Input.GetMouseButton(2) || Input.GetKey(KeyCode.Tab))
            {
                var pos = targetCamera.transform.position;
                // Dragging 50 pixels right moves the camera 5 units left, so the grid follows the
                // pointer; the position is then clamped to ±40 by ±24.
                pos.x -= (Input.mousePosition.x - oldMouseX) * 0.1f;
                pos.y -= (Input.mousePosition.y - oldMouseY) * 0.1f;
                pos.x = Mathf.Clamp(pos.x, -40, 40);
                pos.y = Mathf.Clamp(pos.y, -24, 24);
                targetCamera.transform.position = pos;
                // Re-anchored every frame, so the next delta covers only the next frame's
                // movement.
                oldMouseX = Input.mousePosition.x;
                oldMouseY = Input.mousePosition.y;
                onCameraReposition(targetCamera.transform);
            }
        }
        else if (GridManager.instance.IsGrid3D())
        {
            // Releasing Left Shift also re-anchors, because rotation is paused while Shift is held
            // and the stored position would otherwise be stale.
            if (Input.GetMouseButtonDown(1) || Input.GetKeyUp(KeyCode.LeftShift)) // right-click/left-shift
            {
                oldMouseX = Input.mousePosition.x;
                oldMouseY = Input.mousePosition.y;
            }
            else if (Input.GetMouseButton(1) && !Input.GetKey(KeyCode.LeftShift))
            {
                // 200 pixels of drag turn the view by one radian.
                var deltaX = (Input.mousePosition.x - oldMouseX) / 200.0f;
                var deltaY = (Input.mousePosition.y - oldMouseY) / 200.0f;
                rotationY += deltaX;
                rotationX += deltaY;

                deltaX *= Mathf.Rad2Deg;
                deltaY *= Mathf.Rad2Deg;

                // A pitch limit of ±1.57 radians keeps the camera from passing over the top of the
                // orbit.
                if (rotationX < -1.57f)
                    rotationX = -1.57f;
                else if (rotationX > 1.57f)
                    rotationX = 1.57f;

                oldMouseX = Input.mousePosition.x;
                oldMouseY = Input.mousePosition.y;

                RecalculateCamera();
            }
            // translate camera
            else if (Input.GetMouseButtonDown(2) || Input.GetKeyDown(KeyCode.Tab)) // middle-mouse click/ Tab
            {

                oldMouseX = Input.mousePosition.x;
                oldMouseY = Input.mousePosition.y;
            }
            else if (Input.GetMouseButton(2) || Input.GetKey(KeyCode.Tab))
            {
                // Camera forward, flattened onto the ground plane and normalised, so vertical
                // drags slide the target across the ground whatever the pitch.
                Vector2 direction;
                direction = Vector2.zero;
                direction.x = targetCamera.transform.forward.x;
                direction.y = targetCamera.transform.forward.z;
                direction.Normalize();

                // Pan speed scales with distance: at distance 200 a 10 pixel drag moves 4 units,
                // and at distance 10 it moves 0.2.
                positionX -= (targetCamera.transform.right.x) * (Input.mousePosition.x - oldMouseX) / 500.0f * distance;
                positionY -= (targetCamera.transform.right.z) * (Input.mousePosition.x - oldMouseX) / 500.0f * distance;

                positionX -= (direction.x) * (Input.mousePosition.y - oldMouseY) / 500.0f * distance;
                positionY -= (direction.y) * (Input.mousePosition.y - oldMouseY) / 500.0f * distance;

                oldMouseX = Input.mousePosition.x;
                oldMouseY = Input.mousePosition.y;


                // Only positionX is limited, to half of GridManager's maximum width either side of
                // zero; positionY is not limited here.
                if (positionX < -GridManager.instance.GetMaxWidth() / 2f)
                    positionX = -GridManager.instance.GetMaxWidth() / 2f;
                else if (positionX > GridManager.instance.GetMaxWidth() / 2f)
                    positionX = GridManager.instance.GetMaxWidth() / 2f;

                RecalculateCamera();
            }
        }
    }

    /// <summary>
    /// Sets the default 3D view: pitched -50 degrees, target (0, -6), distance 200, so zoomFactor
    /// is 0. It also sets camDistMax, which every zoomFactor calculation divides by, and re-anchors
    /// the stored mouse position.
    /// </summary>
    public void ResetCamera()
    {
        rotationX = -50f * Mathf.Deg2Rad;
        rotationY = 0;
        positionX = 0;
        positionY = -6f;
        distance = 200;
        camDistMax = 200;
        zoomFactor = 1 - (distance / camDistMax);

        oldMouseX = Input.mousePosition.x;
        oldMouseY = Input.mousePosition.y;
        RecalculateCamera();
    }

    /// <summary>
    /// Places the camera on a sphere around the target (positionX, -3, positionY). Pitch sets
    /// height and horizontal reach, and yaw turns that reach about the vertical axis. With the
    /// defaults, sin(-50°) ≈ -0.766 gives height 153.2 and cos gives reach -128.6, so the camera
    /// sits at (0, 153.2, -134.6) looking at (0, -3, -6). Height is not offset by the target's -3.
    /// </summary>
    public void RecalculateCamera()
    {
        float x = 0;
        float y = 0;
        float z = 0;
        y = -distance * Mathf.Sin(rotationX);
        z = -distance * Mathf.Cos(rotationX);
        x = z * Mathf.Sin(rotationY);
        z = z * Mathf.Cos(rotationY);
        Vector3 lookPos = new Vector3(positionX, -3, positionY);
        targetCamera.transform.position = new Vector3(x + positionX, y, z + positionY);
        targetCamera.transform.LookAt(lookPos);
        onCameraReposition(targetCamera.transform);
    }

    /// <summary>
    /// Switches to orthographic and uses the saved distance as the orthographic size. The camera
    /// sits 10 units in front of the z = 0 plane, facing straight at the saved x, y; the 3D orbit
    /// fields are untouched.
    /// </summary>
    public void Load2DCamera(GridSaveData gridSaveData)
    {
        targetCamera.orthographic = true;
        targetCamera.orthographicSize = gridSaveData.distance;
        targetCamera.transform.position = new Vector3(
            gridSaveData.positionX,
            gridSaveData.positionY,
            -10
        );

        targetCamera.transform.LookAt(new Vector3(
            gridSaveData.positionX,
            gridSaveData.positionY,
            0
        ));
        onCameraReposition(targetCamera.transform);
    }

    /// <summary>
    /// Switches to perspective and rebuilds the view from the saved orbit values. It divides by
    /// camDistMax, so ResetCamera must have run first.
    /// </summary>
    public void Load3DCamera(GridSaveData gridSaveData)
    {
        targetCamera.orthographic = false;
        positionX = gridSaveData.positionX;
        positionY = gridSaveData.positionY;
        rotationX = gridSaveData.rotationX;
        rotationY = gridSaveData.rotationY;
        distance = gridSaveData.distance;
        zoomFactor = 1 - (distance / camDistMax);
        RecalculateCamera();
    }

    /// <summary>
    /// 2D layout of GridSaveData: camera world x and y, with the orthographic size stored in
    /// distance and both rotations left at 0.
    /// </summary>
    public GridSaveData Save2DCamera(string gridName)
    {
        return new GridSaveData()
        {
            gridName = gridName,
            positionX = targetCamera.transform.position.x,
            positionY = targetCamera.transform.position.y,
            distance = targetCamera.orthographicSize
        };
    }

    public GridSaveData Save3DCamera(string gridName)
    {
        return new GridSaveData()
        {
            gridName = gridName,
            positionX = positionX,
            positionY = positionY,
            rotationX = rotationX,
            rotationY = rotationY,
            distance = distance
        };
    }

    /// <summary>
    /// Centred view with orthographic size 30, in the layout Load2DCamera reads.
    /// </summary>
    public GridSaveData GetDefault2DCamera(string gridName)
    {
        return new GridSaveData()
        {
            gridName = gridName,
            positionX = 0,
            positionY = 0,
            distance = 30
        };
    }

    /// <summary>
    /// The same values that ResetCamera applies.
    /// </summary>
    public GridSaveData GetDefault3DCamera(string gridName)
    {
        return new GridSaveData()
        {
            gridName = gridName,
            positionX = 0,
            positionY = -6f,
            rotationX = -50f * Mathf.Deg2Rad,
            rotationY = 0,
            distance = 200
        };
    }

    /// <summary>
    /// Starts with an empty handler, so it can be raised without a null check; Main subscribes
    /// uiController.UpdateFloatingText to it.
    /// </summary>
    public static event Action<Transform> onCameraReposition = a => { };
}
