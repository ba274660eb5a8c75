/*
 * Drives the first draggable water drop. It starts under player control, follows the cursor while
 * the left button is held after a click on it, and plays a hover animation when the cursor rests
 * on it. Awake applies its slower fall settings and locates the scene object named rain2, Start
 * reads the initial hover state, and Update routes input through the inherited drag methods.
 * Touching an lladybug object sets it flying and destroys this drop. Touching rain2 enlarges
 * rain2, hands it the trail and control, and deactivates this drop.
 */
using UnityEngine;
using UnityEngine.Events;

public class Rain1Controller : RainController
{
    [Header("Rain1 Specific Settings")]
    [SerializeField] private float rain1FallSpeed = 1.5f; // 慢速下落
    /// <summary>
    /// Written to the Rigidbody2D gravityScale by SetRain1FallSpeed and SetCustomGravityScale;
    /// nothing is applied if no Rigidbody2D is attached.
    /// </summary>
    [SerializeField] private float rain1GravityScale = 0.1f; // 更小的重力缩放
    
    private GameObject rain2Object;
    /// <summary>
    /// Set once control passes to rain2; from then on Update returns before any input handling.
    /// </summary>
    private bool isControllingRain2 = false;
    private Rain2Controller rain2Controller;
    /// <summary>
    /// Invoked when a click on this drop starts a drag.
    /// </summary>
    public UnityEvent playWaterSound;
    /// <summary>
    /// Invoked when this drop collides with the object named rain2.
    /// </summary>
    public UnityEvent waterCollisionSound;
    
    // 动画控制相关
    private Animator animator;
    /// <summary>
    /// Last hover state sent to the Animator, so HandleMouseHover writes IsHovering only when the
    /// state changes.
    /// </summary>
    private bool isMouseHovering = false;
    
    private void Awake()
    {
        Initialize();
        SetRain1FallSpeed();
        // Set after Initialize() so it overrides whatever the base setup leaves in hasControl;
        // Update reads input only while this is true.
        hasControl = true; // rain1初始就是可控的
        // Runs in Awake, so rain2 has to be active at this point, because GameObject.Find does not
        // return inactive objects.
        SetupRain2();
        
        // 初始化Animator组件
        animator = GetComponent<Animator>();
        if (animator == null)
        {
            Debug.LogWarning("Rain1Controller: 未找到Animator组件，无法播放动画");
        }
        else
        {
            Debug.Log("找到Animator组件，动画控制器已配置完成");
            // 初始化动画状态
            animator.SetBool("IsHovering", false);
        }
        
        Debug.Log($"Rain1Controller已初始化，下落速度: {rain1FallSpeed}，重力缩放: {rain1GravityScale}");
    }
    
    private void Start()
    {
        InitializeMouseHoverState();
        Debug.Log("Rain1Controller Start完成初始化");
    }

    /// <summary>
    /// Without this the Animator would stay at IsHovering false until the cursor left and came
    /// back, because HandleMouseHover only reacts to changes.
    /// </summary>
    private void InitializeMouseHoverState()
    {
        if (Camera.main == null)
        {
            return;
        }

        Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
        // The mask 1 << rainLayer limits the 2D ray to that single layer; for rainLayer 8 the mask
        // is 256. Hover counts only when the collider that is hit belongs to this GameObject.
        RaycastHit2D hit = Physics2D.Raycast(ray.origin, ray.direction, Mathf.Infinity, 1 << rainLayer);
        
        isMouseHovering = hit.collider != null && hit.collider.gameObject == gameObject;
        Debug.Log($"初始化鼠标悬停状态: {isMouseHovering}");
        
        if (animator != null)
        {
            animator.SetBool("IsHovering", isMouseHovering);
        }
    }
    
