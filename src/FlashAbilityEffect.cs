/*
 * Flashes an ability icon. Fire places the effect, assigns the sprite passed in setValue and its
 * tint, and scales this object up while fading the icon's alpha from 1 to 0 over IconFlashTime.
 * When the scale tween completes, OnFlashComplete resets everything and despawns the effect.
 */
using UnityEngine;

public class FlashAbilityEffect : Effect
{
    #region "Public Variables"

    public SpriteRenderer IconFlashSprite;

    /// <summary>
    /// This is the uniform target scale; Fire starts the object from scale 1.
    /// </summary>
    public float IconFlashScaleUp = 1.3f;

    public float IconFlashTime = 0.5f;

    public iTween.EaseType IconFlashEase = iTween.EaseType.easeInOutQuad;

    #endregion

    #region "Monobehaviour Functions"

    public override void OnEnable()
    {
        base.OnEnable();

        this.transform.localScale = Vector3.one;

        IconFlashSprite.enabled = false;
    }

    public override void OnDisable()
    {
        base.OnDisable();

        this.transform.localScale = Vector3.one;
    }

    #endregion

    #region "Public Functions"

    public override void Fire(float time, Vector3 position, Color color, object setValue)
    {
        base.Fire(time, position, color, setValue);

        this.transform.position = position;
        this.transform.localScale = Vector3.one;

        IconFlashSprite.color = color;
        IconFlashSprite.sprite = (Sprite)setValue;

        // Tweens from an earlier use of this pooled object are stopped before new ones start.
        iTween.Stop(this.gameObject);

        IconFlashSprite.enabled = true;

        iTween.ScaleTo(this.gameObject, iTween.Hash("scale", new Vector3(IconFlashScaleUp, IconFlashScaleUp, IconFlashScaleUp),
                                                                         "time", IconFlashTime, "easetype", IconFlashEase,
                                                                         "oncomplete", "OnFlashComplete"));
        // The fade shares its time and ease with the scale tween, so both finish together.
        iTween.ValueTo(this.gameObject, iTween.Hash("from", 1, "to", 0, "time", IconFlashTime, "easetype", IconFlashEase,
                                                    "onupdate", "OnFlashUpdate"));
    }

    #endregion

    #region "Private Functions"

    private void OnFlashUpdate(float value)
    {
        Color col = IconFlashSprite.color;
        col.a = value;
        IconFlashSprite.color = col;
    }

    private void OnFlashComplete()
    {
        // This stops tweens on the sprite's own object, which are separate from the tweens on this
        // object.
        iTween.Stop(IconFlashSprite.gameObject);

        this.transform.localScale = Vector3.one;
        // Zero alpha and a disabled renderer leave the icon hidden until the next Fire.
        OnFlashUpdate(0);
        IconFlashSprite.enabled = false;

        Despawn();
    }

    #endregion
}
