/*
 * Drives a drop that starts without control and slides down by moving its transform each frame
 * until TransferTrailFrom hands it a trail and control. From then on the inherited Update keeps
 * its rigidbody falling straight, and HandleControl lets the player drag it with the mouse and
 * toggles an IsHovering animator flag while it is idle. Dragging shrinks it through the base
 * class. Touching a ladybugp object while both scale axes are at least 0.75 plays effects, shrinks
 * the drop, takes its control away, animates the ladybug and changes scene two seconds later.
 * Awake must call Initialize first, because Initialize adds the rigidbody and trail that the later
 * setup steps use.
 */
using UnityEngine;
using TMPro;

public class Rain4Controller : RainController
{
    [Header("Rain4 Specific Settings")]
    [SerializeField] private float rain4FallSpeed = 2f;
    [SerializeField] private float rain4GravityScale = 0.15f;

    /// <summary>
    /// Invoked when a mouse press starts a drag.
    /// </summary>
    public UnityEngine.Events.UnityEvent playWaterSound;
    /// <summary>
    /// Invoked on a qualifying ladybug contact and on any BigRain contact.
    /// </summary>
    public UnityEngine.Events.UnityEvent waterCollisionSound;

    private Animator animator;
    /// <summary>
    /// Holds the last hover state pushed to the animator, so the animator is only written when the
    /// state changes.
    /// </summary>
    private bool isMouseHovering;

    void Awake()
    {
        Initialize();
        // Must follow Initialize: SetupPhysics inside it sets gravityScale to 0.05 and would
        // overwrite the Rain4 value if this ran first.
        SetRain4FallSpeed();
        // Without control, Update takes the transform-based free-fall path and skips the base
        // velocity correction, which requires control.
        hasControl = false;
        SetRainColor();
        animator = GetComponentInChildren<Animator>();
        if (animator == null)
        {
            Debug.LogWarning("Rain4Controller: 未在子物体中找到Animator组件，无法播放动画");
        }
        else
        {
            Debug.Log("Rain4Controller: 在子物体中找到Animator组件，动画控制器已配置完成");
            animator.SetBool("IsHovering", false);
        }
        Debug.Log($"Rain4Controller已初始化，下落速度: {rain4FallSpeed}，重力缩放: {rain4GravityScale}");
    }

    void Start()
    {
        // Samples the cursor once so that a drop spawned under the pointer shows the hover state
        // at once.
        InitializeMouseHoverState();
        Debug.Log("Rain4Controller Start完成初始化");
    }

    void InitializeMouseHoverState()
    {
        if (Camera.main == null) return;

        Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
        // The mask holds only the layer Initialize put this object on, and the hit counts as
        // hovering only when the collider found belongs to this object itself.
        RaycastHit2D hit = Physics2D.Raycast(ray.origin, ray.direction, Mathf.Infinity, 1 << rainLayer);
        isMouseHovering = hit.collider != null && hit.collider.gameObject == gameObject;

        Debug.Log($"Rain4Controller: 初始化鼠标悬停状态: {isMouseHovering}");

        if (animator != null)
        {
            animator.SetBool("IsHovering", isMouseHovering);
        }
    }

    void SetRain4FallSpeed()
    {
        // Keeps the base class in step, because StopDragging and the base Update relaunch the body
        // at -fallSpeed.
        fallSpeed = rain4FallSpeed;

        Rigidbody2D rb = GetComponent<Rigidbody2D>();
        if (rb != null)
        {
            rb.gravityScale = rain4GravityScale;
        }

        Debug.Log($"Rain4下落速度已设置为: {rain4FallSpeed}，重力缩放: {rain4GravityScale}");
    }

    /// <summary>
    /// The transform free fall uses the new value on the next frame, and the base class uses it on
    /// its next velocity reset. The current rigidbody velocity is not changed here.
    /// </summary>
    public void SetCustomFallSpeed(float newFallSpeed)
    {
        rain4FallSpeed = newFallSpeed;
        fallSpeed = rain4FallSpeed;
        Debug.Log($"Rain4下落速度已更新为: {rain4FallSpeed}");
    }

    public void SetCustomGravityScale(float newGravityScale)
    {
        rain4GravityScale = newGravityScale;

        Rigidbody2D rb = GetComponent<Rigidbody2D>();
        if (rb != null)
        {
            rb.gravityScale = rain4GravityScale;
        }

        Debug.Log($"Rain4重力缩放已更新为: {rain4GravityScale}");
    }

    /// <summary>
    /// White replaces the blue that Initialize gives a SpriteRenderer it had to add.
    /// </summary>
    protected void SetRainColor()
    {
        SpriteRenderer spriteRenderer = GetComponent<SpriteRenderer>();
        if (spriteRenderer != null)
        {
            spriteRenderer.color = Color.white;
        }
    }

