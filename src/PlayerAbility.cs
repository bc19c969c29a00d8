/*
 * Base class for pooled player abilities. The caller sets ClickedOrb, AbilityOrbType and Value,
 * then calls Fire, which sets Fired and schedules Despawn after ShowTime. LateUpdate keeps the
 * ability on ClickedOrb, so subclass radius casts are centred there. GetOrbsInRadius casts on the
 * orbs layer and passes the hits through FilterOrbsBasedOnType. OnDisable clears the state so a
 * pooled instance starts fresh.
 */
using UnityEngine;
using System.Collections.Generic;

public class PlayerAbility : MonoBehaviour
{
    #region "Public Variables"

    public float ShowTime = 3f;

    [HideInInspector]
    public Orb ClickedOrb;

    [HideInInspector]
    public Orb.OrbType AbilityOrbType;

    /// <summary>
    /// Subclasses use Value as a radius.
    /// </summary>
    [HideInInspector]
    public int Value;

    /// <summary>
    /// Gates the per-frame work in subclasses and lets Despawn act.
    /// </summary>
    [HideInInspector]
    public bool Fired;

    #endregion

    #region "Monobehaviour Functions"

    public virtual void OnEnable()
    {
        Fired = false;
    }

    public virtual void OnDisable()
    {
        Fired = false;

        ClickedOrb = null;
        AbilityOrbType = Orb.OrbType.None;
    }

    #endregion

    #region "Public Functions"

    public virtual void Fire()
    {
        Fired = true;

        // Invoke calls by name, so a subclass's Despawn override is the one that runs.
        Invoke("Despawn", ShowTime);
    }

    public virtual List<Orb> GetOrbsInRadius(float radius, Orb.OrbType filterType)
    {
        // A cast with zero direction and zero distance returns the colliders that overlap the
        // circle.
        RaycastHit2D[] hits = Physics2D.CircleCastAll((Vector2)this.transform.position, radius, Vector2.zero, 0, GameManager.instance.OrbsLayerMask.value);

        return FilterOrbsBasedOnType(hits, filterType);
    }

    public virtual List<Orb> FilterOrbsBasedOnType(RaycastHit2D[] hits, Orb.OrbType filterType)
    {
        List<Orb> foundOrbs = new List<Orb>();

        if (hits.Length > 0)
        {
            for (int i = 0; i < hits.Length; i++)
            {
                if (hits[i].collider.CompareTag("Orb"))
                {
                    Orb orb = hits[i].collider.GetComponent<Orb>();
                    // Hits are dropped if inactive, not visible, the clicked orb itself, a rare
                    // kind, or a dark orb.
                    if (orb != null && orb.gameObject.activeSelf && orb.IsVisible() && orb != ClickedOrb &&
                        orb.RareKind == Ability.AbilityRareKind.None && orb.DarkOrbType == DarkOrb.DarkOrbType.None)
                    {
                        // A filter of None accepts every type.
                        if (orb.Type == filterType || filterType == Orb.OrbType.None)
                        {
                            foundOrbs.Add(orb);
                        }
                    }
                }
            }
        }

        return foundOrbs;
    }

    #endregion

    #region "LateUpdate Functions"

    public virtual void LateUpdate()
    {
        if (ClickedOrb != null)
        {
            this.transform.position = ClickedOrb.transform.position;
        }
    }

    #endregion

    #region "Generate Function"

    public virtual void DrawLine(LineRenderer lineRenderer, Vector3 startPos, Vector3 endPos, int minSegments, float segmentsPerUnit, float randomOffset)
    {
        lineRenderer.enabled = true;

        var distance = Vector3.Distance( startPos, endPos);
        // For example, a distance of 5 at 2 segments per unit gives 10 segments, each 0.5 long; a
        // count below minSegments is raised to it.
        var segmentCount = (Mathf.RoundToInt(segmentsPerUnit* distance));
        segmentCount = segmentCount < minSegments ? minSegments : segmentCount;

        // From here distance holds the length of one segment, not the total distance.
        distance /= segmentCount;

        var vertexDistance = distance;
        var vertexPos = startPos;
          
        lineRenderer.SetVertexCount(segmentCount);
        lineRenderer.SetPosition(0, vertexPos);

        var normalizeVector = Vector3.zero;
        // Only inner vertices are placed here; vertex i sits i segment lengths along the line,
        // with random jitter on x and z only.
        for (var i = 1; i < segmentCount - 1; i++)
        {
            normalizeVector = Vector3.Normalize(endPos - startPos);

            vertexPos = startPos + normalizeVector * vertexDistance;

            vertexPos.x += UnityEngine.Random.Range(-randomOffset, randomOffset);
            vertexPos.z += UnityEngine.Random.Range(-randomOffset, randomOffset);

            lineRenderer.SetPosition(i, vertexPos);

            vertexDistance += distance;
        }
        // The last vertex is set to endPos exactly, so the jitter never moves either end.
        lineRenderer.SetPosition(segmentCount - 1, endPos);
    }

    #endregion
    #region "Spawn Functions"

    public virtual CircleWaveEffect SpawnCircleWaveEffect(float time, Vector3 position, Color color, float maxScale)
    {
        // The effect is taken from the pool by name; Fire runs only if the component is present,
        // so the method can return null.
        CircleWaveEffect circleRef = LevelManager.instance.SpawnPoolRef.Spawn("EffectCircleWave", position,
                                                                              Quaternion.identity).GetComponent<CircleWaveEffect>();
        if (circleRef)
        {
            circleRef.Fire(time, position, color, maxScale);
        }

        return circleRef;
    }
    #endregion
    #region "Despawn Functions"

    public virtual void Despawn()
    {
        // An unfired ability is not returned to the pool here.
        if (Fired)
        {
            LevelManager.instance.SpawnPoolRef.Despawn(this.transform);
        }
    }
    #endregion
}
