/*
 * Controls the third water drop. Unlike the first two, it moves through the Rigidbody2D velocity:
 * free fall keeps a straight downward speed and removes sideways drift, and it runs whenever no
 * drag is in progress, even while the drop has control. Awake clears control, tints the sprite
 * white, sets gravity and an initial downward velocity, and finds or adds the Rain4Controller on
 * the object named rain4. Control arrives through TransferTrailFrom when rain2 collides;
 * HandleControl then drags the drop when a press lands within one unit of it. Touching rain4
 * enlarges it, passes on trail and control, and deactivates this drop.
 */
using UnityEngine;
using UnityEngine.Events;

public class Rain3Controller : RainController
{
    
    [Header("Rain3 Specific Settings")]
    [SerializeField] private float rain3FallSpeed = 1.6f; // 比rain2略慢一点的下落速度
    [SerializeField] private float rain3GravityScale = 0.11f; // 比rain2略小一点的重力缩放值
    
    [Header("Rain4 Control")]
    public bool isControllingRain4 = false; // 控制权是否已转移给rain4
    
    // 保存对rain4和其控制器的引用
    private GameObject rain4Object;
    private Rain4Controller rain4Controller;
    public UnityEvent playWaterSound;
    public UnityEvent waterCollisionSound;
    
    // 动画控制相关
    private Animator animator;
    /// <summary>
    /// Last hover state written to the Animator; HandleMouseHover compares against it so IsHovering
    /// changes only on a transition.
    /// </summary>
    private bool isMouseHovering = false;
    private void Awake()
    {
        Initialize();
        
        // rain3在初始时不受控制，但会设置颜色
        hasControl = false;
        
        // 确保rain3变白
        SetRainColor();
        
        // 设置rain3的下落速度和重力
        SetRain3FallSpeed();
        
        // 获取rain4的引用
        SetupRain4();
        
        // 初始化Animator组件
        animator = GetComponentInChildren<Animator>();
        if (animator == null)
        {
            Debug.LogWarning("Rain3Controller: 未在子物体中找到Animator组件，无法播放动画");
        }
        else
        {
            Debug.Log("Rain3Controller: 在子物体中找到Animator组件，动画控制器已配置完成");
            // 初始化动画状态
            animator.SetBool("IsHovering", false);
        }
        
        Debug.Log($"Rain3Controller已初始化 - 下落速度: {rain3FallSpeed}, 重力缩放: {rain3GravityScale}");
    }
    
    private void Start()
    {
        InitializeMouseHoverState();
        Debug.Log("Rain3Controller Start完成初始化");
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
        Debug.Log($"Rain3Controller: 初始化鼠标悬停状态: {isMouseHovering}");
        
        if (animator != null)
        {
            animator.SetBool("IsHovering", isMouseHovering);
        }
    }
    
    protected void SetRainColor()
    {
        // rain3保持白色外观
        SpriteRenderer spriteRenderer = GetComponent<SpriteRenderer>();
        if (spriteRenderer != null)
        {
            // Any tint set in the scene is replaced with white.
            spriteRenderer.color = Color.white;
        }
    }
    
