/*
 * Maps each PatchIntensity to fixed per-stat amounts and defines the options saved with a game
 * started with GamePlusData. Every mapping grows from Weak to Normal to Strong, for example attack
 * 80, 100, 130, and returns 0 for any other enum value.
 */
using System;

public static class PatchIntensityExt {
	public static int AttackIntensity(this PatchIntensity intensity) {
		switch (intensity) {
			case PatchIntensity.Weak:
				return 80;
			case PatchIntensity.Normal:
				return 100;
			case PatchIntensity.Strong:
				return 130;
		}

		return 0;
	}
	
	public static int DefenceIntensity(this PatchIntensity intensity) {
		switch (intensity) {
			case PatchIntensity.Weak:
				return 8;
			case PatchIntensity.Normal:
				return 11;
			case PatchIntensity.Strong:
				return 16;
		}

		return 0;
	}
	
	public static int HpIntensity(this PatchIntensity intensity) {
		switch (intensity) {
			case PatchIntensity.Weak:
				return 300;
			case PatchIntensity.Normal:
				return 400;
			case PatchIntensity.Strong:
				return 550;
		}

		return 0;
	}
	
	public static int SkillCoolIntensity(this PatchIntensity intensity) {
		switch (intensity) {
			case PatchIntensity.Weak:
				return 12;
			case PatchIntensity.Normal:
				return 15;
			case PatchIntensity.Strong:
				return 18;
		}

		return 0;
	}
	
	public static int AttackSpeedIntensity(this PatchIntensity intensity) {
		switch (intensity) {
			case PatchIntensity.Weak:
				return 4;
			case PatchIntensity.Normal:
				return 6;
			case PatchIntensity.Strong:
				return 9;
		}

		return 0;
	}
}

[Serializable]
public class GamePlusData : Savable {
	public GameDifficulty Difficulty;
	public int PlayerCount;
	public PatchTerm Term;
	public PatchIntensity Intensity;
	public ChampionPatchType Champion;
	public int BanpickTime;
}
