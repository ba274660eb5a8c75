/*
 * Lets the player drag a drop with the mouse: on press it saves the gravity scale, then zeroes
 * gravity and velocity, and on release it restores the saved value. On each drag frame it raycasts
 * the UI at the drop's screen position and, matching targets by tag or name, asks LevelChange for
 * the intro or the level menu, each at most once. Separately, any 2D trigger contact with an
 * object whose lowercased name or tag matches the identifier calls ChangeToLevel1. RainCreater
 * sets the identifier right after adding this component.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// 雨滴拖拽器 - 允许玩家拖拽雨滴使其接触到game-start图标
/// </summary>
public class RainDropDragger : MonoBehaviour
{
    /// <summary>
    /// Matched as a substring; OnMouseDrag compares names case-sensitively, while OnTriggerEnter2D
    /// lowercases both sides.
    /// </summary>
    private string startButtonIdentifier = "startbutton"; // 开始按钮标识符
    
    private bool isDragging = false;

    private Vector3 offset;

    private Camera mainCamera;
    private Rigidbody2D rb;
    private bool originalGravityState;
    /// <summary>
    /// Saved in Start and again on each press, so release restores the value that was in effect
    /// when the drag began.
    /// </summary>
    private float originalGravityScale;
    
    /// <summary>
    /// Both flags are never reset, so each scene change is requested at most once for the lifetime
    /// of this component.
    /// </summary>
    private bool hasTriggeredLevelMenu = false;
    private bool hasTriggeredStart = false;
    
    void Start()
    {
        mainCamera = Camera.main;
        rb = GetComponent<Rigidbody2D>();
        if (rb != null)
        {
            originalGravityScale = rb.gravityScale;
        }
    }
    
    /// <summary>
    /// 设置开始按钮的标识符
    /// </summary>
    /// <param name="identifier">开始按钮的名称或标签</param>
    public void SetStartButtonIdentifier(string identifier)
    {
        startButtonIdentifier = identifier;
    }
    
    void OnMouseDown()
    {
        if (mainCamera == null) return;
        
        isDragging = true;
        
        // 计算雨滴与鼠标位置的偏移
        Vector3 mousePosition = mainCamera.ScreenToWorldPoint(Input.mousePosition);
        mousePosition.z = 0;
        // The offset keeps the grabbed point under the cursor instead of snapping the centre to
        // it, and zeroing z keeps the drop on the z = 0 plane.
        offset = transform.position - mousePosition;
        
        // 拖拽时停止下落
        if (rb != null)
        {
            originalGravityScale = rb.gravityScale;
            rb.gravityScale = 0;
            // Velocity is cleared so the drop does not drift with the speed it had before the
            // grab.
            rb.velocity = Vector2.zero;
        }
    }
    
    void OnMouseDrag()
    {
        if (!isDragging || mainCamera == null) return;
        
        Vector3 mousePosition = mainCamera.ScreenToWorldPoint(Input.mousePosition);
        mousePosition.z = 0;
        
        // 移动雨滴到鼠标位置（保持偏移）
        transform.position = mousePosition + offset;
        
        // 检查是否碰到了开始按钮或LevelMenu
        UnityEngine.EventSystems.PointerEventData pointerEventData = new UnityEngine.EventSystems.PointerEventData(UnityEngine.EventSystems.EventSystem.current);
        // Uses Camera.main here, while the other conversions use the cached mainCamera.
        pointerEventData.position = UnityEngine.Camera.main.WorldToScreenPoint(transform.position);
        
        List<UnityEngine.EventSystems.RaycastResult> results = new List<UnityEngine.EventSystems.RaycastResult>();
        // EventSystem.RaycastAll queries the registered raycasters, such as UI graphics, not 2D
        // physics colliders; physics contacts arrive through OnTriggerEnter2D instead.
        UnityEngine.EventSystems.EventSystem.current.RaycastAll(pointerEventData, results);
        
        foreach (UnityEngine.EventSystems.RaycastResult result in results)
        {
            if (result.gameObject != null)
            {
                // 检查是否拖拽到了开始按钮
                if (result.gameObject.CompareTag("StartButton") || result.gameObject.name.Contains(startButtonIdentifier))
                {
                    // 如果有LevelChange组件，切换到Intro场景
                    if (!hasTriggeredStart)
                    {
                        // The flag is set before the lookup, so a missing LevelChange still counts
                        // as triggered and is not searched for again.
                        hasTriggeredStart = true;
                        LevelChange levelChange = FindObjectOfType<LevelChange>();
                        if (levelChange != null)
                        {
                            levelChange.ChangeToIntroScene();
                        }
                    }
                }
                
                // 检查是否拖拽到了LevelMenu相关元素
                if (result.gameObject.CompareTag("LevelMenu") || result.gameObject.name.ToLower().Contains("levelmenu"))
                {
                    // 如果有LevelChange组件，切换到LevelMenu场景
                    if (!hasTriggeredLevelMenu)
                    {
                        // This check is independent of the start-button check, so one result
                        // matching both can request both scene changes.
                        hasTriggeredLevelMenu = true;
                        LevelChange levelChange = FindObjectOfType<LevelChange>();
                        if (levelChange != null)
                        {
                            levelChange.ChangeToLevelMenu();
                        }
                    }
                }
            }
        }
    }
    
    void OnMouseUp()
    {
        if (!isDragging) return;
        
        isDragging = false;
        
        // 恢复重力
        if (rb != null)
        {
            // isDragging guards this, so a mouse-up without a matching press leaves gravity
            // untouched.
            rb.gravityScale = originalGravityScale;
        }
    }
    
    void OnTriggerEnter2D(Collider2D other)
    {
        // 检查是否碰到了开始按钮
        Debug.Log($"[调试] OnTriggerEnter2D 触发，other: {other.gameObject.name}, tag: {other.gameObject.tag}");
        
        // 检查名称或标签（统一转换为小写进行比较）
        bool isStartButton = false;
        
        // 检查名称是否包含开始按钮标识符
        if (other.gameObject.name.ToLower().Contains(startButtonIdentifier.ToLower()))
        {
            isStartButton = true;
        }
        
        // 检查标签是否为"StartButton"或包含"startbutton"
        if (other.gameObject.tag.ToLower() == "startbutton" || other.gameObject.tag.ToLower().Contains(startButtonIdentifier.ToLower()))
        {
            // Lowercasing the tag means the "StartButton" tag passes the first comparison.
            isStartButton = true;
        }
        
        if (isStartButton)
        {
            LevelChange levelChange = FindObjectOfType<LevelChange>();
            if (levelChange != null)
            {
                Debug.Log($"雨滴接触到开始按钮 '{other.gameObject.name}'，切换到Level1");
                // Unlike the drag path there is no latch here, so every new trigger entry calls
                // ChangeToLevel1 again.
                levelChange.ChangeToLevel1();
            }
            else
            {
                Debug.LogWarning("未找到 LevelChange 组件");
            }
        }
    }
}
