/*
 * Plays out one shot: SetShoot arms the ball for a striker and a keeper, the striker's contact
 * kicks it and sends the keeper to save, and the keeper's contact or a goal's trigger then reports
 * the outcome to PlayController once.
 */
using UnityEngine;

public class Ball : MonoBehaviour
{
    private Rigidbody2D rb;

    private bool isStriker;
    private bool isShootRight;
    private GameObject striker;
    private GameObject keeper;

    private bool shot;
    /// <summary>
    /// Starts true, so contacts before the first SetShoot are ignored.
    /// </summary>
    private bool finished = true;

    void Awake()
    {
        rb = GetComponent<Rigidbody2D>();
    }

    public void SetShoot(bool isStriker, bool isShootRight, GameObject striker, GameObject keeper)
    {
        this.isStriker = isStriker;
        this.isShootRight = isShootRight;
        this.striker = striker;
        this.keeper = keeper;
        // Each call starts a fresh shot, clearing the previous one's state.
        shot = false;
        finished = false;
    }

    public void StopMoving()
    {
        rb.velocity = Vector2.zero;
        rb.angularVelocity = 0;
    }

    private void OnCollisionEnter2D(Collision2D collision)
    {
        if (finished)
        {
            return;
        }
        if (!shot && collision.gameObject == striker)
        {
            // The hero shoots up the field and the villain down it; right is the striker's own right.
            shot = true;
            PlayController.instance.PlaySound("BallShoot", 1.0f);
            Vector2 v = isStriker ? Vector2.up : Vector2.down;
            // isStriker true with isShootRight true gives (up + right) * 3000 = (3000, 3000);
            // isStriker false with isShootRight true gives (down + left) * 3000 = (-3000, -3000).
            Vector2 side = isStriker == isShootRight ? Vector2.right : Vector2.left;
            rb.AddForce((v + side) * 3000);
            keeper.GetComponent<Kapsily>().KeeperToSave();
        }
        else if (shot && collision.gameObject == keeper)
        {
            finished = true;
            PlayController.instance.IsGoal(false, isStriker);
        }
    }

    private void OnTriggerEnter2D(Collider2D other)
    {
        if (shot && !finished && other.GetComponent<Goal>() != null)
        {
            finished = true;
            PlayController.instance.IsGoal(true, isStriker);
        }
    }
}
