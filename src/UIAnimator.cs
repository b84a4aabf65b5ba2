/*
 * On each enable, cycles the Image through Frames from the first one, changing frame every
 * Seconds.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UIAnimator : MonoBehaviour
{
    public List<Sprite> Frames;
    public float Seconds;
    public bool PlayOnce;
    public bool OnStop;

    private void OnEnable()
    {
        StartCoroutine(AnimatorRoutine());
    }

    IEnumerator AnimatorRoutine()
    {
        int now = 0;
        while (true)
        {
            GetComponent<Image>().sprite = Frames[now];
            yield return new WaitForSeconds(Seconds);

            now = (now + 1) % Frames.Count;
            // With PlayOnce, playback stops after the last frame has shown, as when frames 0, 1, 2
            // wrap back to 0; the object then stays active only if OnStop is set.
            if (PlayOnce && now == 0)
            {
                break;
            }
        }

        gameObject.SetActive(OnStop);

    }
}
