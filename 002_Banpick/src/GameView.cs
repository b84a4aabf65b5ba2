using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Plays a simulated game on the field: Init makes a view per champion, the frames from
/// GameRunner are shown at PlaySpeed while IsPlay, and each frame's events go to the handlers
/// subscribed to their type. A match's view reports every frame and the end to its Handler.
/// </summary>
public class GameView : MonoBehaviour {
	public Config Config;
	public MatchHandler Handler;
	public Transform Field;

	public bool IsPlay;
	public int PlaySpeed = 1;

	public readonly List<GameObject> EntityViews = new List<GameObject>();

	protected Game Game;
	readonly Dictionary<Type, List<Delegate>> Handlers = new Dictionary<Type, List<Delegate>>();
	IEnumerator Routine;

	/// <summary>Takes the game to show and makes the view of each of its champions.</summary>
	public void Init(Game game) {
		throw new NotImplementedException();
	}

	public void Subscribe<T>(System.Action<T> handler) where T : IGameEvent {
		if (!Handlers.TryGetValue(typeof(T), out var list)) {
			list = new List<Delegate>();
			Handlers.Add(typeof(T), list);
		}
		list.Add(handler);
	}

	protected void Publish(IGameEvent e) {
		if (!Handlers.TryGetValue(e.GetType(), out var list)) return;
		foreach (var handler in list.ToArray()) {
			handler.DynamicInvoke(e);
		}
	}

	public ChampionView GetChampionView(string name) {
		var obj = EntityViews.Find(v => v && v.GetComponent<ChampionView>() && v.GetComponent<ChampionView>().Info.Name == name);
		return obj ? obj.GetComponent<ChampionView>() : null;
	}

	/// <summary>Starts the game given to Init; the frames wait while IsPlay is off.</summary>
	public void Run() {
		Routine = ViewRoutine(GameRunner.RunGame(Game));
		StartCoroutine(Routine);
	}

	public void Stop() {
		if (Routine != null) StopCoroutine(Routine);
		Routine = null;
		IsPlay = false;
	}

	/// <summary>
	/// Shows the queued frames in order, PlaySpeed frames per game tick while IsPlay, until the
	/// last one; a match's handler gets every frame and the end.
	/// </summary>
	public IEnumerator ViewRoutine(ConcurrentQueue<GameFrameData> queue) {
		throw new NotImplementedException();
	}

	/// <summary>Keeps the dead champion off the field until it respawns where the event says.</summary>
	public IEnumerator RespawnRoutine(ChampionView view, RespawnEvent e) {
		throw new NotImplementedException();
	}

	/// <summary>Swaps the athletes of two slots of one side, in the game and on the slots.</summary>
	public void RunSwap(MatchAthleteSlot from, MatchAthleteSlot to) {
		throw new NotImplementedException();
	}

	/// <summary>Clears the field: every entity view, the subscriptions and the game.</summary>
	public void ResetAll() {
		Stop();
		foreach (var view in EntityViews) {
			if (view) Destroy(view);
		}
		EntityViews.Clear();
		Handlers.Clear();
		Game = null;
	}
}

public static class RandomInterfaceExt {
	public static void Shuffle<T>(IRandomInterface rand, List<T> list) {
		rand.Shuffle(list);
	}
}
