/*
 * Makes sure four rain-drop objects exist, each carrying its own controller component, and can put
 * them back into a fixed starting layout. InitializeRainDrops fills each field in order: the
 * Inspector reference first, then a scene lookup by name, and finally a generated object built by
 * CreateRainDrop and CreateCircleSprite. ResetRainDrops restores the same positions used at
 * creation, resets scale and activity, then clears controller flags through reflection. The
 * controllers are reached only through the four fields, so Reset does nothing until initialization
 * has filled all of them.
 */
using UnityEngine;

/// <summary>
/// 统一的雨滴控制器，负责创建和管理4个雨滴对象
/// </summary>
public class UnifiedRainController : MonoBehaviour
{
    /// <summary>
    /// Can be set in the Inspector; if left empty, InitializeRainDrops fills it with a scene object
    /// named "rain1" or with a newly generated one.
    /// </summary>
    [Tooltip("第一个雨滴对象")]
    public GameObject rain1;

    [Tooltip("第二个雨滴对象")]
    public GameObject rain2;

    [Tooltip("第三个雨滴对象")]
    public GameObject rain3;

    [Tooltip("第四个雨滴对象")]
    public GameObject rain4;

    /// <summary>
    /// When false, nothing is created or found at startup, and the four fields stay as assigned
    /// until InitializeRainDrops is called explicitly.
    /// </summary>
    [Tooltip("是否在启动时自动初始化雨滴")]
    public bool autoInitialize = true;

    /// <summary>
    /// Running in Awake means the objects and controllers exist before any Start method in the
    /// scene runs.
    /// </summary>
    private void Awake()
    {
        if (autoInitialize)
        {
            InitializeRainDrops();
        }
    }

    /// <summary>
    /// 初始化所有雨滴
    /// </summary>
    public void InitializeRainDrops()
    {
        // 确保雨滴1存在并初始化控制器
        if (rain1 == null)
        {
            // GameObject.Find matches only active objects, so an inactive "rain1" in the scene is
            // not found and a duplicate is generated instead.
            rain1 = GameObject.Find("rain1");
            if (rain1 == null)
            {
                Debug.LogWarning("未找到rain1对象，尝试创建新对象");
                // This position is repeated in ResetRainDrops; change both together or a reset
                // will move the drop away from where it was created.
                rain1 = CreateRainDrop("rain1", new Vector3(-4f, 3f, 0f), Color.blue);
            }
        }

        // Initialize runs only on a controller added here; a controller already on the object is
        // kept and is not initialized again.
        if (rain1.GetComponent<Rain1Controller>() == null)
        {
            Rain1Controller controller = rain1.AddComponent<Rain1Controller>();
            controller.Initialize();
        }

        // 确保雨滴2存在并初始化控制器
        if (rain2 == null)
        {
            rain2 = GameObject.Find("rain2");
            if (rain2 == null)
            {
                Debug.LogWarning("未找到rain2对象，尝试创建新对象");
                rain2 = CreateRainDrop("rain2", new Vector3(-1f, 1.5f, 0f), Color.white);
            }
        }

        if (rain2.GetComponent<Rain2Controller>() == null)
        {
            Rain2Controller controller = rain2.AddComponent<Rain2Controller>();
            controller.Initialize();
        }

        // 确保雨滴3存在并初始化控制器
        if (rain3 == null)
        {
            rain3 = GameObject.Find("rain3");
            if (rain3 == null)
            {
                Debug.LogWarning("未找到rain3对象，尝试创建新对象");
                rain3 = CreateRainDrop("rain3", new Vector3(2f, 0f, 0f), Color.white);
            }
        }

        if (rain3.GetComponent<Rain3Controller>() == null)
        {
            Rain3Controller controller = rain3.AddComponent<Rain3Controller>();
            controller.Initialize();
        }

        // 确保雨滴4存在并初始化控制器
        if (rain4 == null)
        {
            rain4 = GameObject.Find("rain4");
            if (rain4 == null)
            {
                Debug.LogWarning("未找到rain4对象，尝试创建新对象");
                rain4 = CreateRainDrop("rain4", new Vector3(3f, 0f, 0f), Color.white);
            }
        }

        if (rain4.GetComponent<Rain4Controller>() == null)
        {
            Rain4Controller controller = rain4.AddComponent<Rain4Controller>();
            controller.Initialize();
        }

        // 激活所有物体
        rain1.SetActive(true);
        rain2.SetActive(true);
        rain3.SetActive(true);
        rain4.SetActive(true);
    }

    /// <summary>
    /// 创建一个雨滴对象
    /// </summary>
    private GameObject CreateRainDrop(string name, Vector3 position, Color color)
    {
        // Builds a drop purely from code: a white circle sprite tinted with the given color, a
        // kinematic body and a circle collider.
        GameObject rainObj = new GameObject(name);
        rainObj.transform.position = position;

        // 添加渲染器
        SpriteRenderer renderer = rainObj.AddComponent<SpriteRenderer>();
        renderer.sprite = CreateCircleSprite();
        renderer.color = color;

        // 添加物理组件
        Rigidbody2D rb = rainObj.AddComponent<Rigidbody2D>();
        // Kinematic with zero gravity, so the body moves only when code sets its position and
        // never falls by itself.
        rb.isKinematic = true;
        rb.gravityScale = 0f;

        // The radius is in local units and scales with the object's localScale, which
        // ResetRainDrops sets back to one.
        CircleCollider2D collider = rainObj.AddComponent<CircleCollider2D>();
        collider.radius = 0.5f;

        return rainObj;
    }

