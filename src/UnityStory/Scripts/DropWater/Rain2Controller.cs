/*
 * Drives the second water drop in the chain. Input is read only once hasControl is true, which
 * TransferTrailFrom sets when a rain1 drop collides and hands over its trail. Update then passes
 * input to HandleControl, which drags the drop with the mouse and animates hover. Awake applies
 * medium fall settings, whitens the sprite and looks up the object named rain3. Colliding with
 * rain3 repeats the hand-off one step further: rain3 is enlarged, receives trail and control, and
 * this drop deactivates. An lladybug collision sets that object flying and destroys this drop.
 */
using UnityEngine;
using UnityEngine.Events;

public class Rain2Controller : RainController
{
    [Header("Rain2 Specific Settings")]
    [SerializeField] private float rain2FallSpeed = 1.8f; // 中等速度下落
    [SerializeField] private float rain2GravityScale = 0.12f; // 中等重力缩放
    
    /// <summary>
    /// Becomes true on the hand-off to rain3; Update then returns before handling any input.
    /// </summary>
    private bool isControllingRain3 = false;
    
    // 保存对rain3和其控制器的引用
    private GameObject rain3Object;
    private Rain3Controller rain3Controller;
    public UnityEvent playWaterSound;
    public UnityEvent waterCollisionSound;
    
    // 动画控制相关
    private Animator animator;
    /// <summary>
    /// Last hover state written to the Animator, compared each frame so IsHovering is set only on a
    /// change.
    /// </summary>
    private bool isMouseHovering = false;
    private void Awake()
    {
        Initialize();
        SetRain2FallSpeed();
        
        // 确保rain2变白
        SpriteRenderer spriteRenderer = GetComponent<SpriteRenderer>();
        if (spriteRenderer != null)
        {
            spriteRenderer.color = Color.white;
        }
        
        // 确保轨迹渲染器开启
        if (trailRenderer != null)
        {
            trailRenderer.SetVisible(true);
        }
        
        // Runs in Awake, so rain3 must be active then for GameObject.Find to return it. A missing
        // Rain3Controller is only logged here, and is added later on collision.
        SetupRain3();
        
        // 初始化Animator组件
        animator = GetComponentInChildren<Animator>();
        if (animator == null)
        {
            Debug.LogWarning("Rain2Controller: 未在子物体中找到Animator组件，无法播放动画");
        }
        else
        {
            Debug.Log("在子物体中找到Animator组件，动画控制器已配置完成");
            // 初始化动画状态
            animator.SetBool("IsHovering", false);
        }
        
        Debug.Log($"Rain2Controller已初始化，下落速度: {rain2FallSpeed}，重力缩放: {rain2GravityScale}");
    }
    
    private void Start()
    {
        InitializeMouseHoverState();
        Debug.Log("Rain2Controller Start完成初始化");
    }
    
    private void Update()
    {
        // 当rain2处于自由下落状态且不被拖拽时
        if (!isDragging && !hasControl)
        {
            // A drop without control falls by its own fixed speed until TransferTrailFrom grants
            // control.
            HandleRain2FreeFall();
        }
        
        // 如果正在控制rain3，就不处理rain2的输入
        if (isControllingRain3) return;
        
        // 如果是激活状态且有控制权，检测鼠标点击
        if (gameObject.activeInHierarchy && hasControl)
        {
            // Input is handled only by the drop that currently holds control.
            HandleControl();
        }
    }

    private void InitializeMouseHoverState()
    {
        if (Camera.main == null)
        {
            return;
        }

        Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
        RaycastHit2D hit = Physics2D.Raycast(ray.origin, ray.direction, Mathf.Infinity, 1 << rainLayer);
        
        isMouseHovering = hit.collider != null && hit.collider.gameObject == gameObject;
        Debug.Log($"初始化鼠标悬停状态: {isMouseHovering}");
        
        if (animator != null)
        {
            animator.SetBool("IsHovering", isMouseHovering);
        }
    }
    
