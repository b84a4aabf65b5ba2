using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Syvovan.UI
{
    /// <summary>
    /// The reveal animation of a ban/pick slot: its panel and name parts (and any others) scale in
    /// over the given time. Init and OffAll hide every part.
    /// </summary>
    public class SlotAnim : MonoBehaviour
    {
        public RectTransform Panel;
        public RectTransform Name;
        public List<RectTransform> Parts = new List<RectTransform>();

        public void Init()
        {
            OffAll();
        }

        public void OffAll()
        {
            foreach (var part in AllParts()) part.gameObject.SetActive(false);
        }

        public void Run(float time)
        {
            foreach (var part in AllParts()) StartCoroutine(Show(part, time));
        }

        public void RunPanel(float time)
        {
            if (Panel) StartCoroutine(Show(Panel, time));
        }

        public void RunName(float time)
        {
            if (Name) StartCoroutine(Show(Name, time));
        }

        IEnumerable<RectTransform> AllParts()
        {
            if (Panel) yield return Panel;
            if (Name) yield return Name;
            foreach (var part in Parts) yield return part;
        }

        static IEnumerator Show(RectTransform part, float time)
        {
            part.gameObject.SetActive(true);
            return UIAnimations.Ease(0, 1, EasingFunction.Ease.EaseOutCirc, time, s => part.localScale = new Vector3(s, s, 1));
        }
    }
}
