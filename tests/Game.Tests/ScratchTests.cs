using System;
using System.Linq;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;
[Collection("Engine")]
public class ScratchTests
{
    readonly ITestOutputHelper Out;
    public ScratchTests(ITestOutputHelper o) { Out = o; }
    [Fact]
    public void Inspect()
    {
        PlayerTests.Boot();
        PlayerHost.Load("TitleScene");
        Store.Global = null;
        PlayerHost.Load("MatchScene");
        var h = UnityEngine.Object.FindObjectsOfType<MatchHandler>();
        Out.WriteLine("handlers " + h.Length);
        var m = h[0];
        Out.WriteLine($"Head {m.HeadPanel} blue {m.HeadPanel?.BlueLogo} swap {m.SwapHandler} line {m.SwapHandler?.BlueSwap} intro {m.Intro}");
        foreach (var sh in UnityEngine.Object.FindObjectsOfType<SwapHandler>()) Out.WriteLine($"SH {sh.name} parent {sh.transform.parent?.name} {sh.BlueSwap} {sh.BlueSwap?.Line} red {sh.RedSwap} {sh.RedSwap?.Line} sel {sh.Selected} hov {sh.Hovered}");
        foreach (var sh in UnityEngine.Object.FindObjectsOfType<MatchHeader>()) Out.WriteLine($"MH {sh.name} parent {sh.transform.parent?.name} {sh.BlueLogo}");
        foreach (var r in UnityEngine.SceneManagement.SceneManager.GetActiveScene().GetRootGameObjects()) Out.WriteLine(r.name + " " + r.transform.childCount);
    }
}
