/*
 * Covers how Level2's lladybug reacts to drops, Level3's bigRain, and how UnifiedRainController
 * sets up and resets the drops. The Level2 tests build a lladybug with RainControllerForLevel2 and
 * spawn a drop at the origin, where the two overlap. The Level3 tests go through the Level3
 * helper, which reloads the scene and stores gv, the contact effect, ladybugp and rain4 in static
 * fields. Each later Level3 call overwrites those fields, so a test reads them only after its
 * latest call. Time advances by Engine.Step frames or SceneHost.Run spans.
 */
using System;
using UnityEngine;
using Xunit;

public class Level2And3Tests
{
    /// <summary>
    /// The lladybug and any new drop both sit at the origin, so an added controller overlaps it on
    /// its first frame. lrcll is a plain object whose visibility the level controller switches.
    /// </summary>
    private static RainControllerForLevel2 Lladybug(string name)
    {
        GameObject lladybug = new GameObject(name);
        lladybug.AddComponent<BoxCollider2D>();
        lladybug.AddComponent<Animator>();
        RainControllerForLevel2 level2 = lladybug.AddComponent<RainControllerForLevel2>();
        level2.lrcll = new GameObject("lrcll");
        return level2;
    }

    [Fact]
    public void DropHittingLladybugMakesItFlyAndShowsLrcllForASecondAndAHalf()
    {
        SceneHost.Load("Level2");
        RainControllerForLevel2 level2 = Lladybug("lladybug");
        int sounds = 0;
        level2.waterCollisionSound.AddListener(() => sounds++);
        // The first frame hides lrcll, which gives a known hidden state before any hit.
        Engine.Step(SceneHost.Frame);
        Assert.False(level2.lrcll.activeSelf);

        GameObject drop = new GameObject("rain1");
        drop.AddComponent<Rain1Controller>();
        Engine.Step(SceneHost.Frame);
        Assert.True(level2.GetComponent<Animator>().GetBool("lisflying"));
        Assert.True(level2.lrcll.activeSelf);
        Assert.Equal(1, sounds);
        Assert.True(drop == null);
        // lrcll stays shown for 1.5 s: it is still visible 1.4 s after the hit and hidden by 1.6
        // s.
        SceneHost.Run(1.4f);
        Assert.True(level2.lrcll.activeSelf);
        SceneHost.Run(0.2f);
        Assert.False(level2.lrcll.activeSelf);
    }

    [Fact]
    public void EveryRainControllerMakesLladybugFly()
    {
        (Action<GameObject> addController, string lladybugName, string flag)[] drops =
        {
            (drop => drop.AddComponent<Rain2Controller>(), "lladybug", "lisflying"),
            (drop => drop.AddComponent<Rain3Controller>(), "lladybug", "lisflying"),
            (drop => drop.AddComponent<Rain4Controller>(), "lladybug", "lisflying"),
            (drop => drop.AddComponent<Rain4Controller>(), "lladybug(1)", "lisflying2"),
        };
        // The flag that is set depends on the lladybug's name: lladybug(1) sets lisflying2 and
        // lladybug sets lisflying. Each pass reloads Level2, so objects from the previous pass are
        // gone.
        foreach ((Action<GameObject> addController, string lladybugName, string flag) in drops)
        {
            SceneHost.Load("Level2");
            RainControllerForLevel2 level2 = Lladybug(lladybugName);
            GameObject drop = new GameObject("drop");
            addController(drop);
            Engine.Step(SceneHost.Frame);
            Assert.True(level2.GetComponent<Animator>().GetBool(flag));
            Assert.True(level2.lrcll.activeSelf);
            Assert.True(drop == null);
        }
    }

    /// <summary>
    /// Every Level3 call sets these fields. Because test parallelization is disabled, a test sees
    /// only its own latest setup.
    /// </summary>
    private static GameObject gv;
    private static GameObject contactEffect;
    private static GameObject ladybugp;
    private static Rain4Controller rain4;

    /// <summary>
    /// Level3：主摄像机、Canvas 与 gv、不再下落的 rain4、bigRainContactLadybugp、ladybugp 和 bigRain
    /// </summary>
    private static BigRainController Level3(Vector3 bigRainPosition, bool withGv = true)
    {
        SceneHost.Load("Level3");
        SceneHost.CreateMainCamera();
        // Passing false leaves gv null, for the case where the scene has no gv text.
        gv = withGv ? SceneHost.CreateCanvasWithGv() : null;
        GameObject rain4Object = new GameObject("rain4");
        rain4Object.transform.position = new Vector3(3f, 0f, 0f);
        rain4 = rain4Object.AddComponent<Rain4Controller>();
        // Zero fall speed and gravity keep rain4 at (3, 0, 0), so its distance to bigRain stays
        // exactly as placed.
        rain4.SetCustomFallSpeed(0f);
        rain4.SetCustomGravityScale(0f);
        contactEffect = new GameObject("bigRainContactLadybugp");
        ladybugp = SceneHost.CreateLadybugp(new Vector3(-4f, 0f, 0f));
        GameObject bigRain = new GameObject("bigRain");
        bigRain.transform.position = bigRainPosition;
        return bigRain.AddComponent<BigRainController>();
    }

