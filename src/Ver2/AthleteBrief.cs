using UnityEngine;
using UnityEngine.UI;

namespace Ver2
{
    /// <summary>One line of a team's roster in a popup: the athlete's name, stats and salary.</summary>
    public class AthleteBrief : MonoBehaviour
    {
        public I18nLabel Name;
        public Text Attack;
        public Text Defence;
        public Text Salary;

        public void Init(Athlete athlete)
        {
            Name.text = athlete.Name;
            Attack.text = $"{athlete.Attack}";
            Defence.text = $"{athlete.Defence}";
            Salary.text = $"{athlete.Salary}";
        }
    }
}
