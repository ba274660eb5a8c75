/*
 * Base for draggable drops. Initialize moves the object onto the rain layer (or layer 0 if that
 * layer is missing), ensures a SpriteRenderer, Rigidbody2D and CircleCollider2D, and creates the
 * trail, so it must run before the other members that use them. Update keeps a controlled drop
 * that is not being dragged falling straight at fallSpeed, and advances the trail each frame.
 * Subclasses call StartDragging, then HandleDragging each frame, then StopDragging. The drag path
 * length shrinks the scale relative to initialScale.
 */
using UnityEngine;

public abstract class RainController : MonoBehaviour
{
    protected Rigidbody2D rb;
    protected CircleCollider2D circleCollider;
    protected bool isDragging;
    protected bool hasControl;
    protected TrailRenderer trailRenderer;
    protected int rainLayer;
    protected Vector3 initialScale;
    /// <summary>
    /// Total length of the mouse path while dragging. ResetDragDistance and UpdateInitialScale set
    /// it back to zero.
    /// </summary>
    protected float totalDragDistance;
    protected Vector3 lastDragPosition;
    /// <summary>
    /// Each world unit dragged removes 1% of the initial scale.
    /// </summary>
    protected float scaleReductionRate = 0.01f;
    public float fallSpeed = 0.2f;

    public virtual void Initialize()
    {
        rainLayer = LayerMask.NameToLayer("rain");
        // NameToLayer returns -1 when the layer does not exist.
        if (rainLayer == -1)
        {
            rainLayer = 0;
            Debug.LogWarning("rain层不存在，使用默认层");
        }

        if (gameObject.layer != rainLayer)
        {
            gameObject.layer = rainLayer;
        }

        if (GetComponent<SpriteRenderer>() == null)
        {
            SpriteRenderer spriteRenderer = gameObject.AddComponent<SpriteRenderer>();
            spriteRenderer.sprite = CreateCircleSprite();
            spriteRenderer.color = Color.blue;
        }

        rb = GetComponent<Rigidbody2D>();
        if (rb == null)
        {
            rb = gameObject.AddComponent<Rigidbody2D>();
        }
        SetupPhysics();

        circleCollider = GetComponent<CircleCollider2D>();
        if (circleCollider == null)
        {
            circleCollider = gameObject.AddComponent<CircleCollider2D>();
        }

        // Captured here as the baseline that the drag shrinkage and GetCurrentScaleFactor measure
        // against.
        initialScale = transform.localScale;
        trailRenderer = new TrailRenderer(gameObject, true);
        trailRenderer.AddPoint(transform.position);
    }

    protected virtual void Update()
    {
        if (!isDragging && hasControl && rb != null)
        {
            Vector2 velocity = rb.velocity;
            // With fallSpeed 0.2, any horizontal drift above 0.01 or a vertical speed above -0.16
            // resets the velocity to (0, -0.2).
            if (Mathf.Abs(velocity.x) > 0.01f || velocity.y > -fallSpeed * 0.8f)
            {
                rb.velocity = new Vector2(0, -fallSpeed);
            }
            if (rb.velocity.y >= 0)
            {
                rb.velocity = new Vector2(0, -fallSpeed);
            }
        }

        if (trailRenderer != null)
        {
            trailRenderer.UpdateTrail();
        }
    }

    /// <summary>
    /// StopDragging restores these same values after a drag.
    /// </summary>
    protected virtual void SetupPhysics()
    {
        rb.isKinematic = false;
        rb.mass = 0.1f;
        rb.gravityScale = 0.05f;
        rb.velocity = new Vector2(0, -fallSpeed);
        rb.angularVelocity = 0f;
        rb.constraints = RigidbodyConstraints2D.FreezeRotation;
        rb.drag = 0.5f;
        rb.angularDrag = 1f;
    }