    [Fact]
    public void BigRainFallsAndShrinksAndRestartsFromItsCurrentScale()
    {
        BigRainController bigRain = Level3(new Vector3(0f, 4f, 0f));
        Assert.False(contactEffect.activeSelf);
        float start = Time.time;
        Engine.Step(SceneHost.Frame);
        Assert.True(bigRain.GetComponent<CircleCollider2D>().isTrigger);
        Assert.True(ladybugp.GetComponent<BoxCollider2D>().isTrigger);
        SceneHost.Run(0.2f);
        Assert.True(bigRain.transform.position.y < 3.9f);
        float scale = bigRain.transform.localScale.x;
        // Shrinking is linear from scale 1: after elapsed time t the scale is 1 − t ×
        // scaleReductionRate.
        Assert.Equal(1f - (Time.time - start) * bigRain.scaleReductionRate, scale, 4);

        // The assertions below show these arguments as fall speed 0, shrink rate 2 per second and
        // floor 0.5. The next frame takes 2 × Frame off the current scale instead of restarting
        // from 1. One more second clamps the scale at 0.5, and the height does not change.
        bigRain.SetParameters(0f, 2f, 0.5f);
        float height = bigRain.transform.position.y;
        Engine.Step(SceneHost.Frame);
        Assert.Equal(scale - 2f * SceneHost.Frame, bigRain.transform.localScale.x, 4);
        SceneHost.Run(1f);
        Assert.Equal(0.5f, bigRain.transform.localScale.x);
        Assert.Equal(height, bigRain.transform.position.y);
    }

