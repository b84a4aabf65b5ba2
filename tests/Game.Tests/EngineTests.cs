/*
 * Tests for a simulated Unity engine loop, covering the order of lifecycle callbacks, destruction
 * of parents and children, coroutine timing, scene loading and async task routines. Probe
 * callbacks and coroutines write to the static Log, so tests assert on the exact order of entries.
 * The constructor resets the loop and clears Log before each test, and the "Engine" collection
 * makes xUnit run these tests one at a time on that shared state.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

[Collection("Engine")]
public class EngineTests
{
    /// <summary>
    /// Static, so every Probe and every coroutine appends to the same list; each test starts from
    /// an empty list.
    /// </summary>
    static readonly List<string> Log = new List<string>();

    class Probe : MonoBehaviour
    {
        void Awake() => Log.Add("Awake");
        void OnEnable() => Log.Add("OnEnable");
        void Start() => Log.Add("Start");
        void Update() => Log.Add("Update");
        void OnDisable() => Log.Add("OnDisable");
        void OnDestroy() => Log.Add("OnDestroy");
    }

    class Host : MonoBehaviour { }

    /// <summary>
    /// Both properties are settable, so a test decides exactly when the task completes and with
    /// what result.
    /// </summary>
    class Task<T> : IAsyncTask<T>
    {
        public bool IsComplete { get; set; }
        public T Result { get; set; }
    }

    public EngineTests()
    {
        // Resetting the loop first drops objects and coroutines left by an earlier test, so they
        // cannot add to the freshly cleared Log.
        EngineLoop.Reset();
        Log.Clear();
    }

    [Fact]
    public void LifeCycleFollowsUnityOrder()
    {
        var go = new GameObject("a");
        go.AddComponent<Probe>();
        Assert.Equal(new[] { "Awake", "OnEnable" }, Log);
        EngineLoop.Frame();
        Assert.Equal(new[] { "Awake", "OnEnable", "Start", "Update" }, Log);

        Log.Clear();
        var off = new GameObject("b");
        // Adding a component to an inactive object defers Awake and OnEnable until the object is
        // activated.
        off.SetActive(false);
        off.AddComponent<Probe>();
        Assert.Empty(Log);
        off.SetActive(true);
        Assert.Equal(new[] { "Awake", "OnEnable" }, Log);

        Log.Clear();
        var never = new GameObject("c");
        never.SetActive(false);
        never.AddComponent<Probe>();
        // Destroy is deferred, so the object still tests true until the next frame ends. A Probe
        // that never woke gets no OnDestroy.
        Object.Destroy(never);
        Assert.True(never);
        EngineLoop.Frame();
        Assert.True(never == null);
        Assert.False(never);
        Assert.DoesNotContain("OnDestroy", Log);
    }

    [Fact]
    public void DestroyingAParentDestroysItsChildren()
    {
        var parent = new GameObject("p");
        var child = new GameObject("c");
        child.transform.SetParent(parent.transform);
        child.AddComponent<Probe>();
        Object.DestroyImmediate(parent);
        Assert.True(child == null);
        Assert.Equal(new[] { "Awake", "OnEnable", "OnDisable", "OnDestroy" }, Log);
    }

    static IEnumerator Wait(float seconds)
    {
        yield return new WaitForSeconds(seconds);
        Log.Add("done");
    }

    [Fact]
    public void CoroutinesRunOnTheSimulatedClockAndStopWithTheirObject()
    {
        var host = new GameObject("h").AddComponent<Host>();
        host.StartCoroutine(Wait(0.5f));
        // The 0.5 s wait is not done after 29 frames but is done on the 30th.
        EngineLoop.Run(29);
        Assert.Empty(Log);
        EngineLoop.Frame();
        Assert.Equal(new[] { "done" }, Log);

        Log.Clear();
        host.StartCoroutine(Wait(0.1f));
        // Disabling only the component leaves its coroutines running.
        host.enabled = false;
        EngineLoop.Run(10);
        Assert.Equal(new[] { "done" }, Log);

        Log.Clear();
        host.StartCoroutine(Wait(0.1f));
        // Deactivating the GameObject stops its coroutines, and reactivating it does not restart
        // them.
        host.gameObject.SetActive(false);
        host.gameObject.SetActive(true);
        EngineLoop.Run(10);
        Assert.Empty(Log);
    }

    [Fact]
    public void LoadSceneBuildsTheSceneAndKeepsDontDestroyOnLoad()
    {
        var kept = new GameObject("kept");
        Object.DontDestroyOnLoad(kept);
        var dropped = new GameObject("dropped");
        // The builder supplies the new scene's root objects. It is cleared in finally so a failed
        // load cannot leave it set for other tests.
        SceneManager.SceneBuilder = name => new GameObject(name + "Root").AddComponent<Probe>();
        try
        {
            SceneManager.LoadScene("Next");
            EngineLoop.Frame();
        }
        finally { SceneManager.SceneBuilder = null; }
        Assert.Equal("Next", SceneManager.GetActiveScene().name);
        Assert.Equal("NextRoot", Assert.Single(SceneManager.GetActiveScene().GetRootGameObjects()).name);
        Assert.True(kept);
        Assert.True(dropped == null);
        Assert.Equal(new[] { "Awake", "OnEnable", "Start", "Update" }, Log);
    }

    [Fact]
    public void AsyncTaskRoutineCallsBackOnTheFrameThatSeesCompletion()
    {
        var host = new GameObject("h").AddComponent<Host>();
        var task = new Task<int>();
        int got = 0;
        host.StartAsyncTaskRoutine(task.Map(v => v * 2), v => got = v);
        EngineLoop.Run(3);
        Assert.Equal(0, got);
        // Completion is only noticed on the next frame. Map doubles 21 to 42 before the callback
        // gets it.
        task.Result = 21;
        task.IsComplete = true;
        Assert.Equal(0, got);
        EngineLoop.Frame();
        Assert.Equal(42, got);

        var gone = new GameObject("g").AddComponent<Host>();
        var later = new Task<int>();
        gone.StartAsyncTaskRoutine(later, v => got = -1);
        // Destroying the host stops its routine, so the later completion never calls back and got
        // stays 42.
        Object.Destroy(gone.gameObject);
        EngineLoop.Frame();
        later.IsComplete = true;
        EngineLoop.Run(2);
        Assert.Equal(42, got);
    }
}