    private void Update()
    {
        // 当rain1处于自由下落状态且不被拖拽时
        if (!isDragging && !hasControl)
        {
            HandleRain1FreeFall();
        }
        
        // 如果正在控制rain2，就不处理rain1的输入
        if (isControllingRain2 || !hasControl) return;
        
        // 检测鼠标点击（无论清水池是否启用都可以拖拽）
        if (Input.GetMouseButtonDown(0))
        {
            if (Camera.main == null)
            {
                Debug.LogError("未找到主摄像机，无法进行射线检测！");
                return;
            }

            Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
            RaycastHit2D hit = Physics2D.Raycast(ray.origin, ray.direction, Mathf.Infinity, 1 << rainLayer);
            
            if (hit.collider != null && hit.collider.gameObject == gameObject)
            {
                StartDragging();
                // The drag starts only if the ray hits this drop's own collider. The hint is
                // hidden by name, and once it is inactive GameObject.Find no longer returns it, so
                // the null check covers every later click.
                GameObject textObj = GameObject.Find("mouse2_0");
                if (textObj != null)
                {
                    textObj.SetActive(false);
                }

                // 拖动时关闭悬停动画
                if (animator != null)
                {
                    animator.SetBool("IsHovering", false);
                }
                isMouseHovering = false;
                
                playWaterSound.Invoke();
            }
        }

        // Release ends the drag through the override below, which also clears the hover animation.
        if (Input.GetMouseButtonUp(0) && isDragging)
        {
            StopDragging();
        }

        if (isDragging)
        {
            GameObject textObj = GameObject.Find("HINT");
            if (textObj != null)
            {
                textObj.SetActive(false);
            }
            // The cursor's world position is passed to the inherited drag handler every frame
            // while the drag lasts.
            HandleDragging(GetMouseWorldPosition());
        }
        
        // 处理鼠标悬停动画
        if (!isDragging && hasControl)
        {
            // Hover is tracked only while the drop is idle and controllable, so a drag never turns
            // the hover animation back on.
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
    
    /// <summary>
    /// Sets both the inherited fallSpeed and the body's gravityScale from this drop's own fields;
    /// Awake calls it once.
    /// </summary>
    private void SetRain1FallSpeed()
    {
        // 设置rain1的下落速度和重力
        fallSpeed = rain1FallSpeed;
        
        // 获取Rigidbody2D并设置重力缩放
        Rigidbody2D rb = GetComponent<Rigidbody2D>();
        if (rb != null)
        {
            rb.gravityScale = rain1GravityScale;
        }
        
        Debug.Log($"Rain1下落速度已设置为: {rain1FallSpeed}，重力缩放: {rain1GravityScale}");
    }
    
    // Rain1特定的公共方法
    public void SetCustomFallSpeed(float newFallSpeed)
    {
        // The serialized field changes as well as fallSpeed, because HandleRain1FreeFall reads
        // rain1FallSpeed directly.
        rain1FallSpeed = newFallSpeed;
        fallSpeed = rain1FallSpeed;
        Debug.Log($"Rain1下落速度已更新为: {rain1FallSpeed}");
    }
    
    public void SetCustomGravityScale(float newGravityScale)
    {
        rain1GravityScale = newGravityScale;
        Rigidbody2D rb = GetComponent<Rigidbody2D>();
        if (rb != null)
        {
            rb.gravityScale = rain1GravityScale;
        }
        Debug.Log($"Rain1重力缩放已更新为: {rain1GravityScale}");
    }
    
    private void HandleRain1FreeFall()
    {
        // Rain1只有下落速度，没有水平速度
        Vector3 newPosition = transform.position;
        // Moves the transform directly, apart from the Rigidbody2D: at 1.5 units per second and 50
        // frames per second each frame lowers y by 0.03. Below y = -10 the drop is destroyed.
        newPosition.y -= rain1FallSpeed * Time.deltaTime;
        transform.position = newPosition;
        
        // 如果位置超出边界，销毁对象
        if (transform.position.y < -10f)
        {
            Destroy(gameObject);
        }
    }

    protected override void StopDragging()
    {
        // Adds a hover reset to the base drag stop, so a released drop does not keep the hover
        // pose until the cursor moves.
        base.StopDragging();
        if (animator != null)
        {
            animator.SetBool("IsHovering", false);
        }
        isMouseHovering = false;
    }
    
    // 设置rain2引用
    private void SetupRain2()
    {
        // 查找场景中的rain2对象
        GameObject rain2 = GameObject.Find("rain2");
        // A found rain2 is moved onto rainLayer so the same layer-masked raycasts can hit it. It
        // also gets a Rain2Controller if it lacks one, and the added controller is initialized
        // explicitly.
        if (rain2 != null)
        {
            // 确保rain2在正确的层级
            if (rain2.layer != rainLayer)
            {
                rain2.layer = rainLayer;
            }
            
            // 获取或添加Rain2Controller
            Rain2Controller rain2Ctrl = rain2.GetComponent<Rain2Controller>();
            if (rain2Ctrl == null)
            {
                rain2Ctrl = rain2.AddComponent<Rain2Controller>();
                Debug.Log("为rain2添加Rain2Controller组件");
                rain2Ctrl.Initialize(); // 添加初始化调用
            }
            
            rain2Object = rain2;
            rain2Controller = rain2Ctrl;
            
        }
        else
        {
            Debug.LogWarning("未找到rain2对象！请确保场景中存在名为'rain2'的GameObject");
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
            
            // rain1与lladybug碰撞后销毁自己
            Destroy(gameObject);
        }
        // 检查与rain2碰撞
        if (collision.gameObject.name == "rain2")
        {
            Debug.Log("rain1与rain2碰撞，开始转移控制权");
            waterCollisionSound.Invoke();
            // 直接使用碰撞对象作为rain2对象
            rain2Object = collision.gameObject;
            
            // 获取当前缩放因子（考虑之前所有缩放操作）
            float currentScaleFactor = GetCurrentScaleFactor();
            // Growth compounds the inherited scale factor: with factor 1 rain2 is multiplied by
            // 1.3, and with factor 1.3 it is multiplied by 1.69.
            float growthFactor = 1.3f * currentScaleFactor; // 基于当前缩放因子计算增长
            
            // 直接修改当前缩放，而不是生成新对象
            rain2Object.transform.localScale = rain2Object.transform.localScale * growthFactor;
            Debug.Log($"rain2扩大，基于rain1的缩放因子：{currentScaleFactor}，最终增长因子：{growthFactor}");
            
            // 确保原始缩放被正确记录
            Rain2Controller existingController = rain2Object.GetComponent<Rain2Controller>();
            if (existingController != null)
            {
                // 通知控制器更新原始缩放记录
                existingController.UpdateInitialScale();
            }
            
            // 转移控制权给rain2
            rain2Controller = rain2Object.GetComponent<Rain2Controller>();
            if (rain2Controller == null)
            {
                rain2Controller = rain2Object.AddComponent<Rain2Controller>();
                rain2Controller.Initialize(); // 添加初始化调用
            }
            // 无条件转移轨迹（转移函数内部会检查源轨迹是否有效）
            if (trailRenderer != null)
            {
                rain2Controller.TransferTrailFrom(trailRenderer);
            }
            
            // 激活rain2并转移控制权
            rain2Object.SetActive(true);
            // Both flags are cleared or set before deactivation, so this drop neither reads input
            // nor continues a drag if it is enabled again.
            isControllingRain2 = true;
            isDragging = false;

            if (animator != null)
            {
                animator.SetBool("IsHovering", false);
            }
            isMouseHovering = false;
            
            Debug.Log($"控制权已转移到rain2，isControllingRain2 = {isControllingRain2}");
            
            // 禁用rain1本身
            gameObject.SetActive(false);
        }
    }
}
