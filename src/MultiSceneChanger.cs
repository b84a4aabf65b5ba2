/*
 * Fades a full-screen image to opaque, then loads a named scene; calling Fadeout again stops the
 * running fade and starts over.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class MultiSceneChanger : MonoBehaviour
{
    public Image Fade;

    IEnumerator PlayingRoutine = null;
    public void Fadeout(string scene)
    {
        if (PlayingRoutine != null)
        {
            StopCoroutine(PlayingRoutine);
        }
        Fade.gameObject.SetActive(true);
        PlayingRoutine = FadeoutRoutine(scene);
        StartCoroutine(PlayingRoutine);
    }
    IEnumerator FadeoutRoutine(string scene)
    {
        // Alpha goes from 0 to 1 linearly over 0.8 seconds, then holds for 0.5 seconds before the
        // scene loads.
        yield return UIAnimations.Ease(0, 1, EasingFunction.Ease.Linear, 0.8f, alpha =>
        {
            Fade.color = new Color(Fade.color.r, Fade.color.g, Fade.color.b, alpha);
        });
        yield return new WaitForSeconds(0.5f);

        SceneManager.LoadScene(scene);
    }
}
