/*
 * Each frame, matches the CanvasScaler reference resolution to the main camera's orthographic
 * view; for example, size 5 at aspect 2 gives 20 × 10.
 */
using UnityEngine;
using UnityEngine.UI;

public class PixelPerfectScaler : MonoBehaviour
{
    void LateUpdate()
    {
        var height = Camera.main.orthographicSize * 2.0f;
        var width = height * Camera.main.aspect;
        GetComponent<CanvasScaler>().referenceResolution = new Vector2(width, height);
    }
}
