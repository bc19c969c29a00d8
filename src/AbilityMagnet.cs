/*
 * Runs a magnet pull on orbs of the clicked orb's type. Fire gathers those orbs within Value,
 * resets and recolours the wave sprites, and starts a scale tween and a fade tween for each wave.
 * A quarter of ShowTime later, StartCollecting sets _collectOrbs. From then on, LateUpdate eases
 * each still-eligible orb toward this object, which the base class keeps on the clicked orb. Each
 * orb is dropped once it comes within 0.1 units. The fade tween writes _alpha, and LateUpdate
 * copies it into the enabled waves.
 */
using UnityEngine;
using System.Collections.Generic;

public class AbilityMagnet : PlayerAbility
{
    #region "Public Variables"

    public SpriteRenderer[] WaveRefs;

    /// <summary>
    /// The x and y values are the minimum and maximum passed to Random.Range when each wave picks
    /// its uniform target scale.
    /// </summary>
    public Vector2 RandomScale = new Vector2(0, 1);

    public iTween.EaseType AnimateEase = iTween.EaseType.easeInOutQuad; 
    #endregion

    #region "Private Variables"

    /// <summary>
    /// Holds the orbs captured at Fire; an entry is removed once that orb arrives at the magnet.
    /// </summary>
    private List<Orb> _hitOrbs;

    /// <summary>
    /// Stays false until StartCollecting runs, so orbs are not pulled during the first quarter of
    /// ShowTime.
    /// </summary>
    private bool _collectOrbs;

    /// <summary>
    /// Written by the fade tween's onupdate and applied as the alpha of every enabled wave in
    /// LateUpdate.
    /// </summary>
    private float _alpha = 1;

    #endregion

    #region "Monobehaviour Functions"

    public override void OnEnable()
    {
        base.OnEnable();

        _hitOrbs = new List<Orb>();
        _collectOrbs = false;
    }

    public override void OnDisable()
    {
        base.OnDisable();

        iTween.Stop(this.gameObject);

        // The same index is used for WaveRefs, so wave i is stopped only when i is within that
        // array.
        for (int i = 0; i < _hitOrbs.Count; i++)
        {
            if (i < WaveRefs.Length)
            {
                iTween.Stop(WaveRefs[i].gameObject);
            }

            // Leftover orbs are set to Dropped so none stay in the None state the pull gave them.
            _hitOrbs[i].CurrentOrbState = Orb.OrbState.Dropped;
        }
        _hitOrbs.Clear();

        _collectOrbs = false;
    }

    /// <summary>
    /// This static counter is shared by every magnet and totals the orbs pulled; destroying any
    /// instance resets it.
    /// </summary>
    private static int pulled = 0;
    private void OnDestroy()
    {
      pulled = 0;
    }
    #endregion

    #region "Public Functions"

    public override void Fire()
    {
        base.Fire();

        SoundController.controller.PlaySound(SoundController.controller.MagentSound);

        // Value serves as the radius, and only orbs of the clicked orb's type are kept.
        _hitOrbs = GetOrbsInRadius(Value, ClickedOrb.Type);

        Color color = GameManager.instance.GetOrbColor(ClickedOrb.Type).SetColor;

        for (int i = 0; i < WaveRefs.Length; i++)
        {
            iTween.Stop(WaveRefs[i].gameObject);

            // Each wave starts hidden at zero scale with the orb's set colour, and the next loop
            // re-enables it.
            WaveRefs[i].transform.localScale = Vector3.zero;
            WaveRefs[i].enabled = false;
            WaveRefs[i].color = color;
        }
        

        _alpha = 0;

        float value = 0;

        for (int i = 0; i < WaveRefs.Length; i++)
        {
            WaveRefs[i].enabled = true;

            value = Random.Range(RandomScale.x, RandomScale.y);

            iTween.ScaleTo(WaveRefs[i].gameObject, iTween.Hash("scale", new Vector3(value, value, value),
                                               "time", ShowTime * 0.5f, "easetype", AnimateEase));

            // Alpha snaps to 1 before the fade starts; each pass starts another fade on this
            // object, all writing the same _alpha.
            OnFadeWaveUpdate(1);

            iTween.ValueTo(this.gameObject, iTween.Hash("from", 1, "to", 0, "time", ShowTime * 0.5f,
                                                        "onupdate", "OnFadeWaveUpdate"));
        }

        // With ShowTime 3, pulling starts at 0.75s, while the waves grow for 1.5s and base Fire
        // despawns at 3s.
        Invoke("StartCollecting", ShowTime * 0.25f);
    }

    #endregion

    #region "Private Functions"

    private void OnFadeWaveUpdate(float value)
    {
        _alpha = value;
    }
    private void StartCollecting()
    {
        _collectOrbs = true;
    }

    #endregion
    #region "LateUpdate Functions"

    public override void LateUpdate()
    {
        base.LateUpdate();

        if (Fired && _collectOrbs)
        {
            if (_hitOrbs.Count > 0)
            {
                Orb orb;
                for (int i = 0; i < _hitOrbs.Count; i++)
                {
                    orb = _hitOrbs[i];
                    if (orb != null && orb.gameObject.activeSelf && orb.IsVisible() &&
                        orb.CurrentOrbState != Orb.OrbState.PickedUp && orb.CurrentOrbState != Orb.OrbState.PulledIntoGroup)
                    {
                        // Setting None and stopping path movement every frame keeps the orb off
                        // its path, so the lerp alone moves it.
                        orb.CurrentOrbState = Orb.OrbState.None;
                        orb.StopMovingOnPath();

                        // The factor is deltaTime * 5, which is about 0.083 at 60 fps, so the orb
                        // covers roughly 8% of the remaining gap each frame.
                        orb.transform.position = Vector3.Lerp(orb.transform.position, transform.position, Time.deltaTime * 5f);

                        if (Vector3.Distance(orb.transform.position, transform.position) < 0.1f)
                        {
                            orb.CurrentOrbState = Orb.OrbState.Dropped;

                            // Decrementing i after RemoveAt makes sure the element shifted into
                            // slot i is still visited.
                            _hitOrbs.RemoveAt(i); i--;
                            pulled++;
                            // Progress is reported once the shared count reaches 50, unless the
                            // progress check returns true.
                            if (pulled >= 50 && !AchievementController.controller.CheckForAchievementProgress(AchievementController.AchievementId.Magnetic))
                            {
                                AchievementController.controller.CheckForAchievement(AchievementController.AchievementId.Magnetic, pulled);
                            }
                        }
                    }
                }
            }

            Color color = Color.white;
            // Only alpha is replaced, so each wave keeps the colour that Fire gave it.
            for (int i = 0; i < WaveRefs.Length; i++)
            {
                if (WaveRefs[i].enabled)
                {
                    color = WaveRefs[i].color;
                    color.a = _alpha;
                    WaveRefs[i].color = color;
                }
            }
        }
    }



    #endregion

    private void OnDrawGizmos()
    {
        Gizmos.color = Color.red;
        Gizmos.DrawWireSphere(this.transform.position, Value);
    }
}
