/*
 * Spawns drop objects at random x positions along a horizontal line, one per spawnInterval from a
 * coroutine, while fewer than maxRainDrops are live. Every frame, Update hands drops that fell
 * below destroyHeight to a queue for reuse, or destroys them when pooling is off. A drop is either
 * instantiated from rainPrefab (assigned, or loaded from Resources) or built in code with a shared
 * circle sprite, a Rigidbody2D and a CircleCollider2D. Only newly created drops pass through
 * SetupRainDropController; drops taken back from the queue are reused as they are. activeRainDrops
 * is the one list that spawning, cleanup and ClearAllRainDrops share.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// 雨滴生成器 - 类似水果生成器的生成机制
/// 在游戏场景中随机生成雨滴，模拟真实的降雨效果
/// </summary>
public class RainCreater : MonoBehaviour
{
    [Header("生成设置")]
    public GameObject rainPrefab; // 雨滴预制体
    public float spawnInterval = 1.5f; // 生成间隔时间
    public bool autoStart = true; // 是否自动开始生成
    
    [Header("生成位置设置")]
    public float spawnAreaLeft = -8f; // 生成区域左边界
    public float spawnAreaRight = 8f; // 生成区域右边界
    /// <summary>
    /// spawnHeight must lie above destroyHeight, otherwise cleanup, which only tests y &lt;
    /// destroyHeight, returns each drop on the first Update after it spawns.
    /// </summary>
    public float spawnHeight = 6f; // 生成高度
    
    [Header("雨滴设置")]
    public Color rainColor = Color.blue;
    public float rainScale = 1.0f;
    /// <summary>
    /// Counts only the drops in activeRainDrops, so queued drops are not included; with the
    /// defaults, 20 drops at 1.5 s apart take about 30 s to reach the cap if none fall out.
    /// </summary>
    public int maxRainDrops = 20; // 最大雨滴数量限制
    
    [Header("性能优化")]
    [Tooltip("是否使用对象池优化性能")]
    public bool useObjectPool = true; // 是否使用对象池
    
    [Header("交互设置")]
    [Tooltip("是否启用雨滴拖拽功能")]
    public bool enableDragging = true; // 是否启用拖拽功能
    [Tooltip("开始按钮的名称或标签（用于检测碰撞）")]
    public string startButtonIdentifier = "startbutton"; // 开始按钮标识符
    
    [Header("清理设置")]
    public float destroyHeight = -10f; // 销毁雨滴的高度
    
    [Header("事件")]
    public RainDropEvent OnRainDropSpawned = new RainDropEvent();
    public RainDropEvent OnRainDropDestroyed = new RainDropEvent();
    
    private Coroutine spawnCoroutine;
    /// <summary>
    /// Drops currently in the scene; an entry turns null if a drop is destroyed elsewhere, and
    /// cleanup removes such entries.
    /// </summary>
    private List<GameObject> activeRainDrops = new List<GameObject>();
    /// <summary>
    /// Only grows, and it also increments for reused drops, so a pooled drop gets a new name on
    /// every spawn.
    /// </summary>
    private int rainDropCounter = 0;
    
    // 对象池相关
    private Queue<GameObject> rainDropPool = new Queue<GameObject>();
    /// <summary>
    /// Built on the first call to CreateRainDropFromScratch and then shared by every drop made in
    /// code.
    /// </summary>
    private Sprite rainDropSprite; // 手动创建的雨滴共用一个圆形精灵

    /// <summary>
    /// 初始化生成器
    /// </summary>
    void Start()
    {
        // 如果没有预设雨滴预制体，尝试从Resources加载
        if (rainPrefab == null)
        {
            // Resources.Load returns null when no asset named "rain" exists; GetRainDropFromPool
            // then falls back to building drops in code.
            rainPrefab = Resources.Load<GameObject>("rain");
        }
        
        if (autoStart)
        {
            StartSpawning();
        }
    }
    
    /// <summary>
    /// 每帧检查
    /// </summary>
    void Update()
    {
        // 清理落出屏幕的雨滴
        CleanupRainDrops();
    }
    
    /// <summary>
    /// 开始生成雨滴
    /// </summary>
    public void StartSpawning()
    {
        // The guard keeps a second call from starting another coroutine that would double the
        // spawn rate; StopSpawning clears the field so spawning can be restarted.
        if (spawnCoroutine == null)
        {
            spawnCoroutine = StartCoroutine(SpawnRainDrops());
        }
    }
    
    /// <summary>
    /// 停止生成雨滴
    /// </summary>
    public void StopSpawning()
    {
        if (spawnCoroutine != null)
        {
            StopCoroutine(spawnCoroutine);
            spawnCoroutine = null;
        }
    }
    
    /// <summary>
    /// 持续生成雨滴的协程
    /// </summary>
    IEnumerator SpawnRainDrops()
    {
        // The first drop spawns before the first wait, so it appears at once. When the cap is
        // reached a tick is skipped rather than delayed, and spawnInterval is read on every loop,
        // so Inspector changes take effect at the next wait.
        while (true)
        {
            // 检查活跃雨滴数量
            if (activeRainDrops.Count < maxRainDrops)
            {
                SpawnSingleRainDrop();
            }
            
            yield return new WaitForSeconds(spawnInterval);
        }
    }
    
    /// <summary>
    /// 生成单个雨滴
    /// </summary>
    void SpawnSingleRainDrop()
    {
        // 从对象池获取雨滴
        GameObject drop = GetRainDropFromPool();
        rainDropCounter++;
        drop.name = $"RainDrop_{rainDropCounter}";
        
        // 计算在水平范围内的随机生成位置
        float spawnX = Random.Range(spawnAreaLeft, spawnAreaRight);
        Vector3 spawnPosition = new Vector3(spawnX, spawnHeight, 0);
        drop.transform.position = spawnPosition;
        
        // Overrides the prefab's own scale on every spawn.
        drop.transform.localScale = Vector3.one * rainScale;
        
        SpriteRenderer spriteRenderer = drop.GetComponent<SpriteRenderer>();
        if (spriteRenderer != null)
        {
            spriteRenderer.color = rainColor;
        }
        
        // The drop is placed and styled before it is activated; a queued drop stays inactive until
        // this point.
        drop.SetActive(true);
        // Added to the list before the event fires, so listeners already see the drop counted
        // toward maxRainDrops.
        activeRainDrops.Add(drop);
        
        OnRainDropSpawned?.Invoke(drop);
    }
    
    /// <summary>
    /// 从对象池获取雨滴
    /// </summary>
    GameObject GetRainDropFromPool()
    {
        // 如果禁用对象池，直接实例化新雨滴
        if (!useObjectPool)
        {
            // With pooling off, every spawn creates a new object, and each one goes through
            // controller and dragger setup.
            GameObject newDrop;
            // 如果有预制体，实例化预制体
            if (rainPrefab != null)
            {
                newDrop = Instantiate(rainPrefab);
            }
            else
            {
                // 否则手动创建雨滴
                newDrop = CreateRainDropFromScratch();
            }
            
            // 设置雨滴控制器
            SetupRainDropController(newDrop);
            return newDrop;
        }
        
        // 使用对象池
        if (rainDropPool.Count > 0)
        {
            // 从池中获取
            return rainDropPool.Dequeue();
        }
        
        // 池中没有可用雨滴，创建新的
        GameObject newDropFromPool;
        
        // 如果有预制体，实例化预制体
        if (rainPrefab != null)
        {
            // When the queue is empty a new drop is built; it is not enqueued here and enters the
            // queue only when ReturnRainDropToPool takes it back.
            newDropFromPool = Instantiate(rainPrefab);
        }
        else
        {
            // 否则手动创建雨滴
            newDropFromPool = CreateRainDropFromScratch();
        }
        
        // 设置雨滴控制器
        SetupRainDropController(newDropFromPool);
        
        return newDropFromPool;
    }
    
    /// <summary>
    /// 将雨滴返回对象池
    /// </summary>
    void ReturnRainDropToPool(GameObject rainDrop)
    {
        // Destroy is deferred to the end of the frame, so rainDrop is still a live object when the
        // event below fires in either branch.
        if (useObjectPool)
        {
            // 重置雨滴状态
            rainDrop.SetActive(false);
            
            // 将雨滴返回对象池
            rainDropPool.Enqueue(rainDrop);
        }
        else
        {
            // 不使用对象池，直接销毁
            Destroy(rainDrop);
        }
        
        OnRainDropDestroyed?.Invoke(rainDrop);
    }
    
    /// <summary>
    /// 从头创建雨滴
    /// </summary>
    GameObject CreateRainDropFromScratch()
    {
        GameObject drop = new GameObject("RainDrop");
        
        // 添加必要的组件
        SpriteRenderer renderer = drop.AddComponent<SpriteRenderer>();
        if (rainDropSprite == null)
        {
            rainDropSprite = CreateCircleSprite();
        }
        renderer.sprite = rainDropSprite;
        renderer.color = rainColor;
        
        Rigidbody2D rb = drop.AddComponent<Rigidbody2D>();
        // 5% of the project gravity, together with the 0.5 linear drag, gives the slow fall.
        rb.gravityScale = 0.05f; // 慢速下落
        rb.mass = 0.1f;
        rb.drag = 0.5f;
        rb.angularDrag = 1;
        
        // 冻结旋转（但不冻结重力）
        rb.constraints = RigidbodyConstraints2D.FreezeRotation;
        
        // 添加碰撞体
        CircleCollider2D collider = drop.AddComponent<CircleCollider2D>();
        // Radius is in local units, so rainScale, applied through localScale, enlarges it along
        // with the sprite.
        collider.radius = 0.5f;
        
        // 设置雨滴所在的层
        int rainLayer = LayerMask.NameToLayer("rain");
        // NameToLayer returns -1 when no layer is named "rain"; the drop then stays on the default
        // layer.
        if (rainLayer != -1)
        {
            drop.layer = rainLayer;
        }
        
        return drop;
    }
    
    /// <summary>
    /// 设置雨滴控制器和交互组件
    /// </summary>
    void SetupRainDropController(GameObject rainDrop)
    {
        // 添加或更新雨滴控制器
        Rain1Controller controller = rainDrop.GetComponent<Rain1Controller>();
        // An existing component, for example one on the prefab, is reused instead of adding a
        // second one.
        if (controller == null)
        {
            controller = rainDrop.AddComponent<Rain1Controller>();
        }
        
        // 手动调用初始化方法
        try
        {
            // Initialize is called explicitly right after the component is found or added. A
            // thrown exception is only logged, so the drop still gets its dragger and trigger
            // setup.
            controller.Initialize();
        }
        catch (System.Exception e)
        {
            Debug.LogError($"Rain1Controller初始化失败: {e.Message}");
        }
        
        // 添加或更新拖拽功能
        if (enableDragging)
        {
            // A dragger is added only if enableDragging is on when the drop is created. The
            // identifier is set every time, so a dragger that came with the prefab also gets the
            // Inspector value.
            RainDropDragger dragger = rainDrop.GetComponent<RainDropDragger>();
            if (dragger == null)
            {
                dragger = rainDrop.AddComponent<RainDropDragger>();
            }
            
            // 设置开始按钮标识符
            dragger.SetStartButtonIdentifier(startButtonIdentifier);
        }
        
        // 确保碰撞体是触发器（用于碰撞检测）
        CircleCollider2D collider = rainDrop.GetComponent<CircleCollider2D>();
        if (collider != null)
        {
            // As a trigger the collider no longer blocks physically, and RainDropDragger's
            // OnTriggerEnter2D receives the contacts; collider types other than CircleCollider2D
            // on a prefab are left unchanged.
            collider.isTrigger = true;
        }
    }

    /// <summary>
    /// 创建圆形精灵
    /// </summary>
    Sprite CreateCircleSprite()
    {
        // 创建更大的纹理以获得更好的质量
        int size = 64;
        // A 64x64 texture with a 30 px disc leaves a 2 px border. At Sprite.Create's default of
        // 100 pixels per unit, the sprite is 0.64 units wide at scale 1.
        Texture2D texture = new Texture2D(size, size);
        Color[] colors = new Color[size * size];
        
        Vector2 center = new Vector2(size / 2f, size / 2f);
        float radius = size / 2f - 2; // 留一点边距
        
        for (int y = 0; y < size; y++)
        {
            for (int x = 0; x < size; x++)
            {
                float distance = Vector2.Distance(new Vector2(x, y), center);
                if (distance <= radius)
                {
                    // 创建渐变效果，中心更亮，边缘更柔和
                    float normalizedDistance = distance / radius;
                    // Alpha falls from 1 at the centre to 0.7 at the rim; for example, a pixel 15
                    // px out gives 15/30 = 0.5 and alpha 0.85.
                    float alpha = 1f - normalizedDistance * 0.3f; // 边缘稍微透明
                    // The pixels are white, so SpriteRenderer.color tints the sprite fully to
                    // rainColor.
                    colors[y * size + x] = new Color(1f, 1f, 1f, alpha);
                }
                else
                {
                    colors[y * size + x] = Color.clear;
                }
            }
        }
        
        texture.SetPixels(colors);
        // Apply uploads the SetPixels data to the GPU; without it the sprite would show the
        // texture's initial contents.
        texture.Apply();
        
        // The (0.5, 0.5) pivot centres the sprite on the drop's transform.
        return Sprite.Create(texture, new Rect(0, 0, size, size), new Vector2(0.5f, 0.5f));
    }
    
    /// <summary>
    /// 清理接触地面的雨滴
    /// </summary>
    void CleanupRainDrops()
    {
        // Iterating backwards means RemoveAt never shifts entries that have not been visited yet.
        for (int i = activeRainDrops.Count - 1; i >= 0; i--)
        {
            // Unity's overloaded == treats destroyed objects as null, so those entries are dropped
            // without firing OnRainDropDestroyed.
            if (activeRainDrops[i] == null)
            {
                activeRainDrops.RemoveAt(i);
                continue;
            }
            
            if (activeRainDrops[i].transform.position.y < destroyHeight)
            {
                GameObject dropToRemove = activeRainDrops[i];
                // The drop is removed from the list before it is returned, so the active list and
                // the queue never hold the same drop.
                activeRainDrops.RemoveAt(i);
                ReturnRainDropToPool(dropToRemove);
            }
        }
    }
    
    /// <summary>
    /// 清除所有雨滴
    /// </summary>
    public void ClearAllRainDrops()
    {
        // ReturnRainDropToPool does not touch the list, so the foreach stays valid. The list is
        // cleared afterwards, and a running spawn coroutine keeps adding new drops.
        foreach (GameObject dropToRemove in activeRainDrops)
        {
            if (dropToRemove != null)
            {
                ReturnRainDropToPool(dropToRemove);
            }
        }
        activeRainDrops.Clear();
    }

    /// <summary>
    /// 在编辑器中绘制雨滴生成区域
    /// </summary>
    void OnDrawGizmosSelected()
    {
        // 绘制生成区域
        Gizmos.color = Color.yellow;
        
        Vector3 leftPoint = new Vector3(spawnAreaLeft, spawnHeight, 0);
        Vector3 rightPoint = new Vector3(spawnAreaRight, spawnHeight, 0);
        
        Gizmos.DrawLine(leftPoint, rightPoint);
        
        // 绘制销毁高度
        Gizmos.color = Color.red;
        Vector3 destroyLeft = new Vector3(spawnAreaLeft, destroyHeight, 0);
        Vector3 destroyRight = new Vector3(spawnAreaRight, destroyHeight, 0);
        
        Gizmos.DrawLine(destroyLeft, destroyRight);
        
        // 绘制雨滴影响区域
        Gizmos.color = Color.green;
        // The box spans the spawn range horizontally and runs from destroyHeight to spawnHeight
        // vertically; the defaults give centre (0, -2) and size 16 x 16.
        Gizmos.DrawWireCube(
            new Vector3((spawnAreaLeft + spawnAreaRight) / 2, (spawnHeight + destroyHeight) / 2, 0),
            new Vector3(spawnAreaRight - spawnAreaLeft, spawnHeight - destroyHeight, 0)
        );
    }
    
    /// <summary>
    /// 雨滴事件系统
    /// </summary>
    [System.Serializable]
    public class RainDropEvent : UnityEngine.Events.UnityEvent<GameObject> { }
}