    protected virtual void StartDragging()
    {
        isDragging = true;
        rb.isKinematic = false;
        rb.mass = 0f;
        rb.gravityScale = 0f;
        rb.drag = 0f;
        rb.angularDrag = 0f;
        // Starting from the drop's own position, the first drag step counts the jump from the drop
        // to the cursor.
        lastDragPosition = transform.position;
        Debug.Log($"开始拖动{gameObject.name}，已停止物理影响");
    }

    protected virtual void StopDragging()
    {
        isDragging = false;
        rb.mass = 0.1f;
        rb.gravityScale = 0.05f;
        rb.drag = 0.5f;
        rb.angularDrag = 1f;
        rb.angularVelocity = 0f;
        rb.velocity = new Vector2(0, -fallSpeed);
        rb.isKinematic = false;
        Debug.Log($"停止拖动{gameObject.name}，开始自由下落，速度：{rb.velocity}");
    }

    /// <summary>
    /// Moving the cursor 0.5 units adds 0.5 to the total. The velocity is zeroed so physics does
    /// not carry the drop away from the cursor between frames.
    /// </summary>
    protected virtual void HandleDragging(Vector3 mousePosition)
    {
        float dragDistance = Vector3.Distance(lastDragPosition, mousePosition);
        totalDragDistance += dragDistance;
        lastDragPosition = mousePosition;
        UpdateScaleBasedOnDragDistance();
        transform.position = mousePosition;
        trailRenderer.AddPoint(transform.position);
        trailRenderer.UpdateTrail();
        rb.velocity = Vector2.zero;
        rb.angularVelocity = 0f;
    }

    /// <summary>
    /// Builds a 32×32 texture with a white disc of radius 15 around the centre and transparent
    /// corners, so the SpriteRenderer colour tints it.
    /// </summary>
    private Sprite CreateCircleSprite()
    {
        int size = 32;
        Texture2D texture = new Texture2D(size, size);
        Color[] pixels = new Color[size * size];

        Vector2 center = new Vector2(size/2f, size/2f);
        float radius = size/2f - 1;

        for (int x = 0; x < size; x++)
        {
            for (int y = 0; y < size; y++)
            {
                float distance = Vector2.Distance(new Vector2(y, x), center);
                if (distance <= radius)
                {
                    pixels[x * size + y] = Color.white;
                }
                else
                {
                    pixels[x * size + y] = Color.clear;
                }
            }
        }

        texture.SetPixels(pixels);
        texture.Apply();

        return Sprite.Create(texture, new Rect(0, 0, size, size), new Vector2(0.5f, 0.5f));
    }

    protected virtual void UpdateScaleBasedOnDragDistance()
    {
        // With unit initial scale, 40 units of drag gives 0.6, and 70 units or more hits the 0.3
        // floor.
        float currentScale = Mathf.Max(0.3f, 1f - (totalDragDistance * scaleReductionRate));
        transform.localScale = initialScale * currentScale;
    }

    public float GetCurrentScaleFactor()
    {
        // Reads only the x axis. For example, a fresh drop after ShrinkRain4 reports 0.6.
        return transform.localScale.x / initialScale.x;
    }

    public virtual void ResetDragDistance()
    {
        totalDragDistance = 0f;
        transform.localScale = initialScale;
    }

    /// <summary>
    /// Makes the current scale the new baseline, so later drags shrink it from here.
    /// </summary>
    public virtual void UpdateInitialScale()
    {
        initialScale = transform.localScale;
        totalDragDistance = 0f;
        Debug.Log($"{gameObject.name}的初始缩放已更新为：{initialScale}");
    }

    protected Vector3 GetMouseWorldPosition()
    {
        if (Camera.main == null)
        {
            Debug.LogError("未找到主摄像机！");
            return Vector3.zero;
        }

        // Uses the camera-to-drop depth so the cursor lands on the drop's plane. When there is no
        // main camera, the method returns the origin instead.
        Vector3 mousePos = Camera.main.ScreenToWorldPoint(new Vector3(
            Input.mousePosition.x,
            Input.mousePosition.y,
            Mathf.Abs(Camera.main.transform.position.z - transform.position.z)
        ));
        mousePos.z = 0;
        return mousePos;
    }
}
