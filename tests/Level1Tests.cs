/*
 * Drives the first level through the SceneHost and Engine test doubles. It covers drop-to-drop
 * handovers, rain4 striking ladybugp and the scene change that follows, shrinking while dragged,
 * falling, hover, and the trail point buffer. Each test loads or builds its scene first. It then
 * advances time with Engine.Step for single frames or SceneHost.Run for spans, and asserts on
 * objects it still holds.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class Level1Tests
{
    [Fact]
    public void ControlPassesFromRain1ToRain4AndRain4KnocksTheLadybugAway()
    {
        UnifiedRainController rains = SceneHost.BuildSampleScene();
        // The array order is the handover chain: drops[i] is dragged into drops[i + 1], so the
        // loop covers rain1 to rain2, rain2 to rain3 and rain3 to rain4.
        GameObject[] drops = { rains.rain1, rains.rain2, rains.rain3, rains.rain4 };
        for (int i = 0; i < 3; i++)
        {
            // The receiver's scale is captured before the drag because it must grow past this
            // value. The giver is deactivated rather than destroyed, so its activeSelf stays
            // readable.
            float startScale = drops[i + 1].transform.localScale.x;
            SceneHost.DragInto(drops[i], drops[i + 1]);
            Assert.False(drops[i].activeSelf);
            Assert.True(drops[i + 1].transform.localScale.x > startScale);
            LineRenderer trail = drops[i + 1].GetComponent<LineRenderer>();
            Assert.True(trail.enabled && trail.positionCount > 0);
        }

        GameObject ladybugp = GameObject.Find("ladybugp");
        SceneHost.DragInto(rains.rain4, ladybugp);
        Assert.True(SceneHost.Named("gv").activeSelf);
        Animator animator = ladybugp.GetComponent<Animator>();
        Assert.True(animator.GetBool("bugmove") && animator.GetBool("FlyAway"));
        // The scene change is delayed: the scene is still SampleScene after 1.9 s and Level2 after
        // 2.1 s, so the load lands between those two times.
        SceneHost.Run(1.9f);
        Assert.Equal("SampleScene", SceneHost.ActiveScene);
        SceneHost.Run(0.2f);
        Assert.Equal("Level2", SceneHost.ActiveScene);
    }

    /// <summary>
    /// Puts rain4 exactly on a fresh ladybugp at (0, 3, 0) with uniform scale, so only the scale
    /// decides whether the hit counts. It returns the ladybug, not the drop.
    /// </summary>
    private static GameObject Rain4OnLadybugp(float scale)
    {
        GameObject ladybugp = SceneHost.CreateLadybugp(new Vector3(0f, 3f, 0f));
        GameObject rain4 = new GameObject("rain4");
        rain4.transform.position = ladybugp.transform.position;
        rain4.transform.localScale = Vector3.one * scale;
        rain4.AddComponent<Rain4Controller>();
        return ladybugp;
    }

    [Fact]
    public void Rain4BelowThreeQuartersScaleLeavesTheLadybugAlone()
    {
        SceneHost.Load("SampleScene");
        GameObject gv = SceneHost.CreateCanvasWithGv();
        // 0.7 is under the three-quarter threshold the test name states; the theory below uses 1.0
        // for the case that does knock the ladybug away.
        GameObject ladybugp = Rain4OnLadybugp(0.7f);
        SceneHost.Run(2.5f);
        Assert.False(gv.activeSelf);
        Assert.False(ladybugp.GetComponent<Animator>().GetBool("bugmove"));
        Assert.Equal("SampleScene", SceneHost.ActiveScene);
    }

    [Theory]
    [InlineData("Level2", "Level3")]
    [InlineData("Level3", "SuccessScene")]
    [InlineData("startScene", "SampleScene")]
    public void KnockingTheLadybugAwayLoadsTheNextScene(string scene, string nextScene)
    {
        SceneHost.Load(scene);
        Rain4OnLadybugp(1f);
        // 2.1 s covers the same delay the first test measured between 1.9 s and 2.1 s.
        SceneHost.Run(2.1f);
        Assert.Equal(nextScene, SceneHost.ActiveScene);
    }

    [Fact]
    public void DraggedDropShrinksWithDistanceButNotBelowThreeTenths()
    {
        SceneHost.Load("SampleScene");
        SceneHost.CreateMainCamera();
        GameObject rain1 = new GameObject("rain1");
        rain1.AddComponent<Rain1Controller>();
        SceneHost.MoveMouse(Vector3.zero);
        Input.SetMouseButton(0, true);
        Engine.Step(SceneHost.Frame);
        SceneHost.MoveMouse(new Vector3(5f, 0f, 0f));
        Engine.Step(SceneHost.Frame);
        // One 5-unit mouse move takes the scale from 1 to 0.95. The loop then swings between -5
        // and 5, which is 10 units per frame over 12 frames, 120 units in all. That is far more
        // than the 0.65 left above the floor, so the scale ends clamped at 0.3.
        Assert.Equal(0.95f, rain1.transform.localScale.x, 2);
        for (int i = 0; i < 12; i++)
        {
            SceneHost.MoveMouse(new Vector3(i % 2 == 0 ? -5f : 5f, 0f, 0f));
            Engine.Step(SceneHost.Frame);
        }
        Assert.Equal(0.3f, rain1.transform.localScale.x, 4);
    }

    [Fact]
    public void DropWithoutControlFallsAndIsDestroyedBelowMinusTen()
    {
        SceneHost.Load("SampleScene");
        GameObject rain2 = new GameObject("rain2");
        // Starting at y = -9 lets one frame of falling be seen before the drop passes -10. Within
        // one more second it is destroyed, which Unity's overloaded == reports as null.
        rain2.transform.position = new Vector3(0f, -9f, 0f);
        rain2.AddComponent<Rain2Controller>();
        Engine.Step(SceneHost.Frame);
        Assert.True(rain2.transform.position.y < -9f);
        SceneHost.Run(1f);
        Assert.True(rain2 == null);
    }

    [Fact]
    public void HoveringTheControlledDropTogglesIsHovering()
    {
        SceneHost.Load("SampleScene");
        SceneHost.CreateMainCamera();
        GameObject rain1 = new GameObject("rain1");
        Animator animator = rain1.AddComponent<Animator>();
        rain1.AddComponent<Rain1Controller>();
        // The mouse starts 5 units away from the drop, so the first frame sets a non-hovering
        // baseline before the pointer moves onto the drop and off it again.
        SceneHost.MoveMouse(new Vector3(5f, 0f, 0f));
        Engine.Step(SceneHost.Frame);
        Assert.False(animator.GetBool("IsHovering"));
        SceneHost.MoveMouse(rain1.transform.position);
        Engine.Step(SceneHost.Frame);
        Assert.True(animator.GetBool("IsHovering"));
        SceneHost.MoveMouse(new Vector3(5f, 0f, 0f));
        Engine.Step(SceneHost.Frame);
        Assert.False(animator.GetBool("IsHovering"));
    }

    [Fact]
    public void TrailKeepsSpacedRecentPointsAndHandsThemOn()
    {
        SceneHost.Load("SampleScene");
        TrailRenderer trail = new TrailRenderer(new GameObject("a"));
        // A point only 0.04 from the previous one is too close to keep, so the list still holds
        // one point.
        trail.AddPoint(Vector3.zero);
        trail.AddPoint(new Vector3(0.04f, 0f, 0f));
        Assert.Single(trail.GetTrailPoints());
        // Adds x = 0.1 through 6.0. With the point at 0 that makes 61 points; the cap of 50 drops
        // the oldest 11, so the first kept point is 1.1.
        for (int i = 1; i <= 60; i++)
        {
            trail.AddPoint(new Vector3(i * 0.1f, 0f, 0f));
        }
        Assert.Equal(50, trail.GetTrailPoints().Count);
        Assert.Equal(1.1f, trail.GetTrailPoints().First().x, 4);

        TrailRenderer next = new TrailRenderer(new GameObject("b"));
        next.TransferFrom(trail);
        // TransferFrom copies the point list and feeds it into the receiving LineRenderer, which
        // therefore shows 50 positions.
        Assert.Equal(trail.GetTrailPoints(), next.GetTrailPoints());
        Assert.Equal(50, next.GetLineRenderer().positionCount);

        // After 2.1 s every point is older than the trail keeps points, so the next UpdateTrail
        // empties the list.
        SceneHost.Run(2.1f);
        trail.UpdateTrail();
        Assert.Empty(trail.GetTrailPoints());
    }
}
