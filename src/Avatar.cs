/*
 * Shows a player piece's photo: Update picks one of LalaoManager's four textures by the flags that
 * SetHero and SetStriker set, and makes a sprite from it.
 */
using UnityEngine;

public class Avatar : MonoBehaviour
{
    private bool isStriker;
    private bool isHero;

    private SpriteRenderer sr;

    void Awake()
    {
        sr = GetComponent<SpriteRenderer>();
    }

    public void SetStriker(bool s)
    {
        isStriker = s;
    }

    public void SetHero(bool h)
    {
        isHero = h;
    }

    void Update()
    {
        // The photos are loaded by LalaoManager; each is shown once its texture has arrived.
        if (sr.sprite == null)
        {
            Texture2D t;
            // Both flags start false, so an Avatar never told otherwise shows the villain keeper's
            // photo.
            if (isHero)
            {
                t = isStriker ? LalaoManager.instance.heroStrikerTexture : LalaoManager.instance.heroKeeperTexture;
            }
            else
            {
                t = isStriker ? LalaoManager.instance.villainStrikerTexture : LalaoManager.instance.villainKeeperTexture;
            }
            if (t != null)
            {
                // With the sprite set, the null check above stops later lookups.
                sr.sprite = Sprite.Create(t, new Rect(0.0f, 0.0f, t.width, t.height), new Vector2(0.5f, 0.5f));
            }
        }
    }
}
