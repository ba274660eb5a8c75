/*
 * Checks that each menu button method delays its scene load to the end of the frame. Right after
 * the click the active scene is still menu, and after one Engine.Step it is the target. The button
 * object is then gone because the load destroyed it. Each pass reloads menu, so every button
 * starts from the same scene.
 */
using System;
using UnityEngine;
using Xunit;

// 引擎替身是静态状态：测试不能并行
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class NavigationTests
{
    [Fact]
    public void SceneButtonsLoadTheirScenesAtTheEndOfTheFrame()
    {
        (Action<GameObject> click, string scene)[] buttons =
        {
            (button => button.AddComponent<StartButtonHandler>().startGame(), "SampleScene"),
            (button => button.AddComponent<LevelChange>().ChangeToLevel1(), "SampleScene"),
            (button => button.AddComponent<LevelChange>().ChangeToLevel2(), "Level2"),
            (button => button.AddComponent<LevelChange>().ChangeToLevel3(), "Level3"),
            (button => button.AddComponent<LevelChange>().ChangeToLevelMenu(), "levelscene"),
            (button => button.AddComponent<LevelChange>().ChangeToStartScene(), "startScene"),
            (button => button.AddComponent<LevelChange>().ChangeToIntroScene(), "Intro"),
            (button => button.AddComponent<backToStartScene>().startScene(), "startScene"),
        };
        foreach ((Action<GameObject> click, string scene) in buttons)
        {
            SceneHost.Load("menu");
            GameObject button = new GameObject("button");
            click(button);
            Assert.Equal("menu", SceneHost.ActiveScene);
            Engine.Step(SceneHost.Frame);
            Assert.Equal(scene, SceneHost.ActiveScene);
            // Destroyed objects compare equal to null through Unity's overloaded ==.
            Assert.True(button == null);
        }
    }
}
