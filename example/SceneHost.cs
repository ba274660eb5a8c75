/*
 * Rebuilds in code the objects a scene would hold, then drives the mouse and the frames through
 * the engine's shared clock, input and object list. Load must come first in BuildSampleScene:
 * objects made before it belong to the old scene and are destroyed at the end of Load's frame.
 */
using System;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// 宿主一侧（示例与测试共用）：在代码里搭出场景本该有的物体，移动鼠标并运行帧
/// </summary>
public static class SceneHost
{
    public const float Frame = 1f / 60f;

    /// <summary>
    /// 松开鼠标并加载场景：本帧结束时旧场景的物体全部销毁
    /// </summary>
    public static void Load(string sceneName)
    {
        // Releasing here lets the Step below send OnMouseUp and clear the engine's stored drag
        // target before the old objects are destroyed.
        Input.SetMouseButton(0, false);
        SceneManager.LoadScene(sceneName);
        // The scene switch happens only at the end of a Step, so one frame has to run.
        Engine.Step(Frame);
    }

    public static string ActiveScene => SceneManager.GetActiveScene().name;

    /// <summary>
    /// 按名字找物体，包括隐藏的
    /// </summary>
    public static GameObject Named(string name) => Resources.FindObjectsOfTypeAll<GameObject>().First(obj => obj.name == name);

    public static Camera CreateMainCamera()
    {
        // Camera.main finds the camera by this tag, and both MoveMouse and the mouse messages need
        // it.
        GameObject cameraObject = new GameObject("Main Camera") { tag = "MainCamera" };
        cameraObject.transform.position = new Vector3(0f, 0f, -10f);
        return cameraObject.AddComponent<Camera>();
    }

    /// <summary>
    /// Canvas 和它下面隐藏的 gv 文本
    /// </summary>
    public static GameObject CreateCanvasWithGv()
    {
        GameObject canvas = new GameObject("Canvas");
        canvas.AddComponent<Canvas>();
        GameObject gv = new GameObject("gv");
        gv.transform.parent = canvas.transform;
        gv.AddComponent<TextMeshProUGUI>();
        gv.SetActive(false);
        return gv;
    }

    public static GameObject CreateLadybugp(Vector3 position)
    {
        GameObject ladybugp = new GameObject("ladybugp");
        ladybugp.transform.position = position;
        ladybugp.AddComponent<BoxCollider2D>();
        ladybugp.AddComponent<Animator>();
        return ladybugp;
    }

    /// <summary>
    /// SampleScene（第一关）：主摄像机、Canvas 与 gv、ladybugp，以及在 Awake 中创建 rain1–rain4 的 UnifiedRainController
    /// </summary>
    public static UnifiedRainController BuildSampleScene()
    {
        Load("SampleScene");
        CreateMainCamera();
        CreateCanvasWithGv();
        CreateLadybugp(new Vector3(0f, 3.5f, 0f));
        return new GameObject("RainManager").AddComponent<UnifiedRainController>();
    }

    public static void MoveMouse(Vector3 worldPoint)
    {
        Input.mousePosition = Camera.main.WorldToScreenPoint(worldPoint);
    }

    public static void Run(float seconds)
    {
        // Each pass adds one Frame, so Run(0.5f) steps about 30 frames.
        for (float elapsed = 0f; elapsed < seconds; elapsed += Frame)
        {
            Engine.Step(Frame);
        }
    }

    /// <summary>
    /// 在 drop 上按下鼠标，每帧朝 target 移动一小段，直到 drop 不再跟随鼠标（交出控制或被停用），然后松开
    /// </summary>
    public static void DragInto(GameObject drop, GameObject target)
    {
        // Pressing at the drop's own position lets the press land on a collider at that point.
        Vector3 mouse = drop.transform.position;
        MoveMouse(mouse);
        Input.SetMouseButton(0, true);
        for (int frame = 0; frame < 300; frame++)
        {
            Engine.Step(Frame);
            // This check runs after a Step. On the first pass the drop is still under the mouse,
            // and later passes stop once a script has moved the drop away or hidden it.
            if (!drop.activeInHierarchy || Vector3.Distance(drop.transform.position, mouse) > 0.01f)
            {
                break;
            }
            Vector3 toTarget = target.transform.position - mouse;
            // Each frame moves at most 0.2 units and ends exactly on the target. For example, a
            // target 0.5 units away is reached in steps of 0.2, 0.2 and 0.1.
            mouse = mouse + toTarget.normalized * Math.Min(0.2f, toTarget.magnitude);
            MoveMouse(mouse);
        }
        Input.SetMouseButton(0, false);
        // One more frame lets OnMouseUp be delivered.
        Engine.Step(Frame);
    }
}
