/*
 * Drives one capsule piece, a striker or keeper on the hero or villain side, in 2D physics. On
 * Start it reads the piece's image id from LalaoManager, loads the matching sprite, sizes the
 * avatar child by that id and passes the role flags to its Avatar. Callers then trigger a shot or
 * a save, and StopMoving resets it. SetSave must run before KeeperToSave because it picks the dive
 * side.
 */
using System;
using UnityEngine;

public class Kapsily : MonoBehaviour
{
    [SerializeField]
    private bool isHero;

    [SerializeField]
    private bool isStriker;

    [SerializeField]
    private GameObject avatar;

    private Rigidbody2D rb;
    private SpriteRenderer sr;

    private bool isRight;

    void Start()
    {
        rb = GetComponent<Rigidbody2D>();
        sr = GetComponent<SpriteRenderer>();

        string kapsilyImageId;
        if (isHero)
        {
            kapsilyImageId = isStriker ? LalaoManager.instance.heroStrikerKapsily : LalaoManager.instance.heroKeeperKapsily;
        }
        else
        {
            kapsilyImageId = isStriker ? LalaoManager.instance.villainStrikerKapsily : LalaoManager.instance.villainKeeperKapsily;
        }
        sr.sprite = Resources.Load<Sprite>("Kapsily/Kapsily-" + kapsilyImageId);

        Vector3 v = avatar.transform.localScale;
        // Ids are numeric strings. For example, "5" gives a scale of 0.6 and "12" gives 0.8. An
        // empty id throws FormatException here.
        if (Convert.ToInt32(kapsilyImageId) < 12)
        {
            v.x = 0.6f;
            v.y = 0.6f;
        }
        else
        {
            v.x = 0.8f;
            v.y = 0.8f;
        }
        avatar.transform.localScale = v;

        avatar.GetComponent<Avatar>().SetStriker(isStriker);
        avatar.GetComponent<Avatar>().SetHero(isHero);
    }

    public void SetSave(bool r)
    {
        isRight = r;
    }

    public void StrikerToShoot()
    {
        // The hero shoots up the screen and the villain shoots down it.
        Vector2 v = isHero ? Vector2.up : Vector2.down;
        rb.AddForce(v * 3000);
    }

    public void KeeperToSave()
    {
        Vector2 v;
        if (isHero)
        {
            v = isRight ? Vector2.right : Vector2.left;
        } else
        {
            // Sides are mirrored for the villain, so isRight moves the hero right but the villain
            // left.
            v = isRight ? Vector2.left : Vector2.right;
        }
        // Negative torque spins clockwise, so the body rolls toward the side it dives to.
        float a = isRight ? -180 : 180;
        rb.AddTorque(a, ForceMode2D.Impulse);
        rb.AddForce(v * 2500);
    }

    public void StopMoving()
    {
        // Position is kept, but velocity, spin and rotation are reset to upright and at rest.
        rb.velocity = Vector2.zero;
        rb.angularVelocity = 0;
        rb.rotation = 0;
    }

}