    /// <summary>
    /// 创建圆形精灵
    /// </summary>
    private Sprite CreateCircleSprite()
    {
        // A 32×32 texture gives center (16,16) and radius 15; pixel (16,1) is exactly 15 away and
        // stays white, while corner (0,0) is about 22.6 away and becomes transparent.
        int resolution = 32;
        Texture2D texture = new Texture2D(resolution, resolution);
        Color[] pixels = new Color[resolution * resolution];

        Vector2 center = new Vector2(resolution / 2f, resolution / 2f);
        // Subtracting one keeps the circle one pixel inside the texture edge.
        float radius = resolution / 2f - 1;

        for (int y = 0; y < resolution; y++)
        {
            for (int x = 0; x < resolution; x++)
            {
                float distance = Vector2.Distance(new Vector2(x, y), center);
                if (distance <= radius)
                {
                    pixels[y * resolution + x] = Color.white;
                }
                else
                {
                    pixels[y * resolution + x] = Color.clear;
                }
            }
        }

        // Apply uploads the pixel array to the GPU; without it the sprite would not show the
        // circle.
        texture.SetPixels(pixels);
        texture.Apply();

        // The pivot is at the center, so the object's position is the middle of the circle. With
        // the default 100 pixels per unit, the sprite is 0.32 world units wide.
        return Sprite.Create(texture, new Rect(0, 0, resolution, resolution), new Vector2(0.5f, 0.5f));
    }

    /// <summary>
    /// 重置所有雨滴状态
    /// </summary>
    public void ResetRainDrops()
    {
        // If any field is still null, for example before initialization, nothing is reset and
        // nothing is logged.
        if (rain1 != null && rain2 != null && rain3 != null && rain4 != null)
        {
            // 重置位置
            rain1.transform.position = new Vector3(-4f, 3f, 0f);
            rain2.transform.position = new Vector3(-1f, 1.5f, 0f);
            rain3.transform.position = new Vector3(2f, 0f, 0f);
            rain4.transform.position = new Vector3(3f, 0f, 0f);

            // 重置大小
            rain1.transform.localScale = Vector3.one;
            rain2.transform.localScale = Vector3.one;
            rain3.transform.localScale = Vector3.one;
            rain4.transform.localScale = Vector3.one;

            // 重新激活
            rain1.SetActive(true);
            rain2.SetActive(true);
            rain3.SetActive(true);
            rain4.SetActive(true);

            // 重置控制器状态
            Rain1Controller r1 = rain1.GetComponent<Rain1Controller>();
            // The private flag is looked up by its name string; if that field does not exist under
            // this name, GetField returns null and only this flag reset is skipped.
            if (r1 != null)
            {
                // 重置私有变量
                System.Reflection.FieldInfo field =
                    typeof(Rain1Controller).GetField("isControllingRain2",
                    System.Reflection.BindingFlags.NonPublic | 
                    System.Reflection.BindingFlags.Instance);
                    
                if (field != null)
                {
                    field.SetValue(r1, false);
                }
                
                r1.ResetDragDistance();
            }

            Rain2Controller r2 = rain2.GetComponent<Rain2Controller>();
            if (r2 != null)
            {
                // 重置私有变量
                System.Reflection.FieldInfo field =
                    typeof(Rain2Controller).GetField("hasControl",
                    System.Reflection.BindingFlags.NonPublic | 
                    System.Reflection.BindingFlags.Instance);
                    
                if (field != null)
                {
                    field.SetValue(r2, false);
                }
                
                // The same variable is reused for the second flag lookup on the same controller.
                field = typeof(Rain2Controller).GetField("isControllingRain3",
                    System.Reflection.BindingFlags.NonPublic | 
                    System.Reflection.BindingFlags.Instance);
                    
                if (field != null)
                {
                    field.SetValue(r2, false);
                }
                
                // Called after position, scale and active state have already been reset above.
                r2.UpdateInitialScale();
            }

            Rain3Controller r3 = rain3.GetComponent<Rain3Controller>();
            if (r3 != null)
            {
                // 重置私有变量
                System.Reflection.FieldInfo field =
                    typeof(Rain3Controller).GetField("hasControl",
                    System.Reflection.BindingFlags.NonPublic | 
                    System.Reflection.BindingFlags.Instance);
                    
                if (field != null)
                {
                    field.SetValue(r3, false);
                }
                
                // Public is added to the flags here, so the field is found whether it is declared
                // public or private.
                field = typeof(Rain3Controller).GetField("isControllingRain4",
                    System.Reflection.BindingFlags.NonPublic | 
                    System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public);
                    
                if (field != null)
                {
                    field.SetValue(r3, false);
                }
                
                r3.UpdateInitialScale();
            }

            Rain4Controller r4 = rain4.GetComponent<Rain4Controller>();
            // Only hasControl is cleared on the fourth controller; it has no further controlling
            // flag to reset.
            if (r4 != null)
            {
                // 重置私有变量
                System.Reflection.FieldInfo field =
                    typeof(Rain4Controller).GetField("hasControl",
                    System.Reflection.BindingFlags.NonPublic | 
                    System.Reflection.BindingFlags.Instance);
                    
                if (field != null)
                {
                    field.SetValue(r4, false);
                }
                
                r4.UpdateInitialScale();
            }

            // Logged only when all four objects were present and the reset actually ran.
            Debug.Log("雨滴状态已重置");
        }
    }
}