    // 设置rain3引用
    private void SetupRain3()
    {
        // 直接查找rain3对象
        rain3Object = GameObject.Find("rain3");
        
        if (rain3Object == null)
        {
            Debug.LogWarning("未找到rain3对象，请确保场景中存在名为'rain3'的游戏对象");
            return;
        }
        
        // 引用已有的Rain3Controller
        rain3Controller = rain3Object.GetComponent<Rain3Controller>();
        if (rain3Controller == null)
        {
            Debug.LogWarning("rain3对象上未找到Rain3Controller组件");
        }
    }
    
    // 轨迹转移功能
    public void TransferTrailFrom(TrailRenderer sourceTrail)
    {
        if (sourceTrail == null)
        {
            Debug.LogWarning("源轨迹渲染器为空，无法转移轨迹");
            return;
        }
        
        // 创建或获取轨迹渲染器
        if (trailRenderer == null)
        {
            // A trail is created only when this drop has none yet.
            trailRenderer = new TrailRenderer(gameObject, true);
        }
        
        // 复制轨迹参数
        trailRenderer.CopyPropertiesFrom(sourceTrail);
        
        // 开始记录新的轨迹点
        trailRenderer.AddPoint(transform.position);
        trailRenderer.SetVisible(true);
        
        // rain2获得控制权，可以继续移动
        hasControl = true;
        
        Debug.Log("轨迹已转移到rain2，获得控制权");
    }
    
    public void HandleControl()
    {
        if (Input.GetMouseButtonDown(0))
        {
            // Unlike rain1, any left press starts the drag without checking whether the cursor is
            // over this drop, and the drop jumps to the cursor at once.
            StartDragging();

            // 拖动时关闭悬停动画
            if (animator != null)
            {
                animator.SetBool("IsHovering", false);
            }
            isMouseHovering = false;
            
            playWaterSound.Invoke();
            
            // 立刻将rain2放置到鼠标位置
            Vector3 mouseWorldPos = GetMouseWorldPosition();
            // A world position of exactly Vector3.zero is skipped, so the drop is neither snapped
            // nor dragged to that point.
            if (mouseWorldPos != Vector3.zero)
            {
                transform.position = mouseWorldPos;
            }
        }
        
        // 处理松开鼠标
        if (Input.GetMouseButtonUp(0) && isDragging)
        {
            // The override below also resets the hover animation on release.
            StopDragging();
        }
        
        // 处理拖拽中的移动
        if (isDragging)
        {
            Vector3 mousePos = GetMouseWorldPosition();
            if (mousePos != Vector3.zero)
            {
                HandleDragging(mousePos);
            }
        }
        
        // 处理鼠标悬停动画
        if (!isDragging && hasControl)
        {
            // Hover is updated only while idle, so a running drag keeps IsHovering false.
            HandleMouseHover();
        }
    }
    
    private void HandleMouseHover()
    {
        if (Camera.main == null)
        {
            return;
        }

        Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
        RaycastHit2D hit = Physics2D.Raycast(ray.origin, ray.direction, Mathf.Infinity, 1 << rainLayer);
        
        bool currentlyHovering = hit.collider != null && hit.collider.gameObject == gameObject;
        
        // 检查悬停状态是否发生变化
        if (currentlyHovering != isMouseHovering)
        {
            isMouseHovering = currentlyHovering;
            
            if (animator != null)
            {
                animator.SetBool("IsHovering", isMouseHovering);
                Debug.Log($"鼠标悬停状态变化: {isMouseHovering}");
            }
        }
    }
    
    private void SetRain2FallSpeed()
    {
        // 设置rain2的下落速度和重力
        fallSpeed = rain2FallSpeed;
        
        // 获取Rigidbody2D并设置重力缩放
        Rigidbody2D rb = GetComponent<Rigidbody2D>();
        if (rb != null)
        {
            rb.gravityScale = rain2GravityScale;
        }
        
        Debug.Log($"Rain2下落速度已设置为: {rain2FallSpeed}，重力缩放: {rain2GravityScale}");
    }
    
    // Rain2特定的公共方法
    public void SetCustomFallSpeed(float newFallSpeed)
    {
        rain2FallSpeed = newFallSpeed;
        fallSpeed = rain2FallSpeed;
        Debug.Log($"Rain2下落速度已更新为: {rain2FallSpeed}");
    }
    
