/*
 * Shows a points popup. Awake records the prefab's x scale as the target scale, and OnEnable
 * clears the text and sets scale to zero. Fire sets the text from setValue and its colour, scales
 * to the target, and tweens alpha from AlphaFrom to AlphaTo over AnimateTime. Despawn follows
 * after AnimateTime plus time.
 */
using UnityEngine;

public class PointsPopupEffect : Effect
{
    #region "Public Variables"

    public TextMesh TextRef;

    public float AlphaFrom = 0.5f;

    public float AlphaTo = 1f;

    public float AnimateTime = 0.35f;

    #endregion

    #region "Private Variables"

    private float _scaleTo = 1;

    #endregion

    #region "Monobehaviour Functions"

    private void Awake()
    {
        // Only x is read, and it is applied uniformly to all three axes.
        _scaleTo = this.transform.localScale.x;
    }

    public override void OnEnable()
    {
        base.OnEnable();

        TextRef.text = string.Empty;
        this.transform.localScale = Vector3.zero;
    }

    #endregion

    #region "Public Functions"

    public override void Fire(float time, Vector3 position, Color color, object setValue)
    {
        base.Fire(time, position, color, setValue);

        // setValue must be a string; the cast fails on any other type.
        TextRef.text = (string)setValue;
        TextRef.color = color;

        this.transform.position = position;
        this.transform.localScale = Vector3.zero;


        iTween.ScaleTo(this.gameObject, iTween.Hash("scale", new Vector3(_scaleTo, _scaleTo, _scaleTo) ,"islocal", true,
                                                    "time", AnimateTime, "easetype", iTween.EaseType.easeInOutQuad));

        iTween.ValueTo(this.gameObject, iTween.Hash("from", AlphaFrom, "to", AlphaTo, "time", AnimateTime, "onupdate", 
                   (System.Action<object>)((value) =>
        {
            Color col = TextRef.color;
            col.a = (float)value;

            TextRef.color = col;
        })));

        // For example, time 1 with AnimateTime 0.35 despawns at 1.35s, so the text stays for 1s
        // after the animation.
        Invoke("Despawn", AnimateTime + time);
    }

    #endregion
}