    [Fact]
    public void BigRainTouchingRain4OrItsTrailGrowsRain4AndDisappears()
    {
        // rain4 本体：在 Update 的距离检测范围内，但碰撞体尚未重叠
        BigRainController bigRain = Level3(new Vector3(3f, 1.1f, 0f));
        int sounds = 0;
        bigRain.waterCollisionSound.AddListener(() => sounds++);
        // Zero fall and zero shrink keep bigRain exactly 1.1 above rain4 for the distance check.
        bigRain.SetParameters(0f, 0f, 0.1f);
        Engine.Step(SceneHost.Frame);
        // rain4 goes from scale 1 to 2 while its scale factor stays 1, so the growth is on the
        // transform alone.
        Assert.Equal(2f, rain4.transform.localScale.x, 4);
        Assert.Equal(1f, rain4.GetCurrentScaleFactor(), 4);
        Assert.Equal(1, sounds);
        Assert.True(bigRain == null);

        // rain4 轨迹上的点：rain4 已离开出生点，轨迹点还在
        bigRain = Level3(new Vector3(3f, 0.3f, 0f));
        // rain4 is moved after setup, so it is now 3.3 away from bigRain. Only the trail point
        // near its spawn at (3, 0), 0.3 from bigRain, can register the hit.
        rain4.transform.position = new Vector3(3f, -3f, 0f);
        bigRain.SetParameters(0f, 0f, 0.1f);
        Engine.Step(SceneHost.Frame);
        Assert.Equal(2f, rain4.transform.localScale.x, 4);
        Assert.True(bigRain == null);

        // 碰撞体重叠：触发和 Update 的距离检测同一帧都命中，rain4 只变大一次；rain4 自己播放它的水滴碰撞音效
        bigRain = Level3(new Vector3(3f, 0f, 0f));
        sounds = 0;
        bigRain.waterCollisionSound.AddListener(() => sounds++);
        int rain4Sounds = 0;
        rain4.waterCollisionSound.AddListener(() => rain4Sounds++);
        bigRain.SetParameters(0f, 0f, 0.1f);
        Engine.Step(SceneHost.Frame);
        // A scale of 2 rather than 4 shows that the trigger and the distance check hitting in the
        // same frame count once.
        Assert.Equal(2f, rain4.transform.localScale.x, 4);
        Assert.Equal(1, sounds);
        Assert.Equal(1, rain4Sounds);
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void BigRainHittingTheLadybugKnocksItAwayAndShowsTheContactEffect(bool withGameManager)
    {
        // bigRain starts 0.9 above ladybugp at (-4, 0, 0), close enough to hit on the first frame.
        BigRainController bigRain = Level3(new Vector3(-4f, 0.9f, 0f));
        if (withGameManager)
        {
            new GameObject("GameManager").AddComponent<LevelChange>();
        }
        Engine.Step(SceneHost.Frame);
        // The knock sets ladybugp's vertical velocity to exactly -15.
        Assert.Equal(-15f, ladybugp.GetComponent<Rigidbody2D>().velocity.y, 4);
        Assert.True(Camera.main.transform.position != new Vector3(0f, 0f, -10f));
        Assert.True(contactEffect.activeSelf);
        Assert.True(gv.activeSelf);
        Assert.True(bigRain == null);
        // 摄像机震动总在临时运行器上；没有 GameManager 时 bigRainContactLadybugp 也用一个
        Assert.Equal(withGameManager ? 1 : 2, UnityEngine.Object.FindObjectsOfType<TempCoroutineRunner>().Length);
        // The camera shake is over within 0.2 s, and the camera returns to (0, 0, -10).
        SceneHost.Run(0.2f);
        Assert.Equal(new Vector3(0f, 0f, -10f), Camera.main.transform.position);
        // At 1.55 s in total the contact effect is hidden; by 2.15 s no TempCoroutineRunner is
        // left.
        SceneHost.Run(1.35f);
        Assert.False(contactEffect.activeSelf);
        SceneHost.Run(0.6f);
        Assert.Empty(UnityEngine.Object.FindObjectsOfType<TempCoroutineRunner>());
    }

    [Fact]
    public void BigRainFallingOutOfViewShowsGv()
    {
        BigRainController bigRain = Level3(new Vector3(0f, 4f, 0f));
        // One second of falling from y = 4 takes bigRain out of the camera's view.
        SceneHost.Run(1f);
        Assert.True(gv.activeSelf);
        Assert.True(bigRain == null);

        // 场景里没有 gv 文本时也照样销毁
        bigRain = Level3(new Vector3(0f, 4f, 0f), false);
        SceneHost.Run(1f);
        Assert.True(bigRain == null);
    }

    [Fact]
    public void UnifiedRainControllerCreatesMissingDropsAndEquipsExistingOnes()
    {
        SceneHost.Load("SampleScene");
        UnifiedRainController rains = new GameObject("RainManager").AddComponent<UnifiedRainController>();
        // A fresh scene has none of the drops, so the controller creates all four at these fixed
        // positions.
        Assert.Equal(new Vector3(-4f, 3f, 0f), rains.rain1.transform.position);
        Assert.Equal(new Vector3(-1f, 1.5f, 0f), rains.rain2.transform.position);
        Assert.Equal(new Vector3(2f, 0f, 0f), rains.rain3.transform.position);
        Assert.Equal(new Vector3(3f, 0f, 0f), rains.rain4.transform.position);
        Assert.NotNull(rains.rain1.GetComponent<Rain1Controller>());
        Assert.NotNull(rains.rain2.GetComponent<Rain2Controller>());
        Assert.NotNull(rains.rain3.GetComponent<Rain3Controller>());
        Assert.NotNull(rains.rain4.GetComponent<Rain4Controller>());

        SceneHost.Load("SampleScene");
        // An object already named rain2 is adopted as it is and given its controller instead of
        // being replaced.
        GameObject rain2 = new GameObject("rain2");
        rains = new GameObject("RainManager").AddComponent<UnifiedRainController>();
        Assert.Same(rain2, rains.rain2);
        Assert.NotNull(rain2.GetComponent<Rain2Controller>());
    }

    [Fact]
    public void AfterAResetRain3CanBeDraggedAgainOnceItRegainsControl()
    {
        UnifiedRainController rains = SceneHost.BuildSampleScene();
        SceneHost.DragInto(rains.rain1, rains.rain2);
        SceneHost.DragInto(rains.rain2, rains.rain3);
        SceneHost.DragInto(rains.rain3, rains.rain4);
        Assert.False(rains.rain3.activeSelf);

        // The reset puts rain3 back at (2, 0, 0) and returns rain2, rain3 and rain4 to unit scale.
        rains.ResetRainDrops();
        Assert.Equal(new Vector3(2f, 0f, 0f), rains.rain3.transform.position);
        foreach (GameObject rain in new[] { rains.rain2, rains.rain3, rains.rain4 })
        {
            Assert.Equal(Vector3.one, rain.transform.localScale);
        }
        // rain3 becomes active again within five frames, and rain4 does not grow during that time.
        SceneHost.Run(5 * SceneHost.Frame);
        Assert.True(rains.rain3.activeSelf);
        Assert.Equal(Vector3.one, rains.rain4.transform.localScale);
        SceneHost.DragInto(rains.rain1, rains.rain2);
        SceneHost.DragInto(rains.rain2, rains.rain3);
        // rain3 must follow a 1-unit drag to within 0.01, which shows it holds control again after
        // the chain is replayed.
        Vector3 target = rains.rain3.transform.position + new Vector3(1f, 0f, 0f);
        SceneHost.MoveMouse(rains.rain3.transform.position);
        Input.SetMouseButton(0, true);
        Engine.Step(SceneHost.Frame);
        SceneHost.MoveMouse(target);
        Engine.Step(SceneHost.Frame);
        Assert.True(Vector3.Distance(target, rains.rain3.transform.position) < 0.01f);
    }
}
