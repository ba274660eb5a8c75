/*
 * Keeps a time-stamped list of world positions and redraws a LineRenderer on the given GameObject
 * as a fading, tapering line. AddPoint appends a position only when it is more than 0.05 units
 * from the last one, trims the list to 50 points younger than 2 s, and recomputes each point's
 * alpha. It then rebuilds the positions, colour gradient and width curve; UpdateTrail does the
 * same ageing and redraw without adding a point. Index 0 is the oldest point and forms the tail,
 * and the last index is the newest point and forms the head.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
/// <summary>
/// 轨迹渲染器类，用于水滴轨迹的渲染和管理
/// </summary>
public class TrailRenderer
{
    private LineRenderer lineRenderer;       // Unity轨迹渲染器组件
    private const float MIN_POINT_DISTANCE = 0.05f; // 最小点距离常量
    private const int MAX_POINTS = 50;     // 最大轨迹点数量
    /// <summary>
    /// Age is measured with Time.time, so points stop ageing while timeScale is 0.
    /// </summary>
    private const float TRAIL_LIFETIME = 2f; // 轨迹点的生命周期（秒）
    /// <summary>
    /// Used as an exponent: at the 2 s limit alpha is e^-1.5 ≈ 0.22, so a point disappears from
    /// about 0.22 rather than fading to zero.
    /// </summary>
    private const float FADE_SPEED = 1.5f;  // 轨迹消失速度
    private List<TrailPoint> pathPoints = new List<TrailPoint>(); // 使用带时间戳的轨迹点
    /// <summary>
    /// The gradient rebuild interpolates between these two colours; once two or more points exist,
    /// that rebuild replaces the start and end colours.
    /// </summary>
    private Color headColor = new Color(0.4f, 0.7f, 1f);  // 头部颜色（天蓝色）
    private Color tailColor = new Color(0.2f, 0.5f, 0.9f); // 尾部颜色（亮蓝）
    
    // 轨迹点结构，包含位置、时间戳和透明度
    private struct TrailPoint {
        public Vector3 position;
        public float timestamp;
        /// <summary>
        /// Starts at 1 and is recomputed from the point's age in UpdateTrailPoints.
        /// </summary>
        public float alpha;
        
        public TrailPoint(Vector3 pos, float time) {
            position = pos;
            timestamp = time;
            alpha = 1f; // 初始透明度为1
        }
    }
    
    /// <summary>
    /// 构造函数，初始化轨迹渲染器
    /// </summary>
    /// <param name="gameObject">挂载轨迹渲染器的游戏对象</param>
    /// <param name="enabled">轨迹渲染器是否初始启用</param>
    public TrailRenderer(GameObject gameObject, bool enabled = true)
    {
        lineRenderer = gameObject.GetComponent<LineRenderer>();
        if (lineRenderer == null) {
            lineRenderer = gameObject.AddComponent<LineRenderer>();
            Debug.Log($"为{gameObject.name}创建新的LineRenderer组件");
        }
        
        // 配置轨迹渲染器
        SetupWaterDropletTrail();
        // The enabled flag is applied after styling, and the point list starts empty.
        lineRenderer.enabled = enabled;
        pathPoints = new List<TrailPoint>();
    }
    
    /// <summary>
    /// 配置水滴轨迹的视觉效果
    /// </summary>
    private void SetupWaterDropletTrail() {
        // 查找内置着色器，优先使用Legacy Shaders/Particles/Alpha Blended Premultiply
        Shader standardShader = Shader.Find("Legacy Shaders/Particles/Alpha Blended Premultiply");
        Material trailMaterial;
        
        // Shader.Find returns null when a shader is missing or not included in the build, hence
        // the chain of fallbacks.
        if (standardShader != null) {
            trailMaterial = new Material(standardShader);
        } else {
            // 备用方案：使用简单的Legacy着色器
            standardShader = Shader.Find("Sprites/Default");
            if (standardShader != null) {
                trailMaterial = new Material(standardShader);
            } else {
                // 最简备用方案
                trailMaterial = new Material(Shader.Find("Transparent/Diffuse"));
            }
            Debug.LogWarning("未找到首选着色器，使用备用着色器，透明效果可能不理想");
        }
        
        lineRenderer.material = trailMaterial;
        
        // 材质属性优化
        lineRenderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
        lineRenderer.receiveShadows = false;
        // Sorting order 1 draws the line above renderers with order 0 in the same sorting layer.
        lineRenderer.sortingOrder = 1; // 确保轨迹在背景之上
        
        // 颜色设置：渐变从水滴颜色到透明
        lineRenderer.startColor = new Color(0.4f, 0.7f, 1f, 0.8f); // 水滴蓝色
        // These fixed colours and the widths below apply only until UpdateTrailGradient assigns
        // colorGradient and widthCurve.
        lineRenderer.endColor = new Color(0.2f, 0.5f, 0.9f, 0.2f);   // 更蓝的透明尾巴
        
        // 宽度设置：类似水滴或流星的细长圆润轨迹
        // 提高初始宽度和轨迹长度，使效果更明显
        lineRenderer.startWidth = 0.25f;
        lineRenderer.endWidth = 0.08f;   // 更细的尾部，增强渐变效果
        
        // 线条推荐设置
        lineRenderer.useWorldSpace = true; // 使用世界空间坐标
        lineRenderer.numCapVertices = 5;  // 线头圆角顶点数
        lineRenderer.numCornerVertices = 5; // 线转角圆角顶点数
    }
    
    /// <summary>
    /// 从另一个轨迹渲染器复制属性
    /// </summary>
    /// <param name="source">源轨迹渲染器</param>
    public void CopyPropertiesFrom(TrailRenderer source) {
            if (source == null || source.lineRenderer == null) {
                Debug.LogWarning("源轨迹渲染器或其LineRenderer为空，无法复制属性");
                return;
            }
            
            try {
                // 确保目标LineRenderer不为空
                if (lineRenderer != null) {
                    // The source's private fields are accessible because both objects are of this
                    // class.
                    lineRenderer.material = source.lineRenderer.material;
                    lineRenderer.startColor = source.lineRenderer.startColor;
                    lineRenderer.endColor = source.lineRenderer.endColor;
                    headColor = source.headColor;
                    tailColor = source.tailColor;
                    lineRenderer.startWidth = source.lineRenderer.startWidth;
                    lineRenderer.endWidth = source.lineRenderer.endWidth;
                    lineRenderer.numCapVertices = source.lineRenderer.numCapVertices;
                    lineRenderer.numCornerVertices = source.lineRenderer.numCornerVertices;
                    // The renderer is enabled whatever the source's state, and ClearTrail below
                    // empties the points, so TransferFrom must copy points after this call.
                    lineRenderer.enabled = true;
                } else {
                    Debug.LogError("目标LineRenderer为空，无法复制属性");
                }
                
                // 清除已有轨迹点
                ClearTrail();
            } catch (System.Exception e) {
                Debug.LogError($"复制轨迹渲染器属性时发生错误: {e.Message}");
            }
        }
    
    /// <summary>
    /// 添加轨迹点
    /// </summary>
    /// <param name="position">轨迹点位置</param>
    public void AddPoint(Vector3 position) {
        // One Time.time value both stamps the new point and ages the rest, so a new point has age
        // 0 and alpha 1. For example, a position 0.03 from the last point is not added, but ageing
        // and redraw still run.
        float currentTime = Time.time;
        
        // 仅当移动距离足够大时添加新点，使用更大的阈值确保轨迹点足够明显
        if (pathPoints.Count == 0 || Vector3.Distance(position, pathPoints.Last().position) > MIN_POINT_DISTANCE) {
            // 添加带时间戳的新轨迹点
            pathPoints.Add(new TrailPoint(position, currentTime));
            
            // 限制最大点数
            if (pathPoints.Count > MAX_POINTS) {
                // The oldest point is dropped, so at most 50 points remain.
                pathPoints.RemoveAt(0);
            }
        }
        
        // 更新所有点的透明度和过期状态
        UpdateTrailPoints(currentTime);
        
        // 更新Unity渲染器
        UpdateRenderer();
    }
    
    /// <summary>
    /// 更新轨迹点状态（移除过期点并更新透明度）
    /// </summary>
    /// <param name="currentTime">当前时间</param>
    private void UpdateTrailPoints(float currentTime)
    {
        for (int i = pathPoints.Count - 1; i >= 0; i--) {
            float age = currentTime - pathPoints[i].timestamp;
            
            // 移除过期点
            if (age > TRAIL_LIFETIME) {
                // A point exactly 2 s old is kept, with alpha e^-1.5; only older points are
                // removed.
                pathPoints.RemoveAt(i);
            } else {
                // 更新透明度（指数衰减）
                TrailPoint updatedPoint = pathPoints[i];
                float progress = age / TRAIL_LIFETIME;
                // Example: a point 1 s old has progress 0.5 and alpha e^-0.75 ≈ 0.47.
                updatedPoint.alpha = Mathf.Exp(-FADE_SPEED * progress);
                // TrailPoint is a struct and the list indexer returns a copy, so the changed copy
                // has to be written back.
                pathPoints[i] = updatedPoint;
            }
        }
    }
    
    /// <summary>
    /// 更新LineRenderer渲染
    /// </summary>
    private void UpdateRenderer() {
        if (lineRenderer == null) {
            Debug.LogError("LineRenderer为空，无法渲染轨迹");
            return;
        }
        
        // An empty list sets zero positions, which clears the drawn line.
        if (pathPoints == null || pathPoints.Count == 0) {
            lineRenderer.positionCount = 0;
            return;
        }
        
        try {
            lineRenderer.positionCount = pathPoints.Count;
            // Positions are passed oldest first; with useWorldSpace on, they are world
            // coordinates.
            Vector3[] positions = pathPoints.Select(p => p.position).ToArray();
            lineRenderer.SetPositions(positions);
            
            // 动态更新渐变效果（增强尾巴消失效果）
            UpdateTrailGradient();
        } catch (System.Exception e) {
            Debug.LogError($"更新轨迹渲染器时发生错误: {e.Message}");
        }
    }
    
    /// <summary>
    /// 根据当前轨迹点动态更新渐变颜色
    /// </summary>
    private void UpdateTrailGradient()
    {
        // With fewer than two points, the divisions by gradientSteps - 1 and Count - 1 would be by
        // zero, so the previous gradient and widths stay in place.
        if (pathPoints.Count < 2) return;
        
        // 根据轨迹长度调整渐变控制点数量
        int gradientSteps = Mathf.Min(8, pathPoints.Count);
        // Unity gradients accept at most eight colour and alpha keys, so at most 8 keys are
        // sampled along the list.
        Gradient gradient = new Gradient();
        GradientColorKey[] colorKeys = new GradientColorKey[gradientSteps];
        GradientAlphaKey[] alphaKeys = new GradientAlphaKey[gradientSteps];
        
        for (int i = 0; i < gradientSteps; i++) {
            // 计算对应的轨迹点索引
            int pointIndex = (int)((i / (float)(gradientSteps - 1)) * (pathPoints.Count - 1));
            // Example: with 20 points and 8 steps, i = 3 gives t = 3/7 ≈ 0.43 and pointIndex =
            // (int)(0.43 * 19) = 8, so the key at 0.43 uses point 8's alpha.
            float t = i / (float)(gradientSteps - 1);
            
            // 动态插值颜色，从尾部颜色到头部颜色
            Color dynamicColor = Color.Lerp(
                tailColor,   // 尾部颜色
                headColor,   // 头部颜色
                t
            );
            
            colorKeys[i] = new GradientColorKey(dynamicColor, t);
            
            // 根据轨迹点透明度和时间位置计算最终透明度，并加强渐变效果
            float baseAlpha = Mathf.Lerp(0.1f, 0.8f, t);
            // 使用轨迹点自身的透明度进一步增强效果
            float finalAlpha = pathPoints[pointIndex].alpha * baseAlpha;
            // Base alpha runs from 0.1 at the tail to 0.8 at the head and is multiplied by the
            // point's fade; a fresh head point gives 0.8.
            alphaKeys[i] = new GradientAlphaKey(finalAlpha, t);
        }
        
        gradient.SetKeys(colorKeys, alphaKeys);
        lineRenderer.colorGradient = gradient;
        
        // 应用宽度动态变化
        AnimationCurve widthCurve = new AnimationCurve();
        // 调整轨迹宽度，使尾部更细，头部更粗
        for (int i = 0; i < pathPoints.Count; i++) {
            float t = i / (float)(pathPoints.Count - 1);
            // 调整宽度范围，使渐变更明显
            float baseWidth = Mathf.Lerp(0.06f, 0.2f, t);
            // 结合轨迹点透明度，让宽度也随时间减小
            float finalWidth = baseWidth * pathPoints[i].alpha;
            // One key per point: width runs from 0.06 at the tail to 0.2 at the head, times alpha;
            // a tail point near 2 s old gives about 0.06 * 0.22 ≈ 0.013.
            widthCurve.AddKey(t, finalWidth);
        }
        // Assigning widthCurve replaces the startWidth and endWidth set during setup.
        lineRenderer.widthCurve = widthCurve;
    }
    
    /// <summary>
    /// 清除轨迹
    /// </summary>
    public void ClearTrail() {
        pathPoints.Clear();
        if (lineRenderer != null) {
            // The renderer's enabled state is left unchanged, so a later AddPoint draws again at
            // once.
            lineRenderer.positionCount = 0;
        }
    }
    
    /// <summary>
    /// 更新轨迹（移除过期点并更新渲染）
    /// </summary>
    public void UpdateTrail() {
        // 只有在有轨迹点时才更新
        if (pathPoints.Count > 0) {
            // 更新轨迹点状态
            UpdateTrailPoints(Time.time);
            // 更新渲染
            UpdateRenderer();
        }
    }
    
    /// <summary>
    /// 设置轨迹可见性
    /// </summary>
    /// <param name="visible">是否可见</param>
    public void SetVisible(bool visible) {
        if (lineRenderer != null) {
            // Toggles drawing only; points keep being added and aged while the line is hidden.
            lineRenderer.enabled = visible;
        }
    }
    
    /// <summary>
    /// 设置轨迹颜色
    /// </summary>
    /// <param name="color">新的轨迹颜色</param>
    public void SetColor(Color color) {
        if (lineRenderer != null) {
            lineRenderer.startColor = new Color(color.r, color.g, color.b, lineRenderer.startColor.a);
            lineRenderer.endColor = new Color(color.r, color.g, color.b, lineRenderer.endColor.a);
            // The existing alpha of the start and end colours is kept. With head and tail equal,
            // later gradient rebuilds use one colour, while alpha still varies along the line.
            headColor = tailColor = color; // 渐变每次更新都用这个颜色
        }
    }
    
    /// <summary>
    /// 从另一个轨迹渲染器转移轨迹数据
    /// </summary>
    /// <param name="source">源轨迹渲染器</param>
    public void TransferFrom(TrailRenderer source) {
            if (source == null) {
                Debug.LogWarning("源轨迹渲染器为空，无法转移轨迹");
                return;
            }
            
            // Styling is copied first because it clears the points; the list copy then holds
            // independent struct values whose original timestamps keep them fading from their real
            // age.
            CopyPropertiesFrom(source);
            if (source.pathPoints != null) {
                pathPoints = new List<TrailPoint>(source.pathPoints);
            }
            // Redraws at once with the copied points instead of waiting for the next AddPoint or
            // UpdateTrail.
            UpdateRenderer();
            Debug.Log("轨迹数据已转移");
        }
    
    /// <summary>
    /// 获取LineRenderer组件
    /// </summary>
    /// <returns>Unity LineRenderer组件</returns>
    public LineRenderer GetLineRenderer() {
        // Returns the live component; colours and widths set on it directly are replaced by the
        // next gradient rebuild.
        return lineRenderer;
    }
    
    /// <summary>
    /// 获取当前轨迹点列表
    /// </summary>
    /// <returns>轨迹点列表</returns>
    public List<Vector3> GetTrailPoints() {
        if (pathPoints == null || pathPoints.Count == 0) {
            return new List<Vector3>();
        }
        
        // Returns a new list on each call, oldest first, so editing it does not change the trail.
        return pathPoints.Select(p => p.position).ToList();
    }
}
