// Unity 引擎的替身（stand-in），不是 Unity 的代码：渲染、动画、声音与摄像机组件只保存设置给它们的值
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public class Renderer : Component
    {
        public bool enabled = true;
        public Material material;
        public ShadowCastingMode shadowCastingMode = ShadowCastingMode.On;
        public bool receiveShadows = true;
        public int sortingOrder;
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite;
        public Color color = Color.white;
    }

    public class LineRenderer : Renderer
    {
        private Vector3[] positions = new Vector3[0];

        public Color startColor = Color.white;
        public Color endColor = Color.white;
        public float startWidth = 1f;
        public float endWidth = 1f;
        public bool useWorldSpace = true;
        public int numCapVertices;
        public int numCornerVertices;
        public Gradient colorGradient;
        public AnimationCurve widthCurve;

        public int positionCount
        {
            get => positions.Length;
            set => System.Array.Resize(ref positions, value);
        }

        public void SetPositions(Vector3[] newPositions)
        {
            System.Array.Copy(newPositions, positions, System.Math.Min(newPositions.Length, positions.Length));
        }

        public int GetPositions(Vector3[] target)
        {
            int count = System.Math.Min(target.Length, positions.Length);
            System.Array.Copy(positions, target, count);
            return count;
        }
    }

    public class Texture2D : Object
    {
        private Color[] pixels;

        public Texture2D(int width, int height)
        {
            pixels = new Color[width * height];
        }

        public void SetPixels(Color[] colors)
        {
            pixels = (Color[])colors.Clone();
        }

        /// <summary>
        /// Unity uploads the set pixels to the GPU here; this stub does nothing.
        /// </summary>
        public void Apply() { }
    }

    // 美术资源的空白占位
    public class Sprite : Object
    {
        /// <summary>
        /// Every argument is ignored and a blank sprite comes back, whereas Unity builds the sprite
        /// from the given region of the texture around the pivot.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new Sprite();
    }

    public class Shader : Object
    {
        /// <summary>
        /// Unity returns null for a shader name it cannot find; this stub always returns a new
        /// shader carrying that name.
        /// </summary>
        public static Shader Find(string name) => new Shader { name = name };
    }

    public class Material : Object
    {
        public Material(Shader shader)
        {
            this.shader = shader;
        }

        public Shader shader;
    }

    public struct GradientColorKey
    {
        public Color color;
        public float time;

        public GradientColorKey(Color color, float time)
        {
            this.color = color;
            this.time = time;
        }
    }

    public struct GradientAlphaKey
    {
        public float alpha;
        public float time;

        public GradientAlphaKey(float alpha, float time)
        {
            this.alpha = alpha;
            this.time = time;
        }
    }

    public class Gradient
    {
        public GradientColorKey[] colorKeys = new GradientColorKey[0];
        public GradientAlphaKey[] alphaKeys = new GradientAlphaKey[0];

        public void SetKeys(GradientColorKey[] colorKeys, GradientAlphaKey[] alphaKeys)
        {
            this.colorKeys = colorKeys;
            this.alphaKeys = alphaKeys;
        }
    }

    public class AnimationCurve
    {
        private readonly List<Vector2> keys = new List<Vector2>();

        public int AddKey(float time, float value)
        {
            keys.Add(new Vector2(time, value));
            return keys.Count - 1;
        }
    }

    public class Animator : Behaviour
    {
        // 触发器与布尔参数同表保存，GetBool 可读出是否已触发
        private readonly Dictionary<string, bool> parameters = new Dictionary<string, bool>();

        public void SetBool(string name, bool value) => parameters[name] = value;
        public void SetTrigger(string name) => parameters[name] = true;
        public bool GetBool(string name) => parameters.TryGetValue(name, out bool value) && value;
    }

    public class AudioClip : Object { }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public bool loop;
        public float volume = 1f;
        public bool isPlaying { get; private set; }

        /// <summary>
        /// Unity clears isPlaying when a non-looping clip reaches its end; in this stub it stays
        /// true until Stop is called.
        /// </summary>
        public void Play() => isPlaying = true;
        public void Stop() => isPlaying = false;
    }

    public static class Gizmos
    {
        public static Color color = Color.white;

        public static void DrawLine(Vector3 from, Vector3 to) { }
        public static void DrawWireCube(Vector3 center, Vector3 size) { }
    }

    public class Canvas : Behaviour { }

    // 正交摄像机：orthographicSize 为 5，屏幕固定 1920x1080 像素，朝 +z 看
    public class Camera : Behaviour
    {
        private const float orthographicSize = 5f;
        private const float pixelWidth = 1920f;
        private const float pixelHeight = 1080f;
        private const float nearClipPlane = 0.3f;
        private const float halfWidth = orthographicSize * pixelWidth / pixelHeight;

        public static Camera main => Engine.Find<Camera>(false).FirstOrDefault(camera => camera.CompareTag("MainCamera"));

        public Vector3 ScreenToWorldPoint(Vector3 point)
        {
            Vector3 eye = transform.position;
            return new Vector3(eye.x + (point.x / pixelWidth * 2f - 1f) * halfWidth, eye.y + (point.y / pixelHeight * 2f - 1f) * orthographicSize, eye.z + point.z);
        }

        public Vector3 WorldToViewportPoint(Vector3 point)
        {
            Vector3 eye = transform.position;
            return new Vector3(((point.x - eye.x) / halfWidth + 1f) / 2f, ((point.y - eye.y) / orthographicSize + 1f) / 2f, point.z - eye.z);
        }

        public Vector3 WorldToScreenPoint(Vector3 point)
        {
            Vector3 viewport = WorldToViewportPoint(point);
            return new Vector3(viewport.x * pixelWidth, viewport.y * pixelHeight, viewport.z);
        }

        public Ray ScreenPointToRay(Vector3 point) => new Ray(ScreenToWorldPoint(new Vector3(point.x, point.y, nearClipPlane)), new Vector3(0f, 0f, 1f));
    }
}

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode
    {
        Off = 0,
        On = 1
    }
}

namespace UnityEngine.UI
{
    public class Slider : Behaviour
    {
        public float value;
    }
}

namespace TMPro
{
    public class TextMeshProUGUI : UnityEngine.Behaviour { }
}