    protected void UpdateTrailColor()
    {
        if (trailRenderer != null)
        {
            trailRenderer.SetColor(Color.white);
        }
    }

    /// <summary>
    /// Nothing happens unless both trails exist, and in that case control is not granted either.
    /// </summary>
    public void TransferTrailFrom(TrailRenderer sourceTrail)
    {
        if (sourceTrail != null && trailRenderer != null)
        {
            trailRenderer.TransferFrom(sourceTrail);
            UpdateTrailColor();
            hasControl = true;
            Debug.Log("rain4已获得控制权和轨迹");
        }
    }

    protected override void Update()
    {
        base.Update(); // 轨迹更新与有控制权时的下落速度修正
        // Free fall and the base velocity correction never run in the same frame, since the base
        // correction needs hasControl.
        if (!isDragging && !hasControl)
        {
            HandleRain4FreeFall();
        }

        if (!hasControl)
        {
            return;
        }

        HandleControl();
    }

    /// <summary>
    /// Moves the transform rather than the rigidbody. For example, at 2 units per second and 60
    /// frames per second the drop drops about 0.033 units per frame. Below y = -10 it is destroyed.
    /// </summary>
    private void HandleRain4FreeFall()
    {
        Vector3 pos = transform.position;
        pos.y -= rain4FallSpeed * Time.deltaTime;
        transform.position = pos;

        if (transform.position.y < -10f)
        {
            Destroy(gameObject);
        }
    }

    void HandleControl()
    {
        if (Input.GetMouseButtonDown(0))
        {
            // The grab test is the distance from the cursor to the drop's centre, within one world
            // unit, not a collider hit. Because isDragging is set here, the dragging block below
            // already runs in the same frame.
            if (Vector3.Distance(GetMouseWorldPosition(), transform.position) <= 1f)
            {
                StartDragging();
                if (animator != null)
                {
                    animator.SetBool("IsHovering", false);
                }
                isMouseHovering = false;
                playWaterSound.Invoke();
            }
        }

        if (isDragging)
        {
            if (Input.GetMouseButton(0))
            {
                Vector3 mousePos = GetMouseWorldPosition();
                HandleDragging(mousePos);
            }
            else
            {
                // Releasing the button ends the drag and relaunches the drop downward through the
                // base class.
                StopDragging();
            }
        }

        if (!isDragging && hasControl)
        {
            HandleMouseHover();
        }
    }

    void HandleMouseHover()
    {
        if (Camera.main == null) return;

        Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
        RaycastHit2D hit = Physics2D.Raycast(ray.origin, ray.direction, Mathf.Infinity, 1 << rainLayer);
        bool currentHovering = hit.collider != null && hit.collider.gameObject == gameObject;

        if (currentHovering != isMouseHovering)
        {
            isMouseHovering = currentHovering;
            if (animator != null)
            {
                animator.SetBool("IsHovering", isMouseHovering);
                Debug.Log($"Rain4Controller: 鼠标悬停状态变化: {isMouseHovering}");
            }
        }
    }

    void OnTriggerEnter2D(Collider2D other)
    {
        // Ladybug contacts return early, so an object that counts as a ladybug never also counts
        // as bigRain.
        if (IsLadybugObject(other.gameObject))
        {
            GameObject ladybugpObject = GetLadybugpParent(other.gameObject);
            CheckLadybugInteraction(ladybugpObject);
            return;
        }

        // Names and tags compare case-sensitively, so this matches bigRain with a lowercase b. The
        // collision handler below matches BigRain.
        if (other.gameObject.name == "bigRain" || other.gameObject.CompareTag("bigRain"))
        {
            CheckBigRainInteraction(other.gameObject);
        }
    }

    void OnCollisionEnter2D(Collision2D collision)
    {
        // The name test is case-insensitive and uses Contains, while the tag test must match
        // lladybug exactly.
        if (collision.gameObject.CompareTag("lladybug") || collision.gameObject.name.ToLower().Contains("lladybug"))
        {
            Animator animator = collision.gameObject.GetComponent<Animator>();
            if (animator != null)
            {
                // Only an object named exactly lladybug(1), ignoring case, gets lisflying2. Every
                // other match gets lisflying.
                if (collision.gameObject.name.ToLower() == "lladybug(1)")
                {
                    animator.SetBool("lisflying2", true);
                    Debug.Log("设置lladybug(1)动画参数 lisflying2 = true");
                }
                else
                {
                    animator.SetBool("lisflying", true);
                    Debug.Log("设置lladybug动画参数 lisflying = true");
                }
            }
            else
            {
                Debug.LogWarning("未找到lladybug的Animator组件");
            }

            collision.gameObject.GetComponent<RainControllerForLevel2>().ActivateLrcll();

            // Unity defers Destroy until the end of the frame, so the checks below still run for
            // this contact.
            Destroy(gameObject);
        }

        if (IsLadybugObject(collision.gameObject))
        {
            GameObject ladybugpObject = GetLadybugpParent(collision.gameObject);
            CheckLadybugInteraction(ladybugpObject);
            return;
        }

        if (collision.gameObject.name == "BigRain" || collision.gameObject.CompareTag("BigRain"))
        {
            CheckBigRainInteraction(collision.gameObject);
        }
    }