    public void SetCustomGravityScale(float newGravityScale)
    {
        rain2GravityScale = newGravityScale;
        Rigidbody2D rb = GetComponent<Rigidbody2D>();
        if (rb != null)
        {
            rb.gravityScale = rain2GravityScale;
        }
        Debug.Log($"Rain2重力缩放已更新为: {rain2GravityScale}");
    }

    private void HandleRain2FreeFall()
    {
        // Rain2只有下落速度，没有水平速度
        Vector3 newPosition = transform.position;
        // At 1.8 units per second and 60 frames per second each frame lowers y by 0.03; the drop
        // is destroyed once y drops below -10.
        newPosition.y -= rain2FallSpeed * Time.deltaTime;
        transform.position = newPosition;
        
        // 如果位置超出边界，销毁对象
        if (transform.position.y < -10f)
        {
            Destroy(gameObject);
        }
    }

    protected override void StopDragging()
    {
        // Clears hover after the base drag stop so the released drop starts from a neutral pose.
        base.StopDragging();
        if (animator != null)
        {
            animator.SetBool("IsHovering", false);
        }
        isMouseHovering = false;
    }
    
    private void OnCollisionEnter2D(Collision2D collision)
    {
        // 检查与lladybug碰撞
        if (collision.gameObject.CompareTag("lladybug") || collision.gameObject.name.ToLower().Contains("lladybug"))
        {
            var animator = collision.gameObject.GetComponent<Animator>();
            if (animator != null)
            {
                animator.SetBool("lisflying", true);
                Debug.Log("设置lladybug动画参数 lisflying = true");
            }
            else
            {
                Debug.LogWarning("未找到lladybug的Animator组件");
            }

            // 触发lrcll动作
            collision.gameObject.GetComponent<RainControllerForLevel2>().ActivateLrcll();
            
            // rain2与lladybug碰撞后销毁自己
            Destroy(gameObject);
        }
        
        // 检查与rain3碰撞
        if (collision.gameObject.name == "rain3")
        {
            Debug.Log("rain2与rain3碰撞，开始转移控制权");
            waterCollisionSound.Invoke();
            // 直接使用碰撞对象作为rain3对象
            rain3Object = collision.gameObject;
            
            // 获取当前缩放因子（考虑之前所有缩放操作）
            float currentScaleFactor = GetCurrentScaleFactor();
            // With a scale factor of 1.2 the growth is 1.56, so a rain3 at scale 1 ends at 1.56.
            float growthFactor = 1.3f * currentScaleFactor; // 基于当前缩放因子计算增长
            
            // 直接修改当前缩放，而不是生成新对象
            rain3Object.transform.localScale = rain3Object.transform.localScale * growthFactor;
            Debug.Log($"rain3扩大，基于rain2的缩放因子：{currentScaleFactor}，最终增长因子：{growthFactor}");
            
            // 确保原始缩放被正确记录
            Rain3Controller existingController = rain3Object.GetComponent<Rain3Controller>();
            if (existingController != null)
            {
                // 通知控制器更新原始缩放记录
                existingController.UpdateInitialScale();
            }
            
            // 转移控制权给rain3
            rain3Controller = rain3Object.GetComponent<Rain3Controller>();
            // A controller is added and initialized when rain3 has none, so the trail hand-off
            // below always has a receiver.
            if (rain3Controller == null)
            {
                rain3Controller = rain3Object.AddComponent<Rain3Controller>();
                rain3Controller.Initialize(); // 添加初始化调用
            }
            
            // 无条件转移轨迹（转移函数内部会检查源轨迹是否有效）
            if (trailRenderer != null)
            {
                // Runs while this drop is still active, before it is switched off below.
                rain3Controller.TransferTrailFrom(trailRenderer);
            }
            
            // 激活rain3并转移控制权
            rain3Object.SetActive(true);
            // Setting these first stops this drop's Update from reading input or continuing a
            // drag.
            isControllingRain3 = true;
            isDragging = false;

            if (animator != null)
            {
                animator.SetBool("IsHovering", false);
            }
            isMouseHovering = false;
            
            Debug.Log($"控制权已转移到rain3，isControllingRain3 = {isControllingRain3}");
            
            // 禁用rain2本身
            gameObject.SetActive(false);
        }
    }
}
