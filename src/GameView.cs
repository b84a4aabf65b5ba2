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
		Game = game;
		foreach (var champion in game.Champions) {
			var info = Config.GetEntityViewInfo(champion.Info.Name);
			var obj = info.ViewPrefab ? Instantiate(info.ViewPrefab, Field) : new GameObject(info.Name);
			if (!info.ViewPrefab) obj.transform.SetParent(Field, false);
			var view = obj.GetComponent<EntityView>() ?? obj.AddComponent<ChampionView>();
			view.Info = info;
			view.ID = champion.ID;
			view.Team = champion.Team;
			EntityViews.Add(obj);
		}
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
		var due = 0f;
		while (true) {
			yield return null;
			if (!IsPlay) continue;
			due += Time.deltaTime * Game.FramePerSecond * PlaySpeed;
			while (due >= 1) {
				if (!queue.TryDequeue(out var frame)) {
					// The simulation is behind: the frame is shown as soon as it is made.
					due = 1;
					break;
				}
				due -= 1;
				Show(frame);
				if (frame.IsEnd) {
					if (Handler) Handler.EndMatch();
					yield break;
				}
			}
		}
	}

	void Show(GameFrameData frame) {
		var enemy = Handler && Handler.BlueTeam?.ID != NetworkHandler.PlayerIndex ? TeamType.Blue : TeamType.Red;
		foreach (var entity in frame.Entities) {
			var obj = EntityViews.Find(v => v && v.GetComponent<EntityView>().ID == entity.ID);
			if (!obj) continue;
			var view = obj.GetComponent<EntityView>();
			// The other side's ultimates are counted for the match.
			if (Handler && entity.Team == enemy && entity.Action == "Ult" && view is ChampionView champion && champion.Action != "Ult") {
				Handler.EnemyUltOn++;
			}
			view.Apply(entity);
		}
		foreach (var e in frame.Events) {
			Publish(e);
		}
		if (Handler) Handler.HandleFrame(frame.Frame);
	}

	/// <summary>
	/// The champion, off the field while dead (its frames hide it), comes back where the event
	/// says, growing to its size.
	/// </summary>
	public IEnumerator RespawnRoutine(ChampionView view, RespawnEvent e) {
		if (!view) yield break;
		view.transform.localPosition = new Vector3(e.X, e.Y, 0);
		yield return UIAnimations.Ease(0, 1, EasingFunction.Ease.EaseOutExpo, 0.3f, s => {
			if (view) view.transform.localScale = new Vector3(s, s, 1);
		});
	}

	/// <summary>Swaps the athletes of two slots of one side, in the game and on the slots.</summary>
	public void RunSwap(MatchAthleteSlot from, MatchAthleteSlot to) {
		var a = Game.GetChampion(from.ChampionID);
		var b = Game.GetChampion(to.ChampionID);
		(a.Athlete, b.Athlete) = (b.Athlete, a.Athlete);
		(a.IsChange, b.IsChange) = (b.IsChange, a.IsChange);
		var (id, champion) = (from.ChampionID, from.Champion);
		from.InitInfo(this, to.ChampionID, to.Champion);
		to.InitInfo(this, id, champion);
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
