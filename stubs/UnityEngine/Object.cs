// Unity 引擎的替身（stand-in），不是 Unity 的代码：对象、游戏物体、组件与脚本基类
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public class Object
    {
        internal bool destroyed;
        private string objectName;

        public virtual string name
        {
            get => objectName;
            set => objectName = value;
        }

        // 与 Unity 相同：已销毁的对象与 null 比较为相等
        private static bool IsNull(Object obj) => obj is null || obj.destroyed;
        public static bool operator ==(Object a, Object b) => IsNull(a) ? IsNull(b) : !IsNull(b) && ReferenceEquals(a, b);
        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object other) => base.Equals(other);
        public override int GetHashCode() => base.GetHashCode();

        public static void Destroy(Object obj, float t = 0f) => Engine.ScheduleDestroy(obj, t);
        /// <summary>
        /// Only GameObjects can be copied here: a component passes null to Clone, which throws.
        /// Unity copies the component's object and returns the copied component.
        /// </summary>
        public static T Instantiate<T>(T original) where T : Object => Engine.Clone(original as GameObject) as T;
        public static T FindObjectOfType<T>() where T : Object => Engine.Find<T>(false).FirstOrDefault();
        public static T[] FindObjectsOfType<T>() where T : Object => Engine.Find<T>(false).ToArray();
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        private bool activeSelfValue = true;

        public int layer;
        public string tag = "Untagged";

        public GameObject(string name = "New Game Object")
        {
            this.name = name;
            scene = SceneManager.GetActiveScene();
            transform = new Transform { gameObject = this };
            components.Add(transform);
            Engine.objects.Add(this);
        }

        public Transform transform { get; }
        public Scene scene { get; }
        public bool activeSelf => activeSelfValue;
        public bool activeInHierarchy => activeSelfValue && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            // Only Awake is sent on activation here. Unity would also send OnEnable on activation
            // and OnDisable on deactivation.
            activeSelfValue = value;
            if (activeInHierarchy)
            {
                Engine.Wake(this);
            }
        }

        public bool CompareTag(string tag) => this.tag == tag;
        public T AddComponent<T>() where T : Component => (T)Engine.AddComponent(this, typeof(T));
        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
        public T GetComponentInChildren<T>() => GetComponentsInChildren<T>(false).FirstOrDefault();
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => SelfAndChildren(includeInactive).SelectMany(obj => obj.components).OfType<T>().ToArray();

        internal IEnumerable<GameObject> SelfAndChildren(bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy)
            {
                yield break;
            }
            yield return this;
            foreach (Transform child in transform.children.ToArray())
            {
                foreach (GameObject obj in child.gameObject.SelfAndChildren(includeInactive))
                {
                    yield return obj;
                }
            }
        }

        /// <summary>
        /// A path such as parent/child matches nothing here, unlike in Unity.
        /// </summary>
        public static GameObject Find(string name) => Engine.objects.FirstOrDefault(obj => obj.activeInHierarchy && obj.name == name);
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;

        public override string name
        {
            get => gameObject.name;
            set => gameObject.name = value;
        }

        public bool CompareTag(string tag) => gameObject.CompareTag(tag);
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T GetComponentInChildren<T>() => gameObject.GetComponentInChildren<T>();
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => gameObject.GetComponentsInChildren<T>(includeInactive);
    }

    public class Transform : Component
    {
        internal readonly List<Transform> children = new List<Transform>();
        private Transform parentTransform;

        // 替身不做层级坐标变换：position 即世界坐标
        public Vector3 position { get; set; }
        public Vector3 localScale { get; set; } = Vector3.one;

        public Transform parent
        {
            get => parentTransform;
            set
            {
                parentTransform?.children.Remove(this);
                parentTransform = value;
                parentTransform?.children.Add(this);
            }
        }
    }

    public class Behaviour : Component
    {
        /// <summary>
        /// This is a plain field, so toggling it sends no OnEnable or OnDisable, unlike Unity's
        /// property.
        /// </summary>
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken;
        internal bool started;

        public Coroutine StartCoroutine(IEnumerator routine) => Engine.StartCoroutine(this, routine);

        public void StopCoroutine(Coroutine routine)
        {
            routine.done = true;
        }
    }

    public sealed class Coroutine
    {
        internal MonoBehaviour owner;
        internal IEnumerator routine;
        internal float resumeAt;
        internal int frame;
        internal bool done;
    }

    public sealed class WaitForSeconds
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    public sealed class HeaderAttribute : System.Attribute
    {
        public HeaderAttribute(string header) { }
    }

    public sealed class TooltipAttribute : System.Attribute
    {
        public TooltipAttribute(string tooltip) { }
    }

    public sealed class SerializeField : System.Attribute { }

    public sealed class HideInInspector : System.Attribute { }

    public static class Debug
    {
        public static void Log(object message) => System.Console.WriteLine(message);
        public static void LogWarning(object message) => System.Console.WriteLine("警告: " + message);
        public static void LogError(object message) => System.Console.WriteLine("错误: " + message);
    }

    public static class Time
    {
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; }
        public static int frameCount { get; internal set; }
    }

    public static class Resources
    {
        // 本项目不附带资源：Load 总是找不到
        public static T Load<T>(string path) where T : Object => null;
        public static T[] FindObjectsOfTypeAll<T>() where T : Object => Engine.Find<T>(true).ToArray();
    }

    public static class LayerMask
    {
        private static readonly string[] builtInLayers = { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI" };

        /// <summary>
        /// Only these built-in names are known, so a layer named in project settings gives -1 here,
        /// where Unity gives its index.
        /// </summary>
        public static int NameToLayer(string layerName) => System.Array.IndexOf(builtInLayers, layerName);
    }
}
