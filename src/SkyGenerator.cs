/*
 * Sets the hub's sky sprite from the month of the local player's day, then replaces the children
 * of Clouds with up to CloudCount randomly chosen cloud prefabs.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>The hub's sky: its picture by the time of the season, with clouds scattered anew each day.</summary>
public class SkyGenerator : MonoBehaviour
{
    public SpriteRenderer Sky;
    public List<Sprite> Skies;
    public List<GameObject> CloudPrefabs;
    public Transform Clouds;
    public int CloudCount = 5;
    public float Width = 20;

    public void Generate()
    {
        var today = Store.Global.Get<TodayData>(NetworkHandler.PlayerIndex);
        // Month 5 with four skies: (5 - 1) % 4 = 0, the first sprite, so months wrap around the
        // list.
        if (Skies.Count > 0) Sky.sprite = Skies[(today.Time.Month - 1) % Skies.Count];
        ObjectPool.ClearChild(Clouds);
        for (int i = 0; i < CloudCount && CloudPrefabs.Count > 0; i++)
        {
            var cloud = Instantiate(CloudPrefabs[Random.Range(0, CloudPrefabs.Count)]);
            cloud.transform.SetParent(Clouds, false);
            // With Width 20, x falls within -10..10.
            cloud.transform.localPosition = new Vector3(Random.Range(-Width, Width) / 2, Random.Range(0f, 2f), 0);
        }
    }
}
