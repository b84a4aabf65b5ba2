using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>A side of a set's result line: the team, its bans and picks (champion faces), highlighted for the focus team.</summary>
public class MatchResultTeamSide : MonoBehaviour {
	public Config Config;
	public Image Logo;
	public Text Name;
	public List<Image> Bans;
	public List<Image> Picks;
	public GameObject Focus;

	public void Init(TeamInfo team, List<string> bans, List<string> picks, bool isFocus) {
		Logo.sprite = team.Logo;
		Name.text = team.Name;
		Focus.SetActive(isFocus);
		Show(Bans, bans);
		Show(Picks, picks);
	}

	void Show(List<Image> images, List<string> champions) {
		for (int i = 0; i < images.Count; i++) {
			images[i].gameObject.SetActive(i < champions.Count);
			if (i < champions.Count) images[i].sprite = Config.GetEntityViewInfo(champions[i])?.Face;
		}
	}
}
