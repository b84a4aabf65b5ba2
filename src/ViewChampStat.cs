using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A champion's stats with a balance patch applied, in the balance editor's units: attack (the
/// larger of attack and magic) and HP in tenths, defence as is, attack and skill times in frames.
/// </summary>
public class ViewChampStat : MonoBehaviour
{
    public InputField AttackInput;
    public InputField DefenceInput;
    public InputField HpInput;
    public Text AttackSpeed;
    public Text SkillCool;

    public void Init(ChampionInfo info, PatchData patch)
    {
        int attack = info.Attack > info.Magic ? info.Attack + patch.Attack : info.Magic + patch.Magic;
        AttackInput.text = $"{attack / 10}";
        DefenceInput.text = $"{info.Defence + patch.Defence}";
        HpInput.text = $"{(info.MaxHp + patch.MaxHp) / 10}";

        // A switch of base attacks is timed by its first one.
        Action attackAction = info.GetAction("BaseAttack");
        if (!attackAction) attackAction = info.GetAction<ActionSwitch>("BaseAttack").Actions[0];
        AttackSpeed.text = $"{attackAction.EndFrame + attackAction.Delay + patch.AttackSpeed}";
        Action skill = info.GetAction("Skill");
        SkillCool.text = skill ? $"{skill.Delay + patch.SkillCool}" : "-";
    }
}
