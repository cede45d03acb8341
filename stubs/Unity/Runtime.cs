// The Unity stand-in's host hook (not a Unity API): the player and the tests run frames, send input and watch texts through it.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
    public static class PlayerLoop
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        internal static readonly List<Object> pendingDestroy = new List<Object>();
        internal static readonly Dictionary<string, Object> resources = new Dictionary<string, Object>();
        private static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();
        internal static int frameCount;
        private static bool quitSent;
        private static GameObject mouseOver;
        private static GameObject mouseDownOn;

        // Raised by every text setter (Text, TMP_Text, TMP_InputField) when the value changes.
        public static event Action<Component, string> onTextChanged;

        public static bool QuitRequested { get; private set; }

        public static void RegisterResource(string name, Object asset)
        {
            resources[name] = asset;
        }

        /// <summary>
        /// No FixedUpdate or physics step runs here, unlike in a Unity frame.
        /// </summary>
        public static void Frame()
        {
            frameCount++;
            Time.Advance();
            Input.Advance();
            SendMouseEvents();
            MonoBehaviour[] all = behaviours.ToArray();
            foreach (MonoBehaviour b in all)
            {
                if (!b.started && b.awoken && Running(b))
                {
                    b.started = true;
                    Send(b, "Start");
                }
            }
            foreach (MonoBehaviour b in all)
            {
                if (b.started && Running(b))
                {
                    Send(b, "Update");
                }
            }
            foreach (MonoBehaviour b in all)
            {
                foreach (Coroutine c in b.routines.ToArray())
                {
                    if (b.routines.Contains(c) && frameCount >= c.resumeFrame && Time.time >= c.resumeTime && !b.destroyed && b.gameObject.activeInHierarchy)
                    {
                        Step(b, c);
                    }
                }
            }
            foreach (MonoBehaviour b in all)
            {
                foreach (MonoBehaviour.Invocation inv in b.invokes.ToArray())
                {
                    RunInvoke(b, inv);
                }
            }
            foreach (MonoBehaviour b in all)
            {
                if (b.started && Running(b))
                {
                    Send(b, "LateUpdate");
                }
            }
            while (pendingDestroy.Count > 0)
            {
                Object[] doomed = pendingDestroy.ToArray();
                pendingDestroy.Clear();
                foreach (Object o in doomed)
                {
                    DestroyNow(o);
                }
            }
        }

        // Runs frames in real time until Application.Quit (or beforeFrame returns false), then sends OnApplicationQuit.
        public static void Run(int fps = 60, Func<bool> beforeFrame = null)
        {
            Stopwatch clock = new Stopwatch();
            while (!QuitRequested)
            {
                clock.Restart();
                if (beforeFrame != null && !beforeFrame())
                {
                    break;
                }
                Frame();
                int wait = 1000 / fps - (int)clock.ElapsedMilliseconds;
                if (wait > 0)
                {
                    Thread.Sleep(wait);
                }
            }
            Quit();
        }

        // Ends the loop and sends OnApplicationQuit to every behaviour, once.
        public static void Quit()
        {
            QuitRequested = true;
            if (quitSent)
            {
                return;
            }
            quitSent = true;
            Broadcast("OnApplicationQuit");
        }

        public static void SendApplicationFocus(bool focus)
        {
            Broadcast("OnApplicationFocus", focus);
        }

        public static void SendApplicationPause(bool pause)
        {
            Broadcast("OnApplicationPause", pause);
        }

        // Forgets the whole scene and the engine's static state, so a test can build a new scene in the same process.
        public static void Reset()
        {
            foreach (GameObject go in objects)
            {
                go.destroyed = true;
                foreach (Component c in go.components)
                {
                    c.destroyed = true;
                }
            }
            objects.Clear();
            behaviours.Clear();
            pendingDestroy.Clear();
            resources.Clear();
            onTextChanged = null;
            frameCount = 0;
            mouseOver = mouseDownOn = null;
            QuitRequested = false;
            quitSent = false;
            Input.Reset();
            Time.Reset();
            RenderTexture.active = null;
        }

        // As Unity does before Update: OnMouseOver/Exit to the object whose collider is first under the pointer, and
        // OnMouseDown to it when the left button goes down, then OnMouseDrag each frame it is held and OnMouseUp, to that same object.
        private static void SendMouseEvents()
        {
            // Unlike Unity, OnMouseEnter is never sent, and the pointer ray comes only from
            // Camera.main.
            GameObject over = null;
            Camera cam = Camera.main;
            if (cam != null && Physics.Raycast(cam.ScreenPointToRay(Input.mousePosition), out RaycastHit hit))
            {
                over = hit.collider.gameObject;
            }
            if (mouseOver != over)
            {
                SendToObject(mouseOver, "OnMouseExit");
            }
            mouseOver = over;
            SendToObject(over, "OnMouseOver");
            if (Input.GetMouseButtonDown(0))
            {
                mouseDownOn = over;
                SendToObject(over, "OnMouseDown");
            }
            else if (Input.GetMouseButton(0))
            {
                SendToObject(mouseDownOn, "OnMouseDrag");
            }
            if (Input.GetMouseButtonUp(0))
            {
                SendToObject(mouseDownOn, "OnMouseUp");
                mouseDownOn = null;
            }
        }

        private static void SendToObject(GameObject go, string message)
        {
            if (Object.IsNull(go))
            {
                return;
            }
            foreach (Component c in go.components.ToArray())
            {
                if (c is MonoBehaviour b && Running(b))
                {
                    Send(b, message);
                }
            }
        }

        internal static void TextChanged(Component text, string value)
        {
            onTextChanged?.Invoke(text, value);
        }

        internal static void RequestQuit()
        {
            QuitRequested = true;
        }

        private static bool Running(MonoBehaviour b) => !b.destroyed && b.enabled && b.gameObject.activeInHierarchy;

        private static void Broadcast(string message, params object[] args)
        {
            foreach (MonoBehaviour b in behaviours.ToArray())
            {
                if (!b.destroyed && b.awoken)
                {
                    Send(b, message, args);
                }
            }
        }

        private static MethodInfo Find(Type type, string name, int argCount)
        {
            if (messages.TryGetValue((type, name), out MethodInfo found))
            {
                return found;
            }
            for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (m.Name == name && m.GetParameters().Length == argCount)
                    {
                        found = m;
                        break;
                    }
                }
                if (found != null)
                {
                    break;
                }
            }
            messages[(type, name)] = found;
            return found;
        }

        // Calls a message (or an invoked method) by name if the behaviour has it; an exception is logged and the loop goes on.
        internal static void Send(MonoBehaviour b, string message, params object[] args)
        {
            MethodInfo m = Find(b.GetType(), message, args.Length);
            if (m == null)
            {
                return;
            }
            try
            {
                m.Invoke(b, args.Length == 0 ? null : args);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
            }
        }

        internal static void Step(MonoBehaviour b, Coroutine c)
        {
            bool more;
            try
            {
                more = c.routine.MoveNext();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                more = false;
            }
            if (!more)
            {
                b.routines.Remove(c);
                return;
            }
            c.resumeFrame = frameCount + 1;
            // Only WaitForSeconds delays resumption. Any other yielded value, such as another
            // coroutine, resumes on the next frame, whereas Unity waits for it to finish.
            c.resumeTime = c.routine.Current is WaitForSeconds w ? Time.time + w.seconds : 0f;
        }

        private static void RunInvoke(MonoBehaviour b, MonoBehaviour.Invocation inv)
        {
            if (b.destroyed || !b.gameObject.activeInHierarchy)
            {
                return;
            }
            // at most once a frame, however small the rate
            if (inv.next <= Time.time)
            {
                if (inv.rate <= 0)
                {
                    b.invokes.Remove(inv);
                }
                inv.next += inv.rate;
                Send(b, inv.method);
            }
            if (inv.next <= Time.time)
            {
                inv.next = Time.time + inv.rate;
            }
        }

        // The object's activeInHierarchy has just turned to nowActive: Awake/OnEnable or OnDisable down its tree.
        internal static void ActivationChanged(GameObject go, bool nowActive, bool root = true)
        {
            if (!root && !go.active)
            {
                return;
            }
            foreach (Component c in go.components.ToArray())
            {
                if (go.activeInHierarchy != nowActive)
                {
                    return;
                }
                if (c is MonoBehaviour mb && !mb.destroyed)
                {
                    if (nowActive)
                    {
                        Activate(mb);
                    }
                    else
                    {
                        if (mb.awoken && mb.enabled)
                        {
                            Send(mb, "OnDisable");
                        }
                        mb.routines.Clear();
                    }
                }
            }
            foreach (Transform child in go.transform.children.ToArray())
            {
                ActivationChanged(child.gameObject, nowActive, false);
            }
        }

        internal static void Activate(MonoBehaviour mb)
        {
            if (!mb.awoken)
            {
                mb.awoken = true;
                Send(mb, "Awake");
            }
            if (mb.enabled && !mb.destroyed && mb.gameObject.activeInHierarchy)
            {
                Send(mb, "OnEnable");
            }
        }

        internal static void DestroyNow(Object o)
        {
            if (o.destroyed)
            {
                return;
            }
            if (o is GameObject go)
            {
                bool active = go.activeInHierarchy;
                go.transform.parentTransform?.children.Remove(go.transform);
                go.transform.parentTransform = null;
                DestroyTree(go, active);
            }
            else if (o is Transform)
            {
                Debug.LogError("Destroying the transform component is not permitted.");
            }
            else if (o is Component c)
            {
                DestroyComponent(c, c.gameObject.activeInHierarchy);
                c.gameObject.components.Remove(c);
            }
            else
            {
                o.destroyed = true;
            }
        }

        private static void DestroyTree(GameObject go, bool active)
        {
            foreach (Transform child in go.transform.children.ToArray())
            {
                DestroyTree(child.gameObject, active && child.gameObject.active);
            }
            foreach (Component c in go.components)
            {
                DestroyComponent(c, active);
            }
            go.destroyed = true;
            objects.Remove(go);
        }

        private static void DestroyComponent(Component c, bool active)
        {
            // OnDestroy is never sent here, whereas Unity calls it on a destroyed behaviour that
            // had been awoken.
            if (c is MonoBehaviour mb)
            {
                if (active && mb.awoken && mb.enabled)
                {
                    Send(mb, "OnDisable");
                }
                mb.routines.Clear();
                mb.invokes.Clear();
                behaviours.Remove(mb);
            }
            c.destroyed = true;
        }
    }
}
