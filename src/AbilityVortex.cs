/*
 * Opens a vortex at the clicked orb and captures orbs around it. Fire gives VortexRef the
 * ability's orb type, or None for a dark vortex, and shows its spin children. The vortex grows
 * over 0.25s and shrinks back during the last 0.25s of ShowTime, and the clicked orb is despawned.
 * While Fired, each LateUpdate recasts Radius and marks eligible orbs SuckedUp toward VortexRef,
 * recording them in _suckedUpOrbs. Despawn returns those still sucked up and active to Moving.
 */
using UnityEngine;
using System.Collections.Generic;

public class AbilityVortex : PlayerAbility
{
    #region "Public Variables"

    /// <summary>
    /// A dark vortex accepts every orb type and also captures orbs that are PickedUp or already
    /// SuckedUp. OnDisable resets this flag.
    /// </summary>
    public bool IsDarkVortex = false;

    public Vortex VortexRef;

    /// <summary>
    /// This is the cast radius used each frame; it is separate from Value.
    /// </summary>
    public float Radius = 4f;

    public float VortexStartScale = 0.5f;

    public float VortexEndScale = 1f;

    #endregion

    #region "Private Variables"

    private List<Orb> _hitOrbs;

    /// <summary>
    /// Holds the orbs this instance captured, so Despawn can release them.
    /// </summary>
    private List<Orb> _suckedUpOrbs;
    #endregion

    #region "Monobehaviour Functions"

    public override void OnEnable()
    {
        base.OnEnable();

        _hitOrbs = new List<Orb>();
        _suckedUpOrbs = new List<Orb>();
    }

    public override void OnDisable()
    {
        base.OnDisable();

        IsDarkVortex = false;

        _hitOrbs.Clear();
        _suckedUpOrbs.Clear();
    }
    /// <summary>
    /// This static counter counts only orbs captured by non-dark vortexes.
    /// </summary>
    private static int vortexes = 0;
    private void OnDestroy()
    {
      vortexes = 0;
    }
    #endregion

    #region "Public Functions"

    public override void Fire()
    {
        if (IsDarkVortex)
        {
            // The override happens before VortexRef.Type is assigned, so both the vortex and the
            // later filter use None.
            AbilityOrbType = Orb.OrbType.None;
        }

        VortexRef.Type = AbilityOrbType;
        VortexRef.Setup();
        VortexRef.enabled = false;
        VortexRef.InnerSpinRef.gameObject.SetActive(true);
        VortexRef.OuterSpinRef.gameObject.SetActive(true);

        // Base Fire runs after setup; it sets Fired and schedules Despawn at ShowTime.
        base.Fire();

        SoundController.controller.PlaySound(SoundController.controller.VortexSound);

        iTween.Stop(VortexRef.gameObject);

        Vector3 startScale = new Vector3(VortexStartScale, VortexStartScale, VortexStartScale);
        VortexRef.gameObject.transform.localScale = startScale;

        iTween.ScaleTo(VortexRef.gameObject, iTween.Hash("scale", new Vector3(VortexEndScale, VortexEndScale, VortexEndScale),
                                                  "islocal", true, "time", 0.25f, "easetype", iTween.EaseType.easeInOutQuad));

        // With ShowTime 3 this shrink runs from 2.75s to 3s and ends as Despawn fires.
        iTween.ScaleTo(VortexRef.gameObject, iTween.Hash("scale", startScale, "islocal", true, "time", 0.25f, "delay", ShowTime - 0.25f,
                                                  "easetype", iTween.EaseType.easeInOutQuad));

        LevelManager.instance.Despawn(ClickedOrb.transform);
        
    }

    #endregion

    #region "LateUpdate Functions"

    public override void LateUpdate()
    {
        base.LateUpdate();

        if (Fired)
        {
            // Recasting every frame also catches orbs that enter the radius after Fire.
            _hitOrbs = GetOrbsInRadius(Radius, AbilityOrbType);

            if (_hitOrbs.Count > 0)
            {
                Orb orb;
                for (int i = 0; i < _hitOrbs.Count; i++)
                {
                    orb = _hitOrbs[i];
                    if (orb != null)
                    {
                        // A normal vortex skips PickedUp and SuckedUp orbs, while a dark vortex
                        // takes them; Wiped orbs are never taken.
                        if (orb.gameObject.activeSelf && orb.IsVisible() && orb.CurrentOrbState != Orb.OrbState.Wiped &&
                            (orb.CurrentOrbState != Orb.OrbState.PickedUp && orb.CurrentOrbState != Orb.OrbState.SuckedUp || IsDarkVortex))
                        {
                            // A held orb leaves the drag group before it is captured.
                            if (IsDarkVortex && orb.CurrentOrbState == Orb.OrbState.PickedUp)
                            {
                                DragGroup.instance.RemoveFromGroup(orb);
                            }

                            orb.transform.parent = null;
                            orb.SuckedUpVortex = VortexRef;
                            orb.CurrentOrbState = Orb.OrbState.SuckedUp;

                            _suckedUpOrbs.Add(orb);

                            // Decrementing i keeps the index aligned after removal; the list is
                            // rebuilt next frame anyway.
                            _hitOrbs.RemoveAt(i); i--;
                            if (!IsDarkVortex)
                            {
                                vortexes ++;
                                // Progress is reported from 15 captures on, unless the progress
                                // check returns true.
                                if (vortexes >= 15 && !AchievementController.controller.CheckForAchievementProgress(AchievementController.AchievementId.Vorteks))
                                {
                                  AchievementController.controller.CheckForAchievement(AchievementController.AchievementId.Vorteks, vortexes);
                                }
                            }
                        }
                    }
                }
            }
        }
    }

    #endregion
    #region "Despawn Functions"

    public override void Despawn()
    {
        Orb orb;
        for (int i = 0; i < _suckedUpOrbs.Count; i++)
        {
            orb = _suckedUpOrbs[i];
            // Orbs that have since left the SuckedUp state are left as they are.
            if (orb.gameObject.activeSelf && orb.CurrentOrbState == Orb.OrbState.SuckedUp)
            {
                orb.transform.parent = null;
                orb.SuckedUpVortex = null;
                orb.CurrentOrbState = Orb.OrbState.Moving;
            }
        }

        base.Despawn();
    }

    #endregion

    #region "Gizmo Functions"

    private void OnDrawGizmos()
    {
        Gizmos.color = Color.red;
        Gizmos.DrawWireSphere(this.transform.position, Radius);
    }

    #endregion

}
