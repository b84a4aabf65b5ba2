/*
 * A house spot whose X is shifted by XOff. Play flips the athlete to face left unless FromLeft is
 * set, runs the Watering animation for a random span, then waits half a second.
 */
using UnityEngine;

public class HouseVase : HousePlace
{
    public bool IsUsing = false;
    public bool FromLeft;
    public int XOff = 0;

    public float DurationMin;
    public float DurationMax;

    public override int X
    {
        get
        {
            return base.X + XOff;
        }
    }

    public System.Collections.IEnumerator Play(GamingHouseAthlete athlete)
    {
        var animator = athlete.GetComponent<Animator>();
        var renderer = athlete.GetComponent<SpriteRenderer>();

        renderer.flipX = !FromLeft;
        animator.SetBool("Watering", true);
        // The span lies between DurationMin and DurationMax, both ends included.
        yield return new WaitForSeconds(Random.Range(DurationMin, DurationMax));
        animator.SetBool("Watering", false);
        yield return new WaitForSeconds(0.5f);
    }

}
