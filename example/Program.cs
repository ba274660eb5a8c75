/*
 * Plays the first level by script and reports where play ends: the loop stops after 600 frames, or
 * sooner once SampleScene is no longer active.
 */
using System;
using UnityEngine;

// 加载 SampleScene，用鼠标把 rain1 依次拖进 rain2、rain3、rain4，再把 rain4 拖向 ladybugp
UnifiedRainController rains = SceneHost.BuildSampleScene();
SceneHost.DragInto(rains.rain1, rains.rain2);
SceneHost.DragInto(rains.rain2, rains.rain3);
SceneHost.DragInto(rains.rain3, rains.rain4);
SceneHost.DragInto(rains.rain4, GameObject.Find("ladybugp"));
for (int frame = 0; frame < 600 && SceneHost.ActiveScene == "SampleScene"; frame++)
{
    Engine.Step(SceneHost.Frame);
}
Console.WriteLine("当前活动场景: " + SceneHost.ActiveScene);
