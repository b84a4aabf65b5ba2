/*
 * Plays an endless AI match behind the title screen. Each round builds a game with eight shuffled
 * champions, four per side, all with stat value 1. GameRunner then runs the game into a frame
 * queue. ViewRoutine plays the queue back while event handlers remove dead entity views and
 * animate respawns. After the round, a short pause and ResetAll clear the view, and the loop
 * starts over.
 */
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class TitleGameRunner : GameView {
	void Start() {
		StartCoroutine(TitleRun());
	}

	IEnumerator TitleRun() {
		while (true) {
			IsPlay = true;

			// A half-second gap before each new demo game.
			yield return new WaitForSeconds(0.5f);

			var game = MakeGame();
			Init(game);
			ConcurrentQueue<GameFrameData> queue = GameRunner.RunGame(game);
			
			Subscribe<RemoveEntityEvent>(e => {
				// Matches the view whose EntityView name equals the removed entity.
				var removeView = EntityViews.Find(view => { 
					var v = view.GetComponent<EntityView>();
					return v.Info.Name == e.Entity;
				});
				EntityViews.Remove(removeView);
				Destroy(removeView);
			});

			Subscribe<RespawnEvent>(e => {
				var view = GetChampionView(e.Entity);
				StartCoroutine(RespawnRoutine(view, e));
			});

			// Blocks until the whole frame queue has been shown.
			yield return ViewRoutine(queue);

			yield return new WaitForSeconds(0.5f);
			ResetAll();
			yield return new WaitForSeconds(0.5f);
		}
	}

	Game MakeGame() {
		List<ChampionInfo> championInfos = new List<ChampionInfo>(Config.Game.Champions);
		// The champion list is copied before shuffling, so the config list keeps its order; it
		// needs at least eight champions, as the reds take entries 4 to 7.
		RandomInterfaceExt.Shuffle(default(UnityRandom), championInfos);

		List<ChampionInfo> blues = championInfos.Take(4).ToList();
		List<ChampionInfo> reds = championInfos.Skip(4).Take(4).ToList();

		// A fresh random seed makes each demo play out differently.
		var game = new Game(4, 1, 2, Config.Game, default, default, new RandomWrapper(Random.Range(0, 100000000)), true);

		for (int i = 0; i < 4; ++i) {
			var athstat = new AthleteStat {
				Attack = ExpValue.ByStatValue(1),
				Defence = ExpValue.ByStatValue(1),
				Exp = new List<ChampionExp>(),
			};
			var ath = new Athlete(false, athstat, default(UnityRandom)) {
				ID = i,
				Name = "",
				Team = null,
				Look = default,
				Result = new PlayerResult(),
				Properties = new List<AthleteProperty>(),
			};
			game.AddChampion(blues[i].Name, TeamType.Blue, ath, false, new PatchData(blues[i].Name));
		}
		for (int i = 0; i < 4; ++i) {
			var athstat = new AthleteStat {
				Attack = ExpValue.ByStatValue(1),
				Defence = ExpValue.ByStatValue(1),
				Exp = new List<ChampionExp>(),
			};
			var ath = new Athlete(false, athstat, default(UnityRandom)) {
				ID = i,
				Name = "",
				Team = null,
				Look = default,
				Result = new PlayerResult(),
				Properties = new List<AthleteProperty>(),
			};
			game.AddChampion(reds[i].Name, TeamType.Red, ath, false, new PatchData(reds[i].Name));
		}

		return game;
	}
}
