/*
 * Spreads the clicked orb's type outward as a ring. Fire spawns a wave at the clicked orb, gathers
 * orbs of every type within Value, and tweens _percent from 0 to 1 over ShowTime. Each LateUpdate
 * converts every gathered orb whose distance divided by Value has fallen within _percent.
 * Converting an orb gives it the clicked type, reruns Setup and spawns a small wave on it. The orb
 * is then removed from the list, so it is converted only once.
 */
using UnityEngine;
using System.Collections.Generic;

public class AbilityReplicator : PlayerAbility
{
    #region "Public Variables"

    /// <summary>
    /// The central wave scales to Value * ScaleEffect, and each per-orb wave scales to a quarter of
    /// that.
    /// </summary>
    public float ScaleEffect = 0.4f;

    #endregion
    #region "Private Variables"

    private List<Orb> _hitOrbs;

    /// <summary>
    /// Holds the fraction of the radius that the expanding front has reached.
    /// </summary>
    private float _percent;

    #endregion


    #region "Monobehaviour Functions"

    public override void OnEnable()
    {
        base.OnEnable();

        _hitOrbs = new List<Orb>();
    }

    public override void OnDisable()
    {
        base.OnDisable();

        _hitOrbs.Clear();
    }

    /// <summary>
    /// This static counter is shared by every replicator; destroying any instance resets it.
    /// </summary>
    private static int replicated = 0;
    private void OnDestroy()
    {
      replicated = 0;
    }
    #endregion

    #region "Public Functions"

    public override void Fire()
    {
        base.Fire();

        SoundController.controller.PlaySound(SoundController.controller.ReplicatorSound);

        Color color = GameManager.instance.GetOrbColor(ClickedOrb.Type).SetColor;

        SpawnCircleWaveEffect(ShowTime, this.transform.position, color, Value * ScaleEffect);
           
        // Passing OrbType.None makes the filter accept orbs of every type.
        _hitOrbs = GetOrbsInRadius(Value, Orb.OrbType.None);

        _percent = 0;

        iTween.ValueTo(this.gameObject, iTween.Hash("from", 0, "to", 1, "time", ShowTime, "onupdate", "OnEffectUpdate"));
    }

    #endregion

    #region "Private Functions"

    private void OnEffectUpdate(float value)
    {
        _percent = value;
    }
    #endregion
    #region "LateUpdate Functions"

    public override void LateUpdate()
    {
        base.LateUpdate();

        if (Fired && _hitOrbs.Count > 0)
        {
            Orb orb;

            // For example, Value 4 and ScaleEffect 0.4 give a central wave of 1.6 and per-orb
            // waves of 0.4.
            float effectValue = Value * ScaleEffect * 0.25f;
            for (int i = 0; i < _hitOrbs.Count; i++)
            {
                orb = _hitOrbs[i];
                // For example, with Value 4 an orb 2 units away has a ratio of 0.5 and converts
                // once _percent reaches 0.5.
                if (orb != null && orb.gameObject.activeSelf && orb.IsVisible() && Vector3.Distance(this.transform.position, orb.transform.position) / Value <= _percent)
                {
                    // The multiplier bonus is requested only when the type actually changes.
                    if (orb.Type != ClickedOrb.Type)
                    {
                        orb.Type = ClickedOrb.Type;
                        LevelManager.instance.SetActiveMultiplierBonus(orb);
                    }

                    orb.Type = ClickedOrb.Type;
                    orb.Setup();
                    SpawnCircleWaveEffect(ShowTime * 0.75f, orb.transform.position, orb.OrbSprite.color, effectValue);

                    // Decrementing i keeps the element that shifts into slot i from being skipped.
                    _hitOrbs.RemoveAt(i); i--;
                    replicated++;
                    // Progress is reported from 50 conversions on, unless the progress check
                    // returns true.
                    if (replicated >= 50 && !AchievementController.controller.CheckForAchievementProgress(AchievementController.AchievementId.Replicator))
                    {
                        AchievementController.controller.CheckForAchievement(AchievementController.AchievementId.Replicator, replicated);
                    }
                }
            }
        }
    }



    #endregion

    #region "Gizmo Functions"

    private void OnDrawGizmos()
    {
        Gizmos.color = Color.red;
        Gizmos.DrawWireSphere(this.transform.position, Value);
    }

    #endregion
}
