/*
 * Drives one falling, shrinking raindrop. Awake adds a Rigidbody2D if needed and looks up three
 * things by name: the rain4 object, the first Canvas text whose name contains "gv", and the
 * bigRainContactLadybugp effect object. Start then makes the drop's collider a trigger. Each frame
 * Update advances fallTime, shrinks the scale toward minScale, tests distance against rain4's body
 * and its LineRenderer points, and checks whether the drop has left the camera view. Touching
 * rain4 enlarges rain4 by a factor tied to the drop's remaining size; touching a ladybug pushes
 * it, shakes the camera, flashes the effect object and shows the gv text; leaving the view also
 * shows the gv text. Each of these outcomes ends in DestroyBigRain, and the isDestroyed flag keeps
 * a second contact in the same frame from applying its effects again.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.Events;

/// <summary>
/// Needs a Rigidbody2D and a CircleCollider2D and adds either if absent; rain4 and ladybug objects
/// are recognised by GameObject name, so renaming them turns off the matching behaviour apart from
/// the warning logs.
/// </summary>
public class BigRainController : MonoBehaviour
{
    [Header("Physics Settings")]
    public float gravity = 9.8f;
    public float fallSpeed;
    
    [Header("Scale Settings")]
    public float initialScale = 1.0f;
    /// <summary>
    /// Scale units lost per second of fall time: starting at 1 with a rate of 0.1, the drop is at
    /// 0.5 after five seconds.
    /// </summary>
    public float scaleReductionRate = 0.1f;
    /// <summary>
    /// Lower bound for the shrink; once reached, the drop keeps this size and keeps falling.
    /// </summary>
    public float minScale = 0.1f;
    
    [Header("Rain4 Settings")]
    [HideInInspector]
    public GameObject rain4Object;
    /// <summary>
    /// Resolved from rain4Object in SetupRain4; while it is missing, CheckTrailCollision returns
    /// early each frame and OnContactWithRain4 does not enlarge rain4.
    /// </summary>
    private Rain4Controller rain4Controller;
    /// <summary>
    /// Fetched on the first CheckTrailCollision that gets past the controller check, then cached;
    /// its points form the trail that counts as contact.
    /// </summary>
    private LineRenderer rain4Trail;

    [Header("UI Settings")]
    private TextMeshProUGUI gvText;
    /// <summary>
    /// Used only by CheckOutOfBounds for the viewport test; CameraShake looks up Camera.main
    /// itself.
    /// </summary>
    private Camera mainCamera;

    [Header("Contact Effect Settings")]
    [SerializeField] private GameObject bigRainContactLadybugp;
    
    /// <summary>
    /// Invoked on both rain4 and ladybug contacts, before the drop is destroyed.
    /// </summary>
    public UnityEvent waterCollisionSound;
    
    [Header("Audio Settings")]
    private Rigidbody2D rb;
    /// <summary>
    /// Last scale written by UpdateScale; OnContactWithRain4 and GetCurrentScaleRatio compare its x
    /// against initialScale.
    /// </summary>
    private Vector3 currentScale;
    /// <summary>
    /// Seconds since Awake or the last ResetBigRain, summed from Time.deltaTime, so it stops
    /// advancing while the time scale is zero.
    /// </summary>
    private float fallTime = 0f;
    private bool isDestroyed = false; // 已请求销毁（Destroy在帧末生效），不再处理接触
    
    void Awake()
    {
        // 获取组件
        rb = GetComponent<Rigidbody2D>();
        // Added when missing so the gravity and velocity settings below always have a body to act
        // on.
        if (rb == null)
        {
            rb = gameObject.AddComponent<Rigidbody2D>();
        }
        
        // 设置物理属性
        rb.gravityScale = gravity;
        rb.drag = 0f;
        
        // 记录初始缩放
        currentScale = transform.localScale;
        // Only the x scale becomes the baseline; UpdateScale writes the same value to x and y, so
        // a non-uniform starting scale is made uniform on the first Update.
        initialScale = currentScale.x;
        
        // 自动设置Rain4引用
        SetupRain4();
        
        // 自动设置UI引用
        SetupUI();
        
        // 自动设置RainContactLadybugp引用
        SetupBigRainContactLadybugp();
    }
    
    void Start()
    {
        // 检查必要的组件
        SetupRequiredComponents();
        
        // Zeroes velocity so the drop starts from rest and gravity alone builds its speed.
        StartFalling();
    }
    
    /// <summary>
    /// 检查并设置必要的组件
    /// 确保BigRain具有碰撞检测功能
    /// </summary>
    void SetupRequiredComponents()
    {
        // 检查Rigidbody2D组件
        if (rb == null)
        {
            rb = GetComponent<Rigidbody2D>();
            if (rb == null)
            {
                rb = gameObject.AddComponent<Rigidbody2D>();
                Debug.Log("BigRain: 自动添加Rigidbody2D组件");
            }
        }
        
        // 检查并设置BigRain的碰撞器必须是Trigger模式
        CircleCollider2D collider = GetComponent<CircleCollider2D>();
        if (collider == null)
        {
            // With a trigger collider the drop passes through what it touches and reports contacts
            // through OnTriggerEnter2D instead of bouncing off.
            collider = gameObject.AddComponent<CircleCollider2D>();
            Debug.Log("BigRain: 自动添加CircleCollider2D组件");
        }
        
        // 设置为Trigger模式，确保触发碰撞检测
        if (!collider.isTrigger)
        {
            collider.isTrigger = true;
            Debug.Log("BigRain: 设置CircleCollider2D为Trigger模式");
        }
        
        // 确保ladybugp对象有碰撞器并设置为Trigger模式
        CheckLadybugColliders();
    }
    
    /// <summary>
    /// 检查ladybug碰撞器设置
    /// 缺少碰撞器时添加，并设置为Trigger模式
    /// </summary>
    void CheckLadybugColliders()
    {
        // 查找场景中的所有ladybug对象
        GameObject[] allObjects = FindObjectsOfType<GameObject>();
        // FindObjectsOfType returns only active objects, so a ladybugp that is activated later
        // gets no collider from this pass.
        foreach (GameObject obj in allObjects)
        {
            // The match is a case-insensitive substring, so a name such as "LadybugP_1" qualifies.
            if (obj.name.ToLower().Contains("ladybugp"))
            {
                Collider2D collider = obj.GetComponent<Collider2D>();
                if (collider == null)
                {
                    collider = obj.AddComponent<BoxCollider2D>();
                    Debug.Log($"为{obj.name}自动添加BoxCollider2D组件");
                }
                
                // Forced to trigger so that touching the drop produces a trigger event; the drop's
                // own Rigidbody2D lets the event fire even when the ladybug has no body.
                if (!collider.isTrigger)
                {
                    collider.isTrigger = true;
                    Debug.Log($"设置{obj.name}的碰撞器为Trigger模式");
                }
            }
        }
    }
    
    void Update()
    {
        // Scale is updated before the contact test so that the radii used there reflect this
        // frame's size; the bounds check runs last.
        fallTime += Time.deltaTime;
        
        UpdateScale();
        
        CheckTrailCollision();

        CheckOutOfBounds();
    }
    
    void SetupRain4()
    {
        // 尝试自动获取rain4对象
        if (rain4Object == null)
        {
            // GameObject.Find needs the exact name "rain4" and returns only active objects.
            rain4Object = GameObject.Find("rain4");
            Debug.Log($"BigRainController: 尝试查找rain4对象，结果: {(rain4Object != null ? "找到" : "未找到")}");
        }
        
        if (rain4Object != null)
        {
            rain4Controller = rain4Object.GetComponent<Rain4Controller>();
            if (rain4Controller != null)
            {
                Debug.Log("BigRainController: 成功获取Rain4Controller组件");
            }
            else
            {
                Debug.LogError("BigRainController: rain4对象存在但没有Rain4Controller组件");
            }
        }
        else
        {
            Debug.LogWarning("BigRainController: 找不到rain4对象，请确保场景中存在名为'rain4'的GameObject");
        }
    }
    
    void SetupUI()
    {
        // 获取主相机
        mainCamera = Camera.main;
        if (mainCamera == null)
        {
            // Fallback when no camera is tagged MainCamera; takes whichever active Camera is found
            // first.
            mainCamera = FindObjectOfType<Camera>();
        }
        
        // 自动查找场景中名称包含'gv'的text UI组件
        Canvas canvas = FindObjectOfType<Canvas>();
        // Only the first active Canvas found is searched.
        if (canvas != null)
        {
            // 获取Canvas下所有子对象包括隐藏的
            TextMeshProUGUI[] allTexts = canvas.GetComponentsInChildren<TextMeshProUGUI>(true);
            
            // 查找名称包含'gv'的组件
            foreach (TextMeshProUGUI text in allTexts)
            {
                // Passing true above includes inactive texts, so a text that starts hidden can be
                // found here and switched on later with SetActive(true).
                if (text.gameObject.name.ToLower().Contains("gv"))
                {
                    gvText = text;
                    Debug.Log($"BigRainController: 找到gv text组件: {text.gameObject.name}");
                    // The first match wins; any other texts whose names contain "gv" are ignored.
                    break;
                }
            }
            
            // 未找到组件时输出警告
            if (gvText == null)
            {
                Debug.LogWarning("BigRainController: 未找到名称包含'gv'的TextMeshProUGUI组件");
            }
        }
        else
        {
            Debug.LogWarning("BigRainController: 未找到Canvas组件");
        }
    }
    
    void SetupBigRainContactLadybugp()
    {
        // 尝试自动获取bigRainContactLadybugp对象
        if (bigRainContactLadybugp == null)
        {
            // 按名称查找场景中的对象（包括隐藏对象）
            GameObject[] allGameObjects = Resources.FindObjectsOfTypeAll<GameObject>();
            foreach (GameObject obj in allGameObjects)
            {
                // FindObjectsOfTypeAll also returns prefabs and other assets; the scene.IsValid()
                // test keeps only objects that belong to a scene, so an inactive scene object is
                // found where GameObject.Find would miss it.
                if (obj.name == "bigRainContactLadybugp" && obj.scene.IsValid())
                {
                    bigRainContactLadybugp = obj;
                    break;
                }
            }
        }
        
        // Each new drop's Awake hides the effect object again, so spawning a drop also hides an
        // effect still showing from an earlier contact.
        if (bigRainContactLadybugp != null)
        {
            Debug.Log($"BigRainController: 找到bigRainContactLadybugp对象: {bigRainContactLadybugp.name}");
            
            // 默认隐藏
            bigRainContactLadybugp.SetActive(false);
        }
        else
        {
            Debug.LogWarning("BigRainController: 未找到bigRainContactLadybugp对象，请在Inspector中手动拖拽赋值或确保场景中存在该对象");
        }
    }
    
    void CheckOutOfBounds()
    {
        // Logs this warning every frame for as long as no camera exists.
        if (mainCamera == null)
        {
            Debug.LogWarning("CheckOutOfBounds: mainCamera为null，无法检测边界");
            return;
        }
        
        if (gvText == null)
        {
            Debug.LogWarning("CheckOutOfBounds: gvText为null，尝试重新查找UI组件");
            // SetupUI repeats the Canvas search, so while the gv text is missing a scene search
            // runs every frame.
            SetupUI(); // 尝试重新查找UI组件
            if (gvText == null)
            {
                Debug.LogError("CheckOutOfBounds: 重新查找后gvText仍为null，无法显示UI");
            }
        }
        
        // 将世界坐标转换为视口坐标
        Vector3 screenPoint = mainCamera.WorldToViewportPoint(transform.position);
        
        // 检查是否超出视口范围（0-1）
        bool isOutOfBounds = screenPoint.x < -0.1f || screenPoint.x > 1.1f || 
                           screenPoint.y < -0.1f || screenPoint.y > 1.1f || 
                           screenPoint.z < 0f; // z < 0 表示在相机后面
        
        // Viewport coordinates run from 0 to 1 across the view, and the 0.1 margin lets the drop
        // go a tenth of the view past an edge before it counts as out: y = -0.05 is still in
        // bounds, y = -0.12 is out.
        if (isOutOfBounds)
        {
            Debug.Log("BigRain掉出游戏可视范围，显示gv text UI组件");
            Debug.Log($"gvText状态: {(gvText != null ? "存在" : "null")}, gameObject: {(gvText?.gameObject != null ? gvText.gameObject.name : "null")}");
            
            // 显示gv text UI组件
            if (gvText != null && gvText.gameObject != null)
            {
                gvText.gameObject.SetActive(true);
                Debug.Log("成功设置gvText为可见");
            }
            else
            {
                Debug.LogError("无法设置gvText为可见：组件或gameObject为null");
            }
            
            // 销毁自身
            DestroyBigRain();
        }
    }
    
    /// <summary>
    /// Called once from Start; the fall itself comes from the body's gravity, not from code.
    /// </summary>
    void StartFalling()
    {
        // 开始下落
        rb.velocity = Vector2.zero;
    }
    
    /// <summary>
    /// The scale is recomputed from the baseline each frame rather than reduced step by step, so
    /// per-frame rounding does not build up. Example with initialScale 1, rate 0.1 and minScale
    /// 0.1: after 4 s the scale is 0.6; after 9.5 s the formula gives 0.05 and the clamp holds it
    /// at 0.1.
    /// </summary>
    void UpdateScale()
    {
        // 根据时间减少大小
        float newScaleValue = initialScale - (fallTime * scaleReductionRate);
        newScaleValue = Mathf.Max(newScaleValue, minScale); // 不小于最小值
        
        // z is fixed at 1, so any starting z scale is replaced on the first frame.
        currentScale = new Vector3(newScaleValue, newScaleValue, 1.0f);
        transform.localScale = currentScale;
    }
    
    void CheckTrailCollision()
    {
        // 检查是否有rain4的引用
        if (rain4Controller == null)
        {
            // Logged every frame while rain4Controller is missing; the trigger path can still
            // recover the reference through SetupRain4.
            Debug.LogWarning("BigRainController: rain4Controller为空，无法进行碰撞检测");
            return;
        }
        
        // 检查rain4是否有绘制轨迹的LineRenderer组件
        if (rain4Trail == null)
        {
            // The LineRenderer is read from rain4Object itself, not from its children.
            rain4Trail = rain4Object.GetComponent<LineRenderer>();
            if (rain4Trail == null)
            {
                Debug.LogWarning("BigRainController: rain4没有绘制轨迹的LineRenderer组件");
                return;
            }
        }
        
        // 计算BigRain与rain4的距离
        float distanceToRain4 = Vector2.Distance(transform.position, rain4Object.transform.position);
        
        // 计算碰撞检测距离，包括rain4的缩放
        float rain4Radius = rain4Object.transform.localScale.x * 0.5f; // 假设rain4是球体，使用缩放的半径
        // Radii come from x scale only, treating both objects as circles of diameter 1 at scale 1.
        // Example: rain4 at x scale 2 and the drop at 0.6 give 1.0 + 0.3 + 0.2 = 1.5 world units;
        // Vector2.Distance ignores z.
        float bigRainRadius = transform.localScale.x * 0.5f; // BigRain的半径
        float collisionDistance = rain4Radius + bigRainRadius + 0.2f; // 增加一些容错空间
        
        // 每60帧输出一次调试信息，避免日志过多
        if (Time.frameCount % 60 == 0)
        {
            Debug.Log($"BigRain位置: {transform.position}, Rain4位置: {rain4Object.transform.position}, 距离: {distanceToRain4:F2}, 碰撞距离: {collisionDistance:F2}");
        }
        
        // 检查是否与rain4本体发生碰撞（扩展碰撞检测范围）
        if (distanceToRain4 <= collisionDistance)
        {
            // 与rain4本体发生碰撞
            Debug.Log("BigRain与rain4本体发生碰撞！");
            // Returning here skips the trail scan, so this method makes at most one contact call
            // per frame.
            OnContactWithRain4();
            return;
        }
        
        // 检查轨迹的LineRenderer是否启用
        if (rain4Trail.enabled && rain4Trail.positionCount > 0)
        {
            // 获取轨迹点数组
            Vector3[] positions = new Vector3[rain4Trail.positionCount];
            // GetPositions copies the points into the supplied array, which was sized to
            // positionCount.
            rain4Trail.GetPositions(positions);
            
            // 每60帧输出一次调试信息
            if (Time.frameCount % 60 == 0)
            {
                Debug.Log($"Rain4轨迹点数量: {positions.Length}");
            }
            
            // 检查是否与任何轨迹点发生碰撞（扩展检测范围）
            for (int i = 0; i < positions.Length; i++)
            {
                // Points are compared with the drop's world position as stored, so this matches
                // only when the LineRenderer holds world-space points.
                float distance = Vector2.Distance(transform.position, positions[i]);
                // Unlike the body test, this uses startWidth only and adds no margin: a drop at
                // scale 0.6 with a startWidth of 0.4 touches any point within 0.3 + 0.2 = 0.5.
                float trailCollisionDistance = bigRainRadius + (rain4Trail.startWidth * 0.5f); // 增加轨迹宽度容错
                
                if (distance <= trailCollisionDistance)
                {
                    Debug.Log($"BigRain与rain4轨迹发生碰撞！轨迹点: {positions[i]}, 距离: {distance:F2}");
                    OnContactWithRain4();
                    // Stops at the first touching point so OnContactWithRain4 runs once.
                    break;
                }
            }
        }
        else
        {
            // 每120帧输出一次
            if (Time.frameCount % 120 == 0)
            {
                Debug.Log("Rain4轨迹渲染器未启用或没有轨迹点");
            }
        }
    }
    
    /// <summary>
    /// 处理2D触发碰撞检测
    /// 支持检测与rain4本体和ladybugp对象的碰撞
    /// </summary>
    void OnTriggerEnter2D(Collider2D other)
    {
        // 调试信息：记录所有碰撞
        Debug.Log($"BigRain触发碰撞检测: {other.gameObject.name}, Tag: {other.gameObject.tag}");
        
        // 检测是否与rain4本体发生碰撞
        if (other.gameObject.name == "rain4" || other.gameObject == rain4Object)
        {
            // rain4 is matched either by exact name or by the cached reference, so a rain4 renamed
            // after being found still counts.
            Debug.Log("检测到与rain4的碰撞");
            if (rain4Controller == null)
            {
                SetupRain4(); // 尝试重新获取rain4引用
            }
            OnContactWithRain4();
        }
        // 检测是否与ladybug相关对象发生碰撞
        else if (IsLadybugObject(other.gameObject))
        {
            Debug.Log($"检测到与ladybug相关对象的碰撞: {other.gameObject.name}");
            
            // 获取ladybugp父对象（处理子对象碰撞的情况）
            GameObject ladybugObject = GetLadybugpParent(other.gameObject);
            // GetLadybugpParent falls back to the collided object itself when no ancestor's name
            // contains "ladybugp", so the contact then targets whatever object carried the
            // collider.
            if (ladybugObject != null)
            {
                Debug.Log($"找到ladybugp父对象: {ladybugObject.name}");
                // The collider's transform position, not an exact contact point, is passed on; the
                // handler only logs it.
                OnContactWithLadybug(ladybugObject, other.transform.position);
            }
            else
            {
                Debug.LogWarning("未找到ladybugp父对象");
            }
        }
        else
        {
            Debug.Log($"BigRain与未识别对象碰撞: {other.gameObject.name}");
        }
    }
    
    /// <summary>
    /// 处理2D物理碰撞检测
    /// 保留用于兼容性
    /// </summary>
    void OnCollisionEnter2D(Collision2D collision)
    {
        // 检测是否与rain4相撞
        if (collision.gameObject.name == "rain4" || collision.gameObject == rain4Object)
        {
            if (rain4Controller == null)
            {
                SetupRain4(); // 尝试重新获取rain4引用
            }
            // Only rain4 is handled on this path; ladybug contacts go through OnTriggerEnter2D
            // alone.
            OnContactWithRain4();
        }
    }
    
    void OnContactWithRain4()
    {
        // The distance test in Update and the trigger and collision callbacks can all call this in
        // the same frame, while Destroy takes effect only at frame end; this early return keeps
        // rain4 from being enlarged twice.
        if (isDestroyed) return;
        Debug.Log("=== OnContactWithRain4方法被调用 ===");
        
        // 确保rain4Controller不为空
        if (rain4Controller == null)
        {
            Debug.LogWarning("OnContactWithRain4: rain4Controller为空，尝试重新获取...");
            SetupRain4();
            if (rain4Controller == null)
            {
                Debug.LogError("OnContactWithRain4: 无法获取rain4Controller！请检查rain4对象是否存在Rain4Controller组件。");
                return;
            }
        }
        
        // 确保rain4Object不为空
        if (rain4Object == null)
        {
            Debug.LogError("OnContactWithRain4: rain4Object为空！");
            return;
        }
        
        // 获取BigRain当前的缩放比例（相对于初始缩放）
        float currentScaleRatio = currentScale.x / initialScale;
        Debug.Log($"BigRain当前缩放: {currentScale.x}, 初始缩放: {initialScale}, 比例: {currentScaleRatio:F2}");
        
        // 计算rain4的扩大倍数（基于BigRain的大小）
        Vector3 originalScale = rain4Object.transform.localScale;
        
        // 设计稿要求：不直接消除大雨滴，而是让rain4的kettle half circle扩大
        // 根据BigRain的大小计算扩大倍数，BigRain越大，rain4扩大倍数越大
        float expansionFactor = 1.0f + currentScaleRatio; // 1加上BigRain的缩放比例
        Debug.Log($"Rain4当前缩放: {originalScale}, 扩大因子: {expansionFactor:F2}");
        
        // 扩大rain4的尺寸，使其作为下一阶段浇水的工具
        Vector3 newScale = originalScale * expansionFactor;
        // Example: a drop that shrank from 1.0 to 0.5 has ratio 0.5 and factor 1.5, turning a
        // rain4 scale of (2, 2, 1) into (3, 3, 1.5). The whole vector, z included, is multiplied,
        // so the enlargement compounds over successive drops.
        rain4Object.transform.localScale = newScale;
        // Rain4Controller is notified through UpdateInitialScale only after the new localScale is
        // in place.
        Debug.Log($"Rain4新缩放: {newScale}");
        
        // 更新Rain4Controller中的大小
        rain4Controller.UpdateInitialScale();
        Debug.Log("已调用rain4Controller.UpdateInitialScale()");
        
        // 播放扩大成功的音效
        waterCollisionSound.Invoke();
        
        Debug.Log($"BigRain接触rain4！BigRain缩放比例: {currentScaleRatio:F2}, Rain4扩大因子: {expansionFactor:F2}");
        
        // 不显示gv text UI组件，直接销毁BigRain
        Debug.Log("准备销毁BigRain对象");
        // The drop is consumed whatever its size; only rain4 persists, now larger.
        DestroyBigRain();
    }
    
    /// <summary>
    /// 销毁Big Rain对象
    /// </summary>
    void DestroyBigRain()
    {
        // Set before Destroy because the GameObject survives until the end of the frame, and both
        // contact handlers check this flag first.
        isDestroyed = true;
        Destroy(gameObject);
    }
    
    /// <summary>
    /// 检查是否是ladybug相关对象
    /// </summary>
    bool IsLadybugObject(GameObject obj)
    {
        string objName = obj.name.ToLower();
        // Looser than GetLadybugpParent: "ladybug" in the object's own name or its direct parent's
        // name qualifies, case-insensitively, so a child named "Wing" under "LadybugP" counts.
        return objName.Contains("ladybug") || (obj.transform.parent != null && obj.transform.parent.name.ToLower().Contains("ladybug"));
    }
    
    /// <summary>
    /// 获取ladybugp父对象
    /// 处理子对象碰撞的情况，向上遍历直到找到名称包含"ladybugp"的对象
    /// </summary>
    GameObject GetLadybugpParent(GameObject obj)
    {
        Transform currentTransform = obj.transform;
        // Walks from the collided object toward the root and returns the first name containing
        // "ladybugp", which is the innermost such object when several are nested.
        while (currentTransform != null)
        {
            if (currentTransform.name.ToLower().Contains("ladybugp"))
            {
                return currentTransform.gameObject;
            }
            currentTransform = currentTransform.parent;
        }
        return obj; // 如果没找到，返回原始对象
    }
    
    /// <summary>
    /// 增强与ladybug的交互效果
    /// 实现反弹、摄像机震动、激活bigRainContactLadybugp等功能
    /// </summary>
    void OnContactWithLadybug(GameObject ladybugObject, Vector3 contactPoint)
    {
        // Same guard as in OnContactWithRain4, so a second ladybug trigger in the same frame does
        // not push, shake or start runners again.
        if (isDestroyed) return;
        // 播放碰撞音效（按照设计稿播放bug的声音）
        waterCollisionSound.Invoke();
        
        Debug.Log("=== BigRain与ladybug碰撞处理开始 ===");
        Debug.Log($"碰撞对象: {ladybugObject.name}, 碰撞位置: {contactPoint}");
        
        // 1. 增强反弹效果 - 施加反向力
        Rigidbody2D ladybugRb = ladybugObject.GetComponent<Rigidbody2D>();
        // Checks the object first, then its children; the push goes to whichever body is found,
        // while the direction uses the ladybugp's own position.
        if (ladybugRb == null)
        {
            ladybugRb = ladybugObject.GetComponentInChildren<Rigidbody2D>();
            Debug.Log("在子对象中查找Rigidbody2D组件");
        }
        
        if (ladybugRb != null)
        {
            Debug.Log($"找到Rigidbody2D组件: {ladybugRb.gameObject.name}");
            Debug.Log($"碰撞前ladybug速度: {ladybugRb.velocity}, 角速度: {ladybugRb.angularVelocity}");
            
            // 冲击方向：从BigRain指向ladybug
            Vector2 impactDirection = (ladybugObject.transform.position - transform.position).normalized;
            // With ForceMode2D.Impulse, 15 is a change in momentum, so a body of mass 1 gains 15
            // units/s along the line from the drop to the ladybug, and heavier bodies gain
            // proportionally less. If both positions coincide, the normalized vector is zero and
            // no push results.
            float impactForce = 15f; // 冲击力（增强但保持自然）
            
            Debug.Log($"冲击方向: {impactDirection}, 冲击力: {impactForce}");
            
            // 使用AddForce方法施加力，使碰撞更自然
            ladybugRb.AddForce(impactDirection * impactForce, ForceMode2D.Impulse);
            
            Debug.Log($"施加冲击力: {impactDirection * impactForce}");
            Debug.Log($"碰撞后ladybug速度: {ladybugRb.velocity}");
        }
        else
        {
            Debug.LogWarning($"未找到Rigidbody2D组件在对象 {ladybugObject.name} 或其子对象中！");
            Debug.Log("尝试自动添加Rigidbody2D组件...");
            
            // 自动添加Rigidbody2D组件
            ladybugRb = ladybugObject.AddComponent<Rigidbody2D>();
            // A newly added Rigidbody2D is dynamic with gravity scale 1, so the ladybug is also
            // under gravity from this point on.
            if (ladybugRb != null)
            {
                Debug.Log("成功添加Rigidbody2D组件，重新应用物理效果");
                // 冲击方向：从BigRain指向ladybug
                Vector2 impactDirection = (ladybugObject.transform.position - transform.position).normalized;
                float impactForce = 15f; // 冲击力（保持一致）
                ladybugRb.AddForce(impactDirection * impactForce, ForceMode2D.Impulse);
                Debug.Log($"重新施加物理效果: 力={impactDirection * impactForce}");
            }
        }
        
        // 2. 增强摄像机震动效果
        Debug.Log("开始摄像机震动效果...");
        // 自身在帧末销毁，震动协程放在临时协程运行器上，才能跑完并把摄像机复位
        new GameObject("TempCoroutineRunner").AddComponent<TempCoroutineRunner>().StartCoroutine(CameraShake(0.1f, 0.1f));
        
        // 3. 激活bigRainContactLadybugp对象（使用更安全的协程方式）
        if (bigRainContactLadybugp != null)
        {
            // The flash coroutine cannot run on this component, which is destroyed at frame end,
            // so it is hosted on GameManager when possible and otherwise on a new runner object.
            Debug.Log("激活bigRainContactLadybugp对象");
            // 尝试在GameManager上启动协程（找不到时使用临时协程运行器）
            GameObject gameManager = GameObject.Find("GameManager");
            if (gameManager != null)
            {
                // GetComponent<MonoBehaviour> returns whichever MonoBehaviour it finds first on
                // GameManager; any of them can host the coroutine.
                MonoBehaviour gmMonoBehaviour = gameManager.GetComponent<MonoBehaviour>();
                if (gmMonoBehaviour != null)
                {
                    gmMonoBehaviour.StartCoroutine(ShowBigRainContactLadybugpStatic(bigRainContactLadybugp));
                }
                else
                {
                    // 如果GameManager没有MonoBehaviour，使用临时协程运行器
                    CreateTemporaryCoroutineRunner();
                }
            }
            else
            {
                // 如果找不到GameManager，使用临时协程运行器
                CreateTemporaryCoroutineRunner();
            }
        }
        else
        {
            Debug.LogWarning("bigRainContactLadybugp对象为空，无法激活");
        }
        
        // 4. 激活gv text UI组件
        if (gvText != null)
        {
            // A ladybug hit shows the gv text, just as leaving the view does; the rain4 path does
            // not.
            gvText.gameObject.SetActive(true);
            Debug.Log("gvText已激活");
        }
        else
        {
            Debug.LogWarning("gvText为空，无法显示UI");
        }
        
        // 5. 销毁自身
        Debug.Log("=== BigRain与ladybug碰撞处理完成，准备销毁BigRain ===");
        DestroyBigRain();
    }
    
    /// <summary>
    /// 摄像机震动效果
    /// </summary>
    IEnumerator CameraShake(float duration, float magnitude)
    {
        // Fetches Camera.main locally because the coroutine runs on another host after this
        // component is gone; this local hides the mainCamera field.
        Camera mainCamera = Camera.main;
        if (mainCamera == null)
        {
            yield break;
        }
        
        // Captured once and written back after the loop, so any other camera movement during the
        // shake is overwritten.
        Vector3 originalPosition = mainCamera.transform.position;
        float elapsed = 0.0f;
        
        while (elapsed < duration)
        {
            // Each frame gets a new random offset of up to magnitude on x and y rather than adding
            // to the last one; 0.1 s at 60 fps is about six frames of shake.
            float x = Random.Range(-1f, 1f) * magnitude;
            float y = Random.Range(-1f, 1f) * magnitude;
            
            mainCamera.transform.position = new Vector3(originalPosition.x + x, originalPosition.y + y, originalPosition.z);
            
            elapsed += Time.deltaTime;
            yield return null;
        }
        
        mainCamera.transform.position = originalPosition;
    }
    
    /// <summary>
    /// 创建临时协程运行器
    /// 解决场景中缺少MonoBehaviour对象的问题
    /// </summary>
    void CreateTemporaryCoroutineRunner()
    {
        // A new runner object is made per call and is separate from this drop, so the coroutine
        // keeps running after the drop is destroyed.
        GameObject tempRunner = new GameObject("TempCoroutineRunner");
        TempCoroutineRunner runner = tempRunner.AddComponent<TempCoroutineRunner>();
        runner.StartCoroutine(ShowBigRainContactLadybugpStatic(bigRainContactLadybugp));
    }
    
    /// <summary>
    /// 静态协程方法，避免MonoBehaviour问题
    /// </summary>
    private static IEnumerator ShowBigRainContactLadybugpStatic(GameObject targetObject)
    {
        // Static and given the object as a parameter, so the coroutine holds no reference to this
        // controller and does not need it to survive.
        if (targetObject == null)
        {
            yield break;
        }
        
        targetObject.SetActive(true);
        Debug.Log("bigRainContactLadybugp已激活");
        
        // WaitForSeconds counts scaled time, so with a time scale of zero the effect stays
        // visible.
        yield return new WaitForSeconds(1.5f);
        
        // 再次检查，确保对象仍然存在
        if (targetObject != null)
        {
            // Unity's overloaded equality treats a destroyed object as null, so an effect object
            // destroyed during the wait is skipped rather than touched.
            targetObject.SetActive(false);
            Debug.Log("bigRainContactLadybugp已隐藏");
        }
    }
    
    IEnumerator ShowBigRainContactLadybugp()
    {
        bigRainContactLadybugp.SetActive(true);
        Debug.Log("bigRainContactLadybugp已激活");
        
        yield return new WaitForSeconds(1.5f);
        
        // 再次检查，确保对象仍然存在
        if (bigRainContactLadybugp != null)
        {
            bigRainContactLadybugp.SetActive(false);
            Debug.Log("bigRainContactLadybugp已隐藏");
        }
    }
    
    /// <summary>
    /// 获取当前缩放比例（相对于初始缩放）
    /// </summary>
    public float GetCurrentScaleRatio()
    {
        // Example: a drop that started at 0.8 and is now at 0.4 returns 0.5; before the first
        // Update, currentScale still holds the Awake scale and the result is 1. An initialScale of
        // 0 makes the float division give infinity or NaN.
        return currentScale.x / initialScale;
    }
    
    /// <summary>
    /// 设置大雨滴参数
    /// </summary>
    public void SetParameters(float gravity, float scaleReductionRate, float minScale)
    {
        this.gravity = gravity;
        this.scaleReductionRate = scaleReductionRate;
        this.minScale = minScale;
        
        // If this is called before Awake, rb is still null and only the fields change; Awake then
        // applies the new gravity when it runs.
        if (rb != null)
        {
            rb.gravityScale = gravity;
        }
        
        // 重置下落时间和缩放
        ResetBigRain();
    }
    
    /// <summary>
    /// 重置Big Rain状态
    /// 包括物理状态、缩放和激活状态
    /// </summary>
    public void ResetBigRain()
    {
        // Rebases on the current transform scale, so a drop that had shrunk to 0.6 resumes
        // shrinking from 0.6, not from its first size.
        fallTime = 0f;
        currentScale = transform.localScale;
        initialScale = currentScale.x;
        
        if (rb != null)
        {
            rb.velocity = Vector2.zero;
            rb.angularVelocity = 0f; // 重置角速度
        }
        
        // 确保对象处于激活状态
        gameObject.SetActive(true);
        
        Debug.Log("BigRain状态已重置");
    }
}
