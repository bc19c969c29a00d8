/*
 * Acts only once, inside Fire. It finds same-type orbs within Radius and looks up the level's
 * vortex for the clicked type. The clicked orb and every active, visible hit are then marked Wiped
 * toward that vortex. Base Fire's scheduled Despawn ends the ability.
 */
using UnityEngine;
using System.Collections.Generic;

public class AbilityWipe : PlayerAbility
{
    #region "Public Variables"

    public float Radius = 10;
    #endregion

    #region "Private Variables"

    private List<Orb> _hitOrbs;

   
    #endregion
    /// <summary>
    /// This static counter is shared by every wipe; destroying any instance resets it.
    /// </summary>
    private static int wiped = 0;
    private void OnDestroy()
    {
      wiped = 0;
    }
    #region "Public Functions"

    public override void Fire()
    {
        base.Fire();

        SoundController.controller.PlaySound(SoundController.controller.WipeSound);

        _hitOrbs = GetOrbsInRadius(Radius, ClickedOrb.Type);

        // The vortex found here becomes the SuckedUpVortex of every wiped orb.
        Vortex vortexRef = LevelManager.instance.GetVortexOfType(ClickedOrb.Type);

        // The filter excludes ClickedOrb from the hits, so it is marked here and is not counted
        // toward the achievement.
        ClickedOrb.transform.parent = null;
        ClickedOrb.SuckedUpVortex = vortexRef;
        ClickedOrb.CurrentOrbState = Orb.OrbState.Wiped;

        Orb orb;
        for (int i = 0; i < _hitOrbs.Count; i++)
        {
            orb = _hitOrbs[i];
            if (orb != null && orb.gameObject.activeSelf && orb.IsVisible())
            {
                orb.transform.parent = null;
                orb.SuckedUpVortex = vortexRef;
                orb.CurrentOrbState = Orb.OrbState.Wiped;
                wiped++;
                if (wiped >= 50 && !AchievementController.controller.CheckForAchievementProgress(AchievementController.AchievementId.Wipeout))
                {
                    AchievementController.controller.CheckForAchievement(AchievementController.AchievementId.Wipeout, wiped);
                }
            }
        }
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
