using UnityEngine;

/// <summary>
/// 临时协程运行器，用于在还原时跟随水滴一起消失
/// </summary>
public class TempCoroutineRunner : MonoBehaviour
{
    void Start()
    {
        // 2秒后自动销毁，确保协程能够执行
        Destroy(gameObject, 2f);
    }
}
