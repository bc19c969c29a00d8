/*
 * Plays a bomb ability that spreads outward from where it fires and hits orbs in a circle of
 * radius Value. Fire collects the orbs in range, despawns the clicked orb and starts a tween that
 * drives _percent from 0 to 1 over ShowTime. Each LateUpdate then hits every collected orb the
 * expanding front has reached and removes it from the list. A dark bomb negates an orb's points
 * and rebuilds it, while a normal bomb wipes it toward a vortex and counts it for an achievement.
 */
using UnityEngine;
using System.Collections.Generic;

public class AbilityBomb : PlayerAbility
{
    public bool IsDarkBomb = false;
    public float ScaleEffect = 0.4f;

    private List<Orb> _hitOrbs;
    private float _percent;

    public override void OnEnable()
    {
        base.OnEnable();
        iTween.Stop(gameObject);

        _hitOrbs = new List<Orb>();
    }

    public override void OnDisable()
    {
        base.OnDisable();
        iTween.Stop(gameObject);

        _hitOrbs.Clear();

        // Clears the flag so the next activation behaves as a normal bomb unless the flag is set
        // again.
        IsDarkBomb = false;
    }
    
    /// <summary>
    /// Static, so the count is shared by all bomb instances; it counts wiped orbs until some
    /// instance is destroyed.
    /// </summary>
    private static int exploded = 0;

    private void OnDestroy()
    {
    	exploded = 0;
    }
    
	public override void Fire()
	{
		base.Fire();

		LevelManager.instance.ShakeCamera();
        SoundController.controller.PlaySound(SoundController.controller.BombSound);

        Color ringColor = IsDarkBomb ? GameManager.instance.DarkOrbColor : GameManager.instance.GetOrbColor(ClickedOrb.Type).SetColor;
		// The ring's size is Value * ScaleEffect; for example, Value 10 with the default 0.4 gives
		// 4.
		SpawnCircleWaveEffect(ShowTime, transform.position, ringColor, Value * ScaleEffect);

        _hitOrbs = GetOrbsInRadius(Value, Orb.OrbType.None);
        _percent = 0f;
        iTween.ValueTo(gameObject, iTween.Hash("from", 0, "to", 1, "time", ShowTime, "onupdate", "OnEffectUpdate"));

		// The orbs in range are collected before the clicked orb is despawned.
		LevelManager.instance.Despawn(ClickedOrb.transform);
	}

    private void OnEffectUpdate(float value)
    {
        _percent = value;
    }

    public override void LateUpdate()
    {
        base.LateUpdate();

        if (Fired && _hitOrbs.Count > 0)
        {
            Orb orb;
            // Each hit orb gets a ring a quarter the size of the main ring; for example, Value 10
            // gives 10 * 0.4 * 0.25 = 1.
            float scale = (Value * ScaleEffect) * 0.25f;
            
            for (var i = 0; i < _hitOrbs.Count; i++)
            {
                orb = _hitOrbs[i];

                // The orb is hit once its distance divided by Value is at most _percent; for
                // example, with Value 4, an orb 2 units away is hit once _percent reaches 0.5.
                if (orb != null && orb.gameObject.activeSelf && orb.IsVisible() && (Vector3.Distance(transform.position, orb.transform.position) / Value <= _percent))
                {
                    if (IsDarkBomb)
                    {
                        orb.CurrentMultiplier = 1;
                        orb.GroupMultiplier = 1;
                        orb.CurrentPointValue *= -1;

                        //Refresh the orb's state
                        orb.Type = Orb.OrbType.None;
                        orb.IsDarkVoided = true;
                        orb.Setup();
                    }
                    else
                    {
                        orb.transform.parent = null;
                        orb.SuckedUpVortex = LevelManager.instance.GetVortexOfType(orb.Type);
                        orb.CurrentOrbState = Orb.OrbState.Wiped;
                        exploded +=1;
                        // The achievement check runs only after 50 wiped orbs, and only while no
                        // progress is recorded for Bomber.
                        if(exploded >= 50 && !AchievementController.controller.CheckForAchievementProgress(AchievementController.AchievementId.Bomber))
                        {
							AchievementController.controller.CheckForAchievement(AchievementController.AchievementId.Bomber, exploded);
                        }
                    }

                    SpawnCircleWaveEffect(ShowTime * 0.75f, orb.transform.position, orb.OrbSprite.color, scale);

                    _hitOrbs.RemoveAt(i);
                    // Steps the index back after the removal so the element that shifted into slot
                    // i is not skipped.
                    i--;
                }
            }
        }
    }
    
    private void OnDrawGizmos()
    {
        Gizmos.color = Color.red;
		Gizmos.DrawWireSphere(transform.position, Value);
    }
}
