using System;
using UnityEngine;

/// <summary>
/// Shown when a competition fixture ends: the competition's standings after it; its button
/// advances the day, saves and returns to the in-game scene.
/// </summary>
public class MatchRankBoard : MonoBehaviour {
	public string InGameScene = "InGameScene";
	public Transform Container;
	public GameObject RowPrefab;

	public void Init() {
		throw new NotImplementedException();
	}

	public void Close() {
		throw new NotImplementedException();
	}
}
