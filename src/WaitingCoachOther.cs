/*
 * Moves another player's coach toward the position stored in the waiting list, flipping its sprite
 * to face the direction of travel.
 */
using UnityEngine;

public class WaitingCoachOther : MonoBehaviour
{
    public int Index;
    public float Speed;

    void Update()
    {
        var w = MultiLeagueHandler.Instance.Waitings.Find(w => w.PlayerIndex == Index);
        if (w == null) return;

        Vector2 NowPos = transform.localPosition;
        Vector2 Pos = w.Pos;
        float Dt = Speed * Time.deltaTime;
        float Dist = Vector2.Distance(NowPos, Pos);
        GetComponent<Animator>().SetBool("Move", w.IsMoving);

        if (NowPos.x < Pos.x)
        {
            GetComponent<SpriteRenderer>().flipX = false;
        }
        if (NowPos.x > Pos.x)
        {
            GetComponent<SpriteRenderer>().flipX = true;
        }

        // The lerp fraction is the smallest of 1, Speed × deltaTime and the distance; Speed 5 at
        // 0.02 s gives 0.1.
        Vector2 pos = Vector2.Lerp(NowPos, Pos, Mathf.Min(1, Dt, Dist));
        transform.localPosition = pos;
    }
}
