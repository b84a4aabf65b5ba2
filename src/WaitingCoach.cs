/*
 * Drives the local coach from the left stick and reports its movement to the server. OnAxis stores
 * the velocity. Update applies it, sends the moving state only when it changes, and sends the
 * position each frame while moving.
 */
using UnityEngine;
using UnityEngine.InputSystem;

public class WaitingCoach : MonoBehaviour
{
    InputHandler Input;
    public float Speed;
    Vector2 NowVelocity;
    bool Move;
    void Start()
    {
        Input = GameObject.FindGameObjectWithTag("InputHandler").GetComponent<InputHandler>();
        Input.BindAxis(AxisType.LNav, 0, OnAxis);
    }
    void OnAxis(InputValue value)
    {
        NowVelocity = Speed * value.Get<Vector2>();
    }
    void Update()
    {
        GetComponent<Rigidbody2D>().velocity = NowVelocity;
        // This local Move shadows the field, which keeps the last state sent.
        bool Move = NowVelocity.x != 0 || NowVelocity.y != 0;
        if(Move != this.Move)
        {
            this.Move = Move;
            NetworkHandler.Instance.SendToServer(new WaitingMoveStatePacket
            {
                IsMove = Move,
            });
        }
        GetComponent<Animator>().SetBool("Move", Move);

        // Facing only changes on horizontal input, so idle or vertical movement keeps it.
        if (NowVelocity.x < 0)
        {
            GetComponent<SpriteRenderer>().flipX = true;
        }
        if (NowVelocity.x > 0)
        {
            GetComponent<SpriteRenderer>().flipX = false;
        }
        if (NowVelocity.x != 0 || NowVelocity.y != 0)
        {
            NetworkHandler.Instance.SendToServer(new WaitingMovePacket
            {
                X = transform.localPosition.x,
                Y = transform.localPosition.y
            });
        }
    }
}
