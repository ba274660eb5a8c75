// Unity 引擎的替身（stand-in），不是 Unity 的代码：帧循环、输入、场景切换、事件与事件系统
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    /// <summary>
    /// 宿主一侧的入口：Step 运行一帧
    /// </summary>
    public static class Engine
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static string pendingScene;
        private static readonly List<Coroutine> coroutines = new List<Coroutine>();
        private static readonly List<(Object target, float due)> destroyQueue = new List<(Object, float)>();
        private static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();
        private static HashSet<(Collider2D, Collider2D)> touching = new HashSet<(Collider2D, Collider2D)>();
        private static GameObject mouseTarget;
        private const BindingFlags Declared = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        /// <summary>
        /// Unlike Unity, a frame here sends only Awake, Start, Update, the two enter contact
        /// messages and the mouse messages. LateUpdate, FixedUpdate, OnEnable, OnDisable, OnDestroy
        /// and the stay and exit messages never run.
        /// </summary>
        public static void Step(float deltaTime)
        {
            Time.deltaTime = deltaTime;
            Input.BeginFrame();
            foreach (MonoBehaviour behaviour in Behaviours().Where(b => !b.started && IsLive(b)))
            {
                behaviour.started = true;
                Call(behaviour, "Start");
            }
            MoveBodies(deltaTime);
            SendContacts();
            SendMouseMessages();
            foreach (MonoBehaviour behaviour in Behaviours().Where(b => b.started && IsLive(b)))
            {
                Call(behaviour, "Update");
            }
            RunCoroutines();
            EndFrame(deltaTime);
        }

        private static bool IsLive(MonoBehaviour behaviour) => !behaviour.destroyed && behaviour.enabled && behaviour.gameObject.activeInHierarchy;

        private static List<MonoBehaviour> Behaviours() => Find<MonoBehaviour>(false).ToList();

        internal static IEnumerable<T> Find<T>(bool includeInactive) where T : class
        {
            foreach (GameObject obj in objects.ToArray())
            {
                if (!includeInactive && !obj.activeInHierarchy)
                {
                    continue;
                }
                if (obj is T found)
                {
                    yield return found;
                }
                foreach (T component in obj.components.OfType<T>().ToArray())
                {
                    yield return component;
                }
            }
        }

        internal static IEnumerable<Collider2D> CollidersAt(Vector2 point) => Find<Collider2D>(false).Where(c => c.enabled && c.Contains(point));

        // 与 Unity 相同：按名字找到脚本里（包括私有）的消息方法
        private static void Call(MonoBehaviour behaviour, string message, object argument = null)
        {
            Type type = behaviour.GetType();
            if (!messages.TryGetValue((type, message), out MethodInfo method))
            {
                for (Type t = type; method == null && t != typeof(MonoBehaviour); t = t.BaseType)
                {
                    method = t.GetMethods(Declared).FirstOrDefault(m => m.Name == message);
                }
                messages[(type, message)] = method;
            }
            if (method == null)
            {
                return;
            }
            try
            {
                method.Invoke(behaviour, method.GetParameters().Length == 0 ? null : new[] { argument });
            }
            catch (TargetInvocationException e)
            {
                Debug.LogError(e.InnerException);
            }
        }

        private static void Send(GameObject target, string message, object argument = null)
        {
            if (!target.activeInHierarchy)
            {
                return;
            }
            foreach (MonoBehaviour behaviour in target.components.OfType<MonoBehaviour>().ToArray())
            {
                Call(behaviour, message, argument);
            }
        }

        internal static Component AddComponent(GameObject owner, Type type)
        {
            Component component = (Component)Activator.CreateInstance(type, true);
            component.gameObject = owner;
            FillSerializedFields(component);
            owner.components.Add(component);
            Wake(owner);
            return component;
        }

        // 与 Unity 的序列化器相同：为空的可序列化类字段（如 UnityEvent）创建实例
        private static void FillSerializedFields(Component component)
        {
            foreach (FieldInfo field in FieldsUpTo(component.GetType(), typeof(Component)))
            {
                Type fieldType = field.FieldType;
                bool serialized = field.IsPublic || field.IsDefined(typeof(SerializeField), false);
                if (serialized && fieldType.IsClass && fieldType.IsDefined(typeof(SerializableAttribute), false) && fieldType.Namespace?.StartsWith("System") != true
                    && fieldType.GetConstructor(Type.EmptyTypes) != null && field.GetValue(component) == null)
                {
                    field.SetValue(component, Activator.CreateInstance(fieldType));
                }
            }
        }

        // 沿继承链向上、直到 stop（或 Component）为止声明的实例字段
        private static IEnumerable<FieldInfo> FieldsUpTo(Type type, Type stop)
        {
            for (Type t = type; t != stop && t != typeof(Component); t = t.BaseType)
            {
                foreach (FieldInfo field in t.GetFields(Declared))
                {
                    yield return field;
                }
            }
        }

        // 活动物体（刚加组件或刚被激活）上尚未 Awake 的脚本立即 Awake
        internal static void Wake(GameObject obj)
        {
            foreach (MonoBehaviour behaviour in obj.GetComponentsInChildren<MonoBehaviour>().Where(b => !b.awoken))
            {
                behaviour.awoken = true;
                Call(behaviour, "Awake");
            }
        }

        internal static GameObject Clone(GameObject original)
        {
            GameObject copy = new GameObject(original.name + "(Clone)") { layer = original.layer, tag = original.tag };
            copy.SetActive(false);
            copy.transform.position = original.transform.position;
            copy.transform.localScale = original.transform.localScale;
            // Children are not cloned and field values are copied as plain references. Unity
            // clones the whole hierarchy and points references inside it at the clones.
            foreach (Component source in original.components.Skip(1))
            {
                Component target = AddComponent(copy, source.GetType());
                foreach (FieldInfo field in FieldsUpTo(source.GetType(), typeof(MonoBehaviour)))
                {
                    field.SetValue(target, field.GetValue(source));
                }
            }
            copy.SetActive(original.activeSelf);
            return copy;
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            Coroutine coroutine = new Coroutine { owner = owner, routine = routine };
            coroutines.Add(coroutine);
            Advance(coroutine);
            return coroutine;
        }

        private static void Advance(Coroutine coroutine)
        {
            try
            {
                coroutine.done = !coroutine.routine.MoveNext();
            }
            catch (Exception e)
            {
                Debug.LogError(e);
                coroutine.done = true;
            }
            coroutine.frame = Time.frameCount;
            // Any other yielded value, including an IEnumerator or a Coroutine, waits only one
            // frame here, while Unity waits for that nested routine to finish.
            coroutine.resumeAt = coroutine.routine.Current is WaitForSeconds wait ? Time.time + wait.seconds : Time.time;
        }

        private static void RunCoroutines()
        {
            foreach (Coroutine coroutine in coroutines.ToArray())
            {
                if (coroutine.owner == null || !coroutine.owner.gameObject.activeInHierarchy)
                {
                    coroutine.done = true;
                }
                else if (!coroutine.done && coroutine.frame < Time.frameCount && Time.time >= coroutine.resumeAt)
                {
                    Advance(coroutine);
                }
            }
            coroutines.RemoveAll(c => c.done);
        }

        private static void MoveBodies(float deltaTime)
        {
            foreach (Rigidbody2D body in Find<Rigidbody2D>(false).Where(b => !b.isKinematic))
            {
                // Bodies move once per rendered frame and pass through one another. Unity steps
                // physics at a fixed rate and resolves collisions.
                body.velocity = (body.velocity + Physics2D.gravity * body.gravityScale * deltaTime) * (1f / (1f + deltaTime * body.drag));
                body.transform.position = body.transform.position + (Vector3)(body.velocity * deltaTime);
            }
        }

        // 两个碰撞体（至少一方带 Rigidbody2D）开始重叠时发送一次进入消息，分开后才会再次发送
        private static void SendContacts()
        {
            List<Collider2D> colliders = Find<Collider2D>(false).Where(c => c.enabled).ToList();
            HashSet<(Collider2D, Collider2D)> now = new HashSet<(Collider2D, Collider2D)>();
            List<(Collider2D, Collider2D)> entered = new List<(Collider2D, Collider2D)>();
            for (int i = 0; i < colliders.Count; i++)
            {
                for (int j = i + 1; j < colliders.Count; j++)
                {
                    Collider2D a = colliders[i];
                    Collider2D b = colliders[j];
                    bool hasBody = a.GetComponent<Rigidbody2D>() != null || b.GetComponent<Rigidbody2D>() != null;
                    // The layer collision matrix is ignored here, so objects on any two layers can
                    // touch, unlike in Unity.
                    if (a.gameObject != b.gameObject && hasBody && Physics2D.Overlap(a, b) && now.Add((a, b)) && !touching.Contains((a, b)))
                    {
                        entered.Add((a, b));
                    }
                }
            }
            touching = now;
            foreach ((Collider2D a, Collider2D b) in entered)
            {
                if (a.isTrigger || b.isTrigger)
                {
                    Send(a.gameObject, "OnTriggerEnter2D", b);
                    Send(b.gameObject, "OnTriggerEnter2D", a);
                }
                else
                {
                    Send(a.gameObject, "OnCollisionEnter2D", new Collision2D(b));
                    Send(b.gameObject, "OnCollisionEnter2D", new Collision2D(a));
                }
            }
        }

        private static void SendMouseMessages()
        {
            Camera camera = Camera.main;
            if (camera != null && Input.GetMouseButtonDown(0))
            {
                // The first enabled collider in object creation order is picked, whereas Unity
                // takes the one nearest the camera.
                mouseTarget = CollidersAt(camera.ScreenToWorldPoint(Input.mousePosition)).FirstOrDefault()?.gameObject;
                if (mouseTarget != null)
                {
                    Send(mouseTarget, "OnMouseDown");
                }
            }
            if (mouseTarget == null)
            {
                return;
            }
            if (Input.GetMouseButtonUp(0))
            {
                Send(mouseTarget, "OnMouseUp");
                mouseTarget = null;
            }
            else if (Input.GetMouseButton(0))
            {
                Send(mouseTarget, "OnMouseDrag");
            }
        }

        internal static void ScheduleDestroy(Object target, float delay)
        {
            destroyQueue.Add((target, Time.time + delay));
        }

        private static void DestroyNow(Object target)
        {
            if (target.destroyed)
            {
                return;
            }
            target.destroyed = true;
            if (target is GameObject obj)
            {
                foreach (Transform child in obj.transform.children.ToArray())
                {
                    DestroyNow(child.gameObject);
                }
                obj.components.ForEach(c => c.destroyed = true);
                obj.transform.parent = null;
                objects.Remove(obj);
            }
            else if (target is Component component)
            {
                // A Transform is removed here like any other component, while Unity refuses to
                // destroy a Transform.
                component.gameObject.components.Remove(component);
            }
        }

        private static void EndFrame(float deltaTime)
        {
            foreach ((Object target, float due) in destroyQueue.Where(d => d.due <= Time.time).ToArray())
            {
                destroyQueue.Remove((target, due));
                DestroyNow(target);
            }
            if (pendingScene != null)
            {
                foreach (GameObject obj in objects.ToArray())
                {
                    DestroyNow(obj);
                }
                destroyQueue.Clear();
                SceneManager.Activate(pendingScene);
                pendingScene = null;
            }
            Time.time += deltaTime;
            Time.frameCount++;
        }
    }

    public static class Input
    {
        private static readonly bool[] held = new bool[3];
        private static readonly bool[] heldLastFrame = new bool[3];
        private static readonly bool[] pressed = new bool[3];
        private static readonly bool[] released = new bool[3];

        public static Vector3 mousePosition { get; set; }

        // 宿主一侧：按下或松开鼠标键，下一次 Step 里 GetMouseButtonDown/Up 为真
        public static void SetMouseButton(int button, bool isHeld) => held[button] = isHeld;

        public static bool GetMouseButton(int button) => held[button];
        public static bool GetMouseButtonDown(int button) => pressed[button];
        public static bool GetMouseButtonUp(int button) => released[button];

        internal static void BeginFrame()
        {
            for (int i = 0; i < held.Length; i++)
            {
                pressed[i] = held[i] && !heldLastFrame[i];
                released[i] = !held[i] && heldLastFrame[i];
                heldLastFrame[i] = held[i];
            }
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        private readonly int handle;

        internal Scene(string name, int handle)
        {
            this.name = name;
            this.handle = handle;
        }

        public string name { get; }
        public bool IsValid() => handle != 0;
    }

    public static class SceneManager
    {
        private static int loadedScenes = 1;
        private static Scene activeScene = new Scene("", loadedScenes);

        public static Scene GetActiveScene() => activeScene;

        // 与 Unity 的单场景加载相同：在本帧结束时销毁当前场景的所有物体，换成该名字的空场景
        public static void LoadScene(string sceneName) => Engine.pendingScene = sceneName;

        internal static void Activate(string sceneName) => activeScene = new Scene(sceneName, ++loadedScenes);
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public delegate void UnityAction<T0>(T0 arg0);

    [Serializable]
    public class UnityEvent
    {
        private readonly List<UnityAction> listeners = new List<UnityAction>();

        public void AddListener(UnityAction call) => listeners.Add(call);
        public void Invoke() => listeners.ToList().ForEach(call => call());
    }

    [Serializable]
    public class UnityEvent<T0>
    {
        private readonly List<UnityAction<T0>> listeners = new List<UnityAction<T0>>();

        public void AddListener(UnityAction<T0> call) => listeners.Add(call);
        public void Invoke(T0 arg0) => listeners.ToList().ForEach(call => call(arg0));
    }
}

namespace UnityEngine.EventSystems
{
    public class EventSystem : Behaviour
    {
        public static EventSystem current => Engine.Find<EventSystem>(false).FirstOrDefault();

        // 指针屏幕位置下的世界点落在哪些活动物体的 Collider2D 里
        public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults)
        {
            raycastResults.Clear();
            Camera camera = Camera.main;
            if (camera != null)
            {
                // Unlike Unity's event system, which needs raycaster components and also hits UI
                // graphics, this finds only 2D colliders under the pointer, through Camera.main.
                raycastResults.AddRange(Engine.CollidersAt(camera.ScreenToWorldPoint(eventData.position)).Select(c => new RaycastResult { gameObject = c.gameObject }));
            }
        }
    }

    public class PointerEventData
    {
        public PointerEventData(EventSystem eventSystem) { }

        public Vector2 position;
    }

    public struct RaycastResult
    {
        public GameObject gameObject;
    }
}