    /// <summary>
    /// Accepts an object named or tagged ladybugp or ladybug, or one whose direct parent is named
    /// or tagged ladybugp. For example, a child collider under ladybugp counts, but a child of a
    /// plain ladybug does not.
    /// </summary>
    private bool IsLadybugObject(GameObject obj)
    {
        if (obj.name == "ladybugp" || obj.CompareTag("ladybugp"))
        {
            return true;
        }

        if (obj.name == "ladybug" || obj.CompareTag("ladybug"))
        {
            return true;
        }

        Transform parent = obj.transform.parent;
        if (parent != null)
        {
            if (parent.name == "ladybugp" || parent.CompareTag("ladybugp"))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Returns the object itself if it is ladybugp, its parent if that is ladybugp, and otherwise
    /// the object unchanged, for example a plain ladybug.
    /// </summary>
    private GameObject GetLadybugpParent(GameObject obj)
    {
        if (obj.name == "ladybugp" || obj.CompareTag("ladybugp"))
        {
            return obj;
        }

        Transform parent = obj.transform.parent;
        if (parent != null)
        {
            if (parent.name == "ladybugp" || parent.CompareTag("ladybugp"))
            {
                return parent.gameObject;
            }
        }

        return obj;
    }

    private void CheckLadybugInteraction(GameObject ladybugObject)
    {
        Vector3 currentScale = transform.localScale;

        // Drag shrinkage sets the scale to initialScale times max(0.3, 1 - 0.01 × distance). With
        // unit initial scale, 25 units of drag gives 0.75 and still passes, while 26 units gives
        // 0.74 and fails.
        if (currentScale.x >= 0.75f && currentScale.y >= 0.75f)
        {
            waterCollisionSound.Invoke();
            Debug.Log($"Rain4接触到ladybugp！当前缩放: x={currentScale.x:F2}, y={currentScale.y:F2}");

            Vector3 collisionPoint = Vector3.Lerp(transform.position, ladybugObject.transform.position, 0.5f);
            CreateCollisionEffects(collisionPoint);
            // Multiplying by 0.6 leaves even a full-size drop at 0.6, below the threshold, so a
            // second contact is rejected.
            ShrinkRain4();
            LoseControlAndFall();
            TriggerLadybugFlyAway(ladybugObject);
        }
        else
        {
            Debug.Log($"Rain4接触到ladybugp，但缩放不足。当前缩放: x={currentScale.x:F2}, y={currentScale.y:F2}，需要: x>=0.75, y>=0.75");
        }
    }

    /// <summary>
    /// Plays the collision sound regardless of the drop's scale or control, and changes nothing
    /// else.
    /// </summary>
    private void CheckBigRainInteraction(GameObject bigRainObject)
    {
        waterCollisionSound.Invoke();
        Debug.Log("Rain4与BigRain发生碰撞！触发水滴碰撞音效");
    }

    private void TriggerLadybugFlyAway(GameObject ladybugObject)
    {
        ShowGvText();

        Animator animator = ladybugObject.GetComponent<Animator>();
        // The animation triggers fire only when the name contains ladybugp, ignoring case. A plain
        // ladybug still gets the gv text and the scene change.
        if (animator != null && ladybugObject.name.ToLower().Contains("ladybugp"))
        {
            animator.SetTrigger("bugmove");
            animator.SetTrigger("FlyAway");
            Debug.Log("已触发ladybugp移动动画和飞翔动画（Animator触发器：bugmove + FlyAway）");
        }

        StartCoroutine(DelayedLoadSuccessScene(2f));
    }

    /// <summary>
    /// Searches the first Canvas found and includes inactive children, so a hidden text can be
    /// found. It activates only the first text whose name contains gv.
    /// </summary>
    private void ShowGvText()
    {
        Canvas canvas = FindObjectOfType<Canvas>();
        if (canvas != null)
        {
            TextMeshProUGUI[] texts = canvas.GetComponentsInChildren<TextMeshProUGUI>(true);
            foreach (TextMeshProUGUI text in texts)
            {
                if (text.gameObject.name.ToLower().Contains("gv"))
                {
                    text.gameObject.SetActive(true);
                    Debug.Log("Rain4Controller: 成功显示gv text组件: " + text.gameObject.name);
                    return;
                }
            }
            Debug.LogWarning("Rain4Controller: 未找到名称包含'gv'的TextMeshProUGUI组件");
        }
        else
        {
            Debug.LogWarning("Rain4Controller: 未找到Canvas组件");
        }
    }

    void CreateCollisionEffects(Vector3 collisionPoint)
    {
        StartCoroutine(CameraShake(0.1f, 0.1f));
        StartCoroutine(FlashColor(Color.cyan, 0.2f));
        Debug.Log($"碰撞视觉效果已触发，碰撞点: {collisionPoint}");
    }

    /// <summary>
    /// Each frame offsets x and y by up to ±magnitude around the position captured at the start and
    /// keeps z. At the end it restores that captured position, so any camera movement made during
    /// the shake is overwritten.
    /// </summary>
    System.Collections.IEnumerator CameraShake(float duration, float magnitude)
    {
        Camera mainCamera = Camera.main;
        if (mainCamera == null) yield break;

        Vector3 originalPosition = mainCamera.transform.position;
        float elapsed = 0f;

        while (elapsed < duration)
        {
            float x = Random.Range(-1f, 1f) * magnitude;
            float y = Random.Range(-1f, 1f) * magnitude;
            mainCamera.transform.position = new Vector3(originalPosition.x + x, originalPosition.y + y, originalPosition.z);
            elapsed += Time.deltaTime;
            yield return null;
        }

        mainCamera.transform.position = originalPosition;
    }

    /// <summary>
    /// Restores the colour captured when the flash began.
    /// </summary>
    System.Collections.IEnumerator FlashColor(Color flashColor, float duration)
    {
        SpriteRenderer spriteRenderer = GetComponent<SpriteRenderer>();
        if (spriteRenderer == null) yield break;

        Color originalColor = spriteRenderer.color;
        spriteRenderer.color = flashColor;
        yield return new WaitForSeconds(duration);
        spriteRenderer.color = originalColor;
    }

    void ShrinkRain4()
    {
        // Scales the current size, not initialScale. Because the base drag code recomputes scale
        // from initialScale, the shrink holds only until the next drag step.
        Vector3 newScale = transform.localScale * 0.6f;
        transform.localScale = newScale;
        Debug.Log($"Rain4体积已减小到: x={newScale.x:F2}, y={newScale.y:F2}");
    }

    void LoseControlAndFall()
    {
        // With control gone, Update resumes the transform free fall, which now acts alongside the
        // rigidbody velocity set below.
        hasControl = false;
        isDragging = false;
        if (animator != null)
        {
            animator.SetBool("IsHovering", false);
        }
        Rigidbody2D rb = GetComponent<Rigidbody2D>();
        if (rb != null)
        {
            rb.gravityScale = 0.1f;
            rb.velocity = new Vector2(0, -fallSpeed);
            rb.drag = 0f;
        }
        Debug.Log("Rain4已失去控制权，开始自由落体");
    }

    System.Collections.IEnumerator DelayedLoadSuccessScene(float delay)
    {
        yield return new WaitForSeconds(delay);
        LoadSuccessScene();
    }

    /// <summary>
    /// Advances SampleScene → Level2 → Level3 → SuccessScene. Any other scene, SuccessScene
    /// included, leads back to SampleScene.
    /// </summary>
    void LoadSuccessScene()
    {
        string currentScene = UnityEngine.SceneManagement.SceneManager.GetActiveScene().name;
        string nextScene = "";

        if (currentScene == "SampleScene")
        {
            nextScene = "Level2";
        }
        else if (currentScene == "Level2")
        {
            nextScene = "Level3";
        }
        else if (currentScene == "Level3")
        {
            nextScene = "SuccessScene";
        }
        else
        {
            nextScene = "SampleScene";
        }

        Debug.Log("当前场景: " + currentScene + "，即将切换到: " + nextScene);

        try
        {
            UnityEngine.SceneManagement.SceneManager.LoadScene(nextScene);
        }
        catch (System.Exception e)
        {
            Debug.LogWarning("无法加载" + nextScene + "场景: " + e.Message);

            Debug.Log("将重新加载当前场景作为替代方案");
            // If the load throws, the active scene is reloaded instead.
            UnityEngine.SceneManagement.SceneManager.LoadScene(currentScene);
        }
    }
}