    private void Update()
    {
        // 添加调试日志来跟踪状态
        if (Time.frameCount % 60 == 0) // 每60帧打印一次状态
        {
            // Logs a state snapshot on frames 60, 120, 180 and so on.
            Debug.Log($"Rain3状态 - hasControl: {hasControl}, isDragging: {isDragging}, isControllingRain4: {isControllingRain4}, velocity: {(rb != null ? rb.velocity.ToString() : "null")}");
        }
        
        // 当rain3处于自由下落状态且不被拖拽时
        if (!hasControl || (!isDragging && hasControl))
        {
            HandleRain3FreeFall();
        }
        
        // 当rain3有控制权且没有转移控制权给rain4时处理鼠标交互
        if (hasControl && !isControllingRain4)
        {
            // Input stops both when control is cleared and after the hand-off to rain4.
            HandleControl();
        }
    }
    

    
    private void HandleControl()
    {
        // 检测鼠标左键按下，且鼠标位于rain3附近时开始拖拽
        if (Input.GetMouseButtonDown(0) && Vector3.Distance(GetMouseWorldPosition(), transform.position) <= 1f)
        {
            StartDragging();

            // 拖动时关闭悬停动画
            if (animator != null)
            {
                animator.SetBool("IsHovering", false);
            }
            isMouseHovering = false;
            
            playWaterSound.Invoke();
        }
        
        // 处理拖拽中的移动
        if (isDragging)
        {
            // 检查是否仍然按住鼠标
            if (Input.GetMouseButton(0))
            {
                // 获取鼠标在世界坐标系中的位置
                Vector3 mousePos = GetMouseWorldPosition();
                HandleDragging(mousePos);
            }
            else
            {
                // 如果鼠标松开但状态还是拖拽，强制停止拖拽
                StopDragging();
            }
        }
        
        // 处理鼠标悬停动画
        if (!isDragging && hasControl)
        {
            // Hover runs only while idle, so the animation stays off during a drag.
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
                Debug.Log($"Rain3Controller: 鼠标悬停状态变化: {isMouseHovering}");
            }
        }
    }
    
    private void SetRain3FallSpeed()
    {
        if (rb != null)
        {
            // 应用重力缩放和初始下落速度
            rb.gravityScale = rain3GravityScale;
            // The initial velocity points straight down at -rain3FallSpeed, with no horizontal
            // part.
            rb.velocity = new Vector2(0, -rain3FallSpeed);
            Debug.Log($"Rain3Controller: 设置专用重力缩放为 {rain3GravityScale}, 初始速度为 {rain3FallSpeed}");
        }
    }
    
    // 公共方法：更改下落速度
    public void SetCustomFallSpeed(float newFallSpeed)
    {
        // Only the field changes. The body keeps its current velocity until free fall next finds y
        // above -0.1, and the inherited fallSpeed is left untouched, unlike in the rain1 and rain2
        // versions.
        rain3FallSpeed = newFallSpeed;
        Debug.Log($"Rain3Controller: 下落速度已更新为 {rain3FallSpeed}");
    }
    
    // 公共方法：更改重力缩放
    public void SetCustomGravityScale(float newGravityScale)
    {
        rain3GravityScale = newGravityScale;
        if (rb != null)
        {
            // Applied to the body at once, so the change takes effect in the next physics step.
            rb.gravityScale = rain3GravityScale;
        }
        Debug.Log($"Rain3Controller: 重力缩放已更新为 {rain3GravityScale}");
    }
    

    
    private void HandleRain3FreeFall()
    {
        // Rain3只有下落速度，没有水平漂移
        if (rb != null && !isDragging)
        {
            // 如果速度太低或向下速度与设定不符，重置为下落速度
            if (rb.velocity.y > -0.1f)
            {
                Vector2 velocity = rb.velocity;
                velocity.y = -rain3FallSpeed;
                rb.velocity = velocity;
            }
            
            // 将水平速度设为0，防止漂移
            if (Mathf.Abs(rb.velocity.x) > 0.1f)
            {
                Vector2 velocity = rb.velocity;
                velocity.x = 0f;
                rb.velocity = velocity;
            }
            
            // 检查是否需要销毁
            if (transform.position.y < -10f)
            {
                Destroy(gameObject);
            }
        }
    }
    
    private void SetupRain4()
    {
        rain4Object = GameObject.Find("rain4");
        if (rain4Object != null)
        {
            rain4Controller = rain4Object.GetComponent<Rain4Controller>();
            
            // 如果控制器不存在，添加它
            if (rain4Controller == null)
            {
                rain4Controller = rain4Object.AddComponent<Rain4Controller>();
            }
        }
        else
        {
            Debug.LogWarning("未找到rain4对象");
        }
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
            
            // rain3与lladybug碰撞后销毁自己
            Destroy(gameObject);
        }
        
        // 检查与rain4碰撞
        if (collision.gameObject.name == "rain4")
        {
            Debug.Log("rain3与rain4碰撞");
            waterCollisionSound.Invoke();
            // 直接使用碰撞对象作为rain4对象
            rain4Object = collision.gameObject;
            
            // 获取当前缩放因子（考虑之前所有缩放操作）
            float currentScaleFactor = GetCurrentScaleFactor();
            // Growth compounds the inherited scale factor: a factor of 1.69 gives about 2.2, so
            // rain4 more than doubles in size.
            float growthFactor = 1.3f * currentScaleFactor; // 基于当前缩放因子计算增长
            
            // 直接修改当前缩放，而不是生成新对象
            rain4Object.transform.localScale = rain4Object.transform.localScale * growthFactor;
            Debug.Log($"rain4扩大，基于rain3的缩放因子：{currentScaleFactor}，最终增长因子：{growthFactor}");
            
            // 确保原始缩放被正确记录
            Rain4Controller existingController = rain4Object.GetComponent<Rain4Controller>();
            if (existingController != null)
            {
                // 通知控制器更新原始缩放记录
                existingController.UpdateInitialScale();
            }
            
            // 转移控制权给rain4
            rain4Controller = rain4Object.GetComponent<Rain4Controller>();
            if (rain4Controller == null)
            {
                rain4Controller = rain4Object.AddComponent<Rain4Controller>();
            }
            // The trail reference is passed as it is, while this drop is still active.
            rain4Controller.TransferTrailFrom(trailRenderer);
            
            // 禁用rain3控制
            hasControl = false;
            isControllingRain4 = true; // 标记rain3已转移控制权给了rain4
            
            if (animator != null)
            {
                animator.SetBool("IsHovering", false);
            }
            isMouseHovering = false;
            
            // 禁用rain3
            gameObject.SetActive(false);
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
        
        // rain3现在获得控制权
        hasControl = true;
        
        Debug.Log("轨迹已转移到rain3，获得控制权");
    }
}
