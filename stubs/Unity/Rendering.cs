// Stand-in for Unity's rendering, audio and physics types (Camera, Renderer, Mesh, Material, textures, TextMesh, AudioSource, Physics, Graphics, GL): state only, nothing drawn, played or simulated; Physics.Raycast hits mesh and sphere colliders
using System;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        public bool orthographic;
        public float orthographicSize = 5f;
        public RenderTexture targetTexture;
        /// <summary>
        /// The field of view is fixed at 60 degrees, Unity's default, whereas Unity's camera lets
        /// fieldOfView be changed.
        /// </summary>
        private const float FieldOfView = 60f;

        // The enabled camera on an active object tagged "MainCamera" (the player creates it).
        public static Camera main
        {
            get
            {
                foreach (GameObject go in PlayerLoop.objects)
                {
                    if (go.tag == "MainCamera" && go.activeInHierarchy)
                    {
                        Camera cam = go.GetComponent<Camera>();
                        if (cam != null && cam.enabled)
                        {
                            return cam;
                        }
                    }
                }
                return null;
            }
        }

        public void Render()
        {
        }

        // Screen pixels per world unit at depth 1 (perspective) or at any depth (orthographic).
        private float PixelsPerUnit => Screen.height / 2f / (orthographic ? orthographicSize : (float)Math.Tan(FieldOfView * Mathf.Deg2Rad / 2));

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 local = transform.rotation.Inverse * (position - transform.position);
            float scale = orthographic || local.z == 0 ? PixelsPerUnit : PixelsPerUnit / local.z;
            return new Vector3(Screen.width / 2f + local.x * scale, Screen.height / 2f + local.y * scale, local.z);
        }

        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            float scale = orthographic || position.z == 0 ? PixelsPerUnit : PixelsPerUnit / position.z;
            Vector3 local = new Vector3((position.x - Screen.width / 2f) / scale, (position.y - Screen.height / 2f) / scale, position.z);
            return transform.position + transform.rotation * local;
        }

        public Ray ScreenPointToRay(Vector3 position)
        {
            if (orthographic)
            {
                return new Ray(ScreenToWorldPoint(new Vector3(position.x, position.y, 0)), transform.forward);
            }
            return new Ray(transform.position, (ScreenToWorldPoint(new Vector3(position.x, position.y, 1)) - transform.position).normalized);
        }
    }

    public struct Ray
    {
        internal Vector3 origin;
        internal Vector3 direction;

        /// <summary>
        /// The direction is kept exactly as given, while Unity's Ray constructor normalizes it.
        /// </summary>
        internal Ray(Vector3 origin, Vector3 direction)
        {
            this.origin = origin;
            this.direction = direction;
        }
    }

    /// <summary>
    /// Only point and collider are filled in; a Unity hit also reports distance, normal and more.
    /// </summary>
    public struct RaycastHit
    {
        public Vector3 point;
        internal Collider collider;
    }

    public static class Physics
    {
        // The nearest hit along the ray among the colliders of active objects.
        public static bool Raycast(Ray ray, out RaycastHit hitInfo)
        {
            hitInfo = default;
            float nearest = float.MaxValue;
            foreach (GameObject go in PlayerLoop.objects)
            {
                if (!go.activeInHierarchy)
                {
                    continue;
                }
                foreach (Component c in go.components)
                {
                    // Unlike Unity, colliders here can't be disabled, and layers play no part in
                    // the search.
                    if (c is Collider collider && !collider.destroyed && collider.Hit(ray, out float distance) && distance < nearest)
                    {
                        nearest = distance;
                        hitInfo.point = ray.origin + ray.direction * distance;
                        hitInfo.collider = collider;
                    }
                }
            }
            return hitInfo.collider != null;
        }
    }

    public class Renderer : Component
    {
        private Material[] shared = new Material[0];
        [NonSerialized] private bool instanced;

        // As in Unity, reading material gives this renderer its own copy of the shared one.
        public Material material
        {
            get
            {
                Instance();
                if (shared.Length == 0)
                {
                    shared = new[] { new Material((Shader)null) };
                }
                return shared[0];
            }
            set
            {
                shared = new[] { value };
                instanced = true;
            }
        }

        public Material[] materials
        {
            get
            {
                Instance();
                return (Material[])shared.Clone();
            }
            set
            {
                shared = (Material[])value.Clone();
                instanced = true;
            }
        }

        private void Instance()
        {
            if (!instanced)
            {
                instanced = true;
                shared = Array.ConvertAll(shared, m => m == null ? null : new Material(m));
            }
        }
    }

    public class MeshRenderer : Renderer
    {
    }

    public class LineRenderer : Renderer
    {
        private Vector3[] positions = { Vector3.zero, new Vector3(0, 0, 1) };   // a new LineRenderer holds two points, as in Unity

        public float startWidth;
        public float endWidth;
        public Color startColor = Color.white;
        public Color endColor = Color.white;

        public int positionCount
        {
            get => positions.Length;
            set => Array.Resize(ref positions, value);
        }

        public void SetPosition(int index, Vector3 position)
        {
            positions[index] = position;
        }
    }

    public class MeshFilter : Component
    {
        private Mesh current;

        /// <summary>
        /// There is no setter here, unlike Unity's MeshFilter.mesh.
        /// </summary>
        public Mesh mesh
        {
            get
            {
                if (current == null)
                {
                    current = new Mesh();
                }
                return current;
            }
        }
    }

    public class Mesh : Object
    {
        /// <summary>
        /// These plain fields hold the caller's own array, whereas Unity's Mesh properties copy the
        /// data on every get and set.
        /// </summary>
        public Vector3[] vertices = new Vector3[0];
        public int[] triangles = new int[0];
        public Vector2[] uv = new Vector2[0];
        public Color[] colors = new Color[0];

        public void RecalculateNormals()
        {
        }

        public void RecalculateBounds()
        {
        }
    }

    public abstract class Collider : Component
    {
        // The distance along the ray (from its origin, in world units) to where it first meets this collider.
        internal abstract bool Hit(Ray ray, out float distance);
    }

    // The mesh's triangles in world space, hit from either side.
    public class MeshCollider : Collider
    {
        private const float Edge = 1e-4f;      // so that rounding opens no crack between triangles
        public Mesh sharedMesh;

        /// <summary>
        /// Unity's mesh raycasts skip back faces by default, which this test does not.
        /// </summary>
        internal override bool Hit(Ray ray, out float distance)
        {
            distance = float.MaxValue;
            if (sharedMesh == null)
            {
                return false;
            }
            Vector3[] v = Array.ConvertAll(sharedMesh.vertices, transform.TransformPoint);
            int[] t = sharedMesh.triangles;
            for (int i = 0; i + 2 < t.Length; i += 3)
            {
                Vector3 a = v[t[i]];
                Vector3 e1 = v[t[i + 1]] - a;
                Vector3 e2 = v[t[i + 2]] - a;
                Vector3 p = Vector3.Cross(ray.direction, e2);
                float det = Vector3.Dot(e1, p);
                if (det == 0)
                {
                    continue;
                }
                Vector3 s = ray.origin - a;
                Vector3 q = Vector3.Cross(s, e1);
                float u = Vector3.Dot(s, p) / det;
                float w = Vector3.Dot(ray.direction, q) / det;
                float d = Vector3.Dot(e2, q) / det;
                if (u >= -Edge && w >= -Edge && u + w <= 1 + Edge && d >= 0 && d < distance)
                {
                    distance = d;
                }
            }
            return distance < float.MaxValue;
        }
    }

    // Unity's sphere primitive: radius 0.5 about the object's origin, scaled by its largest axis.
    public class SphereCollider : Collider
    {
        internal override bool Hit(Ray ray, out float distance)
        {
            Vector3 scale = transform.lossyScale;
            float radius = 0.5f * Math.Max(Math.Abs(scale.x), Math.Max(Math.Abs(scale.y), Math.Abs(scale.z)));
            Vector3 fromCentre = ray.origin - transform.position;
            float b = Vector3.Dot(fromCentre, ray.direction);
            float disc = b * b - Vector3.Dot(fromCentre, fromCentre) + radius * radius;
            distance = disc < 0 ? -1 : -b - (float)Math.Sqrt(disc);
            return distance >= 0;
        }
    }

    /// <summary>
    /// This derives from Component rather than Collider, so rays never hit it, unlike a Unity
    /// capsule collider.
    /// </summary>
    public class CapsuleCollider : Component
    {
    }

    public class Shader : Object
    {
        /// <summary>
        /// Any name gives a new shader here, whereas Unity returns null for a shader it can't find.
        /// </summary>
        public static Shader Find(string name)
        {
            return new Shader { name = name };
        }
    }

    public class Material : Object
    {
        public Color color = Color.white;

        /// <summary>
        /// The shader argument is ignored, whereas a Unity material keeps it as its shader.
        /// </summary>
        public Material(Shader shader)
        {
        }

        internal Material(Material source)
        {
            name = source.name;
            color = source.color;
        }
    }

    public class Texture : Object
    {
        public int width;
        public int height;
    }

    public enum TextureFormat
    {
        ARGB32
    }

    public enum RenderTextureFormat
    {
        ARGB32
    }

    public class Texture2D : Texture
    {
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            this.width = width;
            this.height = height;
        }

        public void ReadPixels(Rect source, int destX, int destY)
        {
        }

        public void Apply()
        {
        }
    }

    public class RenderTexture : Texture
    {
        public static RenderTexture active;

        public RenderTexture(int width, int height, int depth)
        {
            this.width = width;
            this.height = height;
        }

        public RenderTexture(int width, int height, int depth, RenderTextureFormat format) : this(width, height, depth)
        {
        }

        public void Release()
        {
        }
    }

    public class Sprite : Object
    {
    }

    public class Font : Object
    {
    }

    public enum TextAnchor
    {
        UpperCenter,
        MiddleLeft,
        MiddleRight,
        LowerCenter
    }

    public class TextMesh : Component
    {
        public string text = "";
        public Font font;
        public float characterSize = 1f;
        public TextAnchor anchor;
        public int fontSize;
    }

    public class GUIStyleState
    {
        public Color textColor;
        public Texture2D background;
    }

    public class GUIStyle
    {
        public GUIStyleState normal = new GUIStyleState();
    }

    public static class Graphics
    {
        public static void Blit(Texture source, RenderTexture dest)
        {
        }

        public static void DrawTexture(Rect screenRect, Texture texture, Material mat)
        {
        }
    }

    public static class GL
    {
        public static void PushMatrix()
        {
        }

        public static void PopMatrix()
        {
        }

        public static void LoadPixelMatrix(float left, float right, float bottom, float top)
        {
        }
    }

    public class Canvas : Behaviour, IRectComponent
    {
        public static void ForceUpdateCanvases()
        {
        }
    }

    // Screen points are taken as an overlay canvas's world space (the player puts the canvas at the screen's centre).
    public static class RectTransformUtility
    {
        /// <summary>
        /// cam is ignored and the answer is always true, whereas Unity projects through the camera
        /// and returns false when the point misses the rectangle's plane.
        /// </summary>
        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            localPoint = rect.InverseTransformPoint(new Vector3(screenPoint.x, screenPoint.y, rect.position.z));
            return true;
        }

        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint)
        {
            ScreenPointToLocalPointInRectangle(rect, screenPoint, null, out Vector2 local);
            return rect.rect.Contains(local);
        }
    }

    public class AudioClip : Object
    {
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;

        public bool isPlaying { get; private set; }

        public void Play()
        {
            // isPlaying stays true until Stop, whereas in Unity it turns false by itself when the
            // clip ends.
            isPlaying = clip != null;
        }

        public void Stop()
        {
            isPlaying = false;
        }
    }
}
