/*
 * Shows a pooled expanding ring. Fire places it, grows it from zero to the scale in setValue over
 * time, and fades the ring's alpha from 1 to 0. Completion of the fade calls Despawn.
 */
using UnityEngine;

public class CircleWaveEffect : Effect
{
    #region "Public Variables"

    public SpriteRenderer WaveRef;

    #endregion

    #region "Public Functions"

    public override void OnEnable()
    {
        base.OnEnable();

        this.transform.localScale = Vector3.one;
    }

    public override void OnDisable()
    {
        base.OnDisable();

        this.transform.localScale = Vector3.one;
    }

    public override void Fire(float time, Vector3 position, Color color, object setValue)
    {
        base.Fire(time, position, color, setValue);

        // Tweens left from an earlier use of this pooled object are stopped first.
        iTween.Stop(this.gameObject);

        this.transform.position = position;
        this.transform.localScale = Vector3.zero;

        // setValue must hold a boxed float, and SpawnCircleWaveEffect passes one.
        float scale = (float)setValue;
        iTween.ScaleTo(this.gameObject, iTween.Hash("scale", new Vector3(scale, scale, scale), 
                                                     "islocal", true, "time", time, "easetype", iTween.EaseType.easeInOutQuad));

        WaveRef.color = color;

        iTween.ValueTo(this.gameObject, iTween.Hash("from", 1, "to", 0, "time", time, 
                                                     "onupdate", (System.Action<object>)((value) =>
        {
            // Only alpha is overwritten, so the colour set above is kept.
            Color col = WaveRef.color;
            col.a = (float)value;

            WaveRef.color = col;
        }), "oncomplete", "Despawn"));
    }

    #endregion
}
