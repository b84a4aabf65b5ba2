using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Records the match for the news: the picture and the players of note, taken when the game starts,
/// then a news item after each set and at the end of the fixture.
/// </summary>
public class NewsImageHandler : MonoBehaviour {
	public RenderTexture Frame;

	protected byte[] Picture;

	public void InitData() {
		throw new NotImplementedException();
	}

	public void OnSetEnd(MatchSchedule match, List<AthleteMatchStat> stats, bool isPlayerWin) {
		throw new NotImplementedException();
	}

	public void OnMatchEnd(MatchSchedule match, List<AthleteMatchStat> stats, bool isPlayerWin) {
		throw new NotImplementedException();
	}
}
