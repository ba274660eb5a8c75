// Unity 引擎的替身（stand-in），不是 Unity 的代码：简单的 2D 物理
using System.Linq;

namespace UnityEngine
{
    public enum RigidbodyConstraints2D
    {
        None = 0,
        FreezeRotation = 4
    }

    public enum ForceMode2D
    {
        Force = 0,
        Impulse = 1
    }

    public class Rigidbody2D : Component
    {
        public Vector2 velocity;
        public float angularVelocity;
        public float mass = 1f;
        public float gravityScale = 1f;
        public float drag;
        public float angularDrag = 0.05f;
        public bool isKinematic;
        public RigidbodyConstraints2D constraints;

        /// <summary>
        /// Unlike Unity, which applies the force at the next physics step and gives mode a default
        /// of Force, this stub changes velocity at once, needs mode, and scales a Force by
        /// Time.deltaTime.
        /// </summary>
        public void AddForce(Vector2 force, ForceMode2D mode)
        {
            velocity = velocity + force / mass * (mode == ForceMode2D.Impulse ? 1f : Time.deltaTime);
        }
    }

    public abstract class Collider2D : Behaviour
    {
        public bool isTrigger;

        // 碰撞体上离 point 最近的点，以及在它之外还能伸出的距离（圆的半径）
        internal abstract Vector2 Closest(Vector2 point);
        internal virtual float Reach => 0f;
        internal bool Contains(Vector2 point) => Vector2.Distance(point, Closest(point)) <= Reach;
    }

    public class CircleCollider2D : Collider2D
    {
        public float radius = 0.5f;

        internal override Vector2 Closest(Vector2 point) => transform.position;
        internal override float Reach => radius * Mathf.Max(Mathf.Abs(transform.localScale.x), Mathf.Abs(transform.localScale.y));
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size = new Vector2(1f, 1f);

        internal Vector2 HalfSize => new Vector2(Mathf.Abs(size.x * transform.localScale.x) / 2f, Mathf.Abs(size.y * transform.localScale.y) / 2f);

        internal override Vector2 Closest(Vector2 point)
        {
            Vector2 center = transform.position;
            Vector2 half = HalfSize;
            return new Vector2(System.Math.Clamp(point.x, center.x - half.x, center.x + half.x), System.Math.Clamp(point.y, center.y - half.y, center.y + half.y));
        }
    }

    public class Collision2D
    {
        private readonly Collider2D other;

        internal Collision2D(Collider2D other)
        {
            this.other = other;
        }

        public GameObject gameObject => other.gameObject;
    }

    public struct RaycastHit2D
    {
        public Collider2D collider;
    }

    public static class Physics2D
    {
        public static Vector2 gravity = new Vector2(0f, -9.81f);

        // 脚本都是垂直屏幕投射：命中包含起点、且层在 layerMask 中的碰撞体
        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance, int layerMask)
        {
            // Direction and distance are ignored here: unlike Unity, which casts along direction
            // up to distance, this stub hits only colliders that contain origin.
            return new RaycastHit2D { collider = Engine.CollidersAt(origin).FirstOrDefault(c => (layerMask & (1 << c.gameObject.layer)) != 0) };
        }

        internal static bool Overlap(Collider2D a, Collider2D b)
        {
            if (a is BoxCollider2D boxA && b is BoxCollider2D boxB)
            {
                Vector2 gap = (Vector2)a.transform.position - (Vector2)b.transform.position;
                return Mathf.Abs(gap.x) < boxA.HalfSize.x + boxB.HalfSize.x && Mathf.Abs(gap.y) < boxA.HalfSize.y + boxB.HalfSize.y;
            }
            Collider2D circle = a is CircleCollider2D ? a : b;
            Collider2D other = circle == a ? b : a;
            Vector2 center = circle.transform.position;
            return Vector2.Distance(center, other.Closest(center)) < circle.Reach + other.Reach;
        }
    }
}
