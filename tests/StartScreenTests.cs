/*
 * Tests the start screen: RainCreater spawning, its cap, pooling and clearing, dragging or
 * dropping rain onto the start and level-menu buttons, and the music, bug voice and particle
 * helpers. Two static lists record spawned and returned drops; RainCreater's events fill them and
 * each CreateRainCreater call clears them. The StartScreen helper lays out a start button at the
 * origin, a level menu at (-4, 0, 0) and a creater whose drops appear at one chosen point.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

public class StartScreenTests
{
    /// <summary>
    /// OnRainDropSpawned and OnRainDropDestroyed listeners fill these lists. They are shared across
    /// tests and cleared for each new creater.
    /// </summary>
    private static readonly List<GameObject> spawned = new List<GameObject>();
    private static readonly List<GameObject> returned = new List<GameObject>();

    private static RainCreater CreateRainCreater(float x, float height)
    {
        spawned.Clear();
        returned.Clear();
        RainCreater creater = new GameObject("RainCreater").AddComponent<RainCreater>();
        // Equal left and right bounds pin every spawn to x.
        creater.spawnAreaLeft = x;
        creater.spawnAreaRight = x;
        creater.spawnHeight = height;
        creater.OnRainDropSpawned.AddListener(spawned.Add);
        creater.OnRainDropDestroyed.AddListener(returned.Add);
        return creater;
    }

    /// <summary>
    /// 开始界面：主摄像机、EventSystem、（可选的）LevelChange、开始按钮和一个雨滴生成器
    /// </summary>
    private static RainCreater StartScreen(bool withLevelChange, float dropX, float dropHeight)
    {
        SceneHost.Load("startScene");
        SceneHost.CreateMainCamera();
        new GameObject("EventSystem").AddComponent<EventSystem>();
        if (withLevelChange)
        {
            new GameObject("LevelChange").AddComponent<LevelChange>();
        }
        // A 2×1 box at the origin spans x from -1 to 1 and y from -0.5 to 0.5.
        new GameObject("startbutton").AddComponent<BoxCollider2D>().size = new Vector2(2f, 1f);
        GameObject levelMenu = new GameObject("levelmenu");
        levelMenu.transform.position = new Vector3(-4f, 0f, 0f);
        levelMenu.AddComponent<BoxCollider2D>();
        return CreateRainCreater(dropX, dropHeight);
    }

    [Fact]
    public void RainCreaterSpawnsBuiltDropsUntilStoppedAndClearsThem()
    {
        SceneHost.Load("startScene");
        RainCreater creater = CreateRainCreater(0f, 6f);
        creater.spawnAreaLeft = -2f;
        creater.spawnAreaRight = 2f;
        creater.spawnInterval = 0.5f;
        creater.rainScale = 0.8f;
        List<Vector3> spawnPositions = new List<Vector3>();
        creater.OnRainDropSpawned.AddListener(drop => spawnPositions.Add(drop.transform.position));
        // The first frame spawns a drop at once, before any interval has passed.
        Engine.Step(SceneHost.Frame);
        GameObject first = Assert.Single(spawned);
        Assert.InRange(spawnPositions[0].x, -2f, 2f);
        Assert.Equal(6f, spawnPositions[0].y);
        Assert.Equal(0.8f, first.transform.localScale.x);
        Assert.Equal(creater.rainColor, first.GetComponent<SpriteRenderer>().color);
        Assert.NotNull(first.GetComponent<Rain1Controller>());
        Assert.NotNull(first.GetComponent<RainDropDragger>());
        Assert.True(first.GetComponent<CircleCollider2D>().isTrigger);

        // With a 0.5 s interval, 0.55 s more gives exactly one further drop.
        SceneHost.Run(0.55f);
        Assert.Equal(2, spawned.Count);
        creater.StopSpawning();
        SceneHost.Run(1f);
        Assert.Equal(2, spawned.Count);
        // Restarting spawns one drop at once, without a step.
        creater.StartSpawning();
        Assert.Equal(3, spawned.Count);

        creater.ClearAllRainDrops();
        // Clearing reports every drop through OnRainDropDestroyed in spawn order and deactivates
        // them.
        Assert.Equal(spawned, returned);
        Assert.All(spawned, drop => Assert.False(drop.activeSelf));
    }

    [Fact]
    public void RainCreaterStopsAtMaxRainDrops()
    {
        SceneHost.Load("startScene");
        RainCreater creater = CreateRainCreater(0f, 6f);
        creater.spawnInterval = 0.1f;
        creater.maxRainDrops = 2;
        // At 0.1 s intervals, one second would give about ten drops; maxRainDrops holds the count
        // at 2.
        SceneHost.Run(1f);
        Assert.Equal(2, spawned.Count);
    }

    [Fact]
    public void DropBelowDestroyHeightReturnsToThePoolAndIsSpawnedNext()
    {
        SceneHost.Load("startScene");
        RainCreater creater = CreateRainCreater(0f, 6f);
        creater.spawnInterval = 0.5f;
        Engine.Step(SceneHost.Frame);
        GameObject drop = spawned[0];
        // y = -11 is below the destroy height, so the next frame returns the drop.
        drop.transform.position = new Vector3(0f, -11f, 0f);
        Engine.Step(SceneHost.Frame);
        Assert.Equal(new[] { drop }, returned);
        Assert.False(drop.activeSelf);
        SceneHost.Run(0.5f);
        Assert.Equal(2, spawned.Count);
        // The pool hands the same object out again on the next spawn and reactivates it.
        Assert.Same(drop, spawned[1]);
        Assert.True(drop.activeSelf);
    }

    [Fact]
    public void DropBelowDestroyHeightIsDestroyedWithoutThePool()
    {
        SceneHost.Load("startScene");
        RainCreater creater = CreateRainCreater(0f, 6f);
        creater.useObjectPool = false;
        Engine.Step(SceneHost.Frame);
        GameObject drop = spawned[0];
        drop.transform.position = new Vector3(0f, -11f, 0f);
        Engine.Step(SceneHost.Frame);
        Assert.Equal(new[] { drop }, returned);
        // Without the pool the drop is still reported as returned, but it is destroyed.
        Assert.True(drop == null);
    }

    [Theory]
    [InlineData(0f, "Intro")]
    [InlineData(-4f, "levelscene")]
    public void DraggingADropOverAButtonLoadsItsScene(float buttonX, string scene)
    {
        // Drops spawn at (4, 3), clear of both buttons, so the first drag to (4, 1) touches
        // neither.
        StartScreen(true, 4f, 3f);
        Engine.Step(SceneHost.Frame);
        GameObject drop = spawned[0];
        Rigidbody2D body = drop.GetComponent<Rigidbody2D>();
        float gravityScale = body.gravityScale;

        SceneHost.MoveMouse(drop.transform.position);
        Input.SetMouseButton(0, true);
        Engine.Step(SceneHost.Frame);
        // Holding a drop zeroes its gravity; releasing it restores the value saved before.
        Assert.Equal(0f, body.gravityScale);
        SceneHost.MoveMouse(new Vector3(4f, 1f, 0f));
        Engine.Step(SceneHost.Frame);
        Assert.Equal(1f, drop.transform.position.y, 3);
        Input.SetMouseButton(0, false);
        Engine.Step(SceneHost.Frame);
        Assert.Equal(gravityScale, body.gravityScale);
        Assert.Equal("startScene", SceneHost.ActiveScene);

        SceneHost.MoveMouse(drop.transform.position);
        Input.SetMouseButton(0, true);
        Engine.Step(SceneHost.Frame);
        // Dragging over the start button at x = 0 loads Intro; dragging over levelmenu at x = -4
        // loads levelscene.
        SceneHost.MoveMouse(new Vector3(buttonX, 0f, 0f));
        Engine.Step(SceneHost.Frame);
        Assert.Equal(scene, SceneHost.ActiveScene);
    }

    [Fact]
    public void DropFallingOntoTheStartButtonStartsLevel1()
    {
        // A drop spawned at (0, 1.5) falls onto the button's top edge at y = 0.5 within 2 s. That
        // starts Level1 in SampleScene, not the Intro that a drag gives.
        StartScreen(true, 0f, 1.5f);
        SceneHost.Run(2f);
        Assert.Equal("SampleScene", SceneHost.ActiveScene);
    }

    [Fact]
    public void WithoutLevelChangeTheStartButtonOnlyWarns()
    {
        StartScreen(false, 0f, 1.5f);
        StringWriter log = new StringWriter();
        // Console output is redirected to capture the warning. The finally block restores it, so
        // later tests write to the real console even if Run throws.
        TextWriter console = System.Console.Out;
        System.Console.SetOut(log);
        try
        {
            SceneHost.Run(2f);
        }
        finally
        {
            System.Console.SetOut(console);
        }
        Assert.Contains("未找到 LevelChange 组件", log.ToString());
        Assert.Equal("startScene", SceneHost.ActiveScene);
    }

    [Fact]
    public void MusicBugVoiceAndParticleScriptsDriveTheirObjects()
    {
        SceneHost.Load("startScene");
        GameObject player = new GameObject("BackMusic");
        AudioSource source = player.AddComponent<AudioSource>();
        Slider slider = new GameObject("Slider").AddComponent<Slider>();
        slider.value = 0.8f;
        BackMusic backMusic = player.AddComponent<BackMusic>();
        backMusic.music = new AudioClip();
        backMusic.slider = slider;
        // BackMusic starts the clip looping at the slider's volume and keeps following the slider
        // each frame.
        Engine.Step(SceneHost.Frame);
        Assert.True(source.isPlaying && source.loop);
        Assert.Same(backMusic.music, source.clip);
        Assert.Equal(0.8f, source.volume);
        slider.value = 0.2f;
        Engine.Step(SceneHost.Frame);
        Assert.Equal(0.2f, source.volume);

        BugFlyVoice bug = new GameObject("bug").AddComponent<BugFlyVoice>();
        // With no AudioSource yet, play and stop run without error; once one is added, they start
        // and stop it.
        bug.PlayBugFlyVoice();
        bug.StopBugFlyVoice();
        AudioSource bugSource = bug.gameObject.AddComponent<AudioSource>();
        bug.PlayBugFlyVoice();
        Assert.True(bugSource.isPlaying);
        bug.StopBugFlyVoice();
        Assert.False(bugSource.isPlaying);

        ps particles = new GameObject("ps").AddComponent<ps>();
        particles.pS = new GameObject("ParticleSystem");
        // StopPs and StartPs switch the pS object inactive and active.
        particles.StopPs();
        Assert.False(particles.pS.activeSelf);
        particles.StartPs();
        Assert.True(particles.pS.activeSelf);
    }
}
