/*
 * Base class for pooled visual effects. Each is reparented under LevelManager when enabled.
 * Subclasses override Fire, and Despawn returns the effect to the pool.
 */
using UnityEngine;

public class Effect : MonoBehaviour
{
    #region "Monobehaviour Functions"

    public virtual void OnEnable()
    {
        if (LevelManager.instance)
        {
            transform.parent = LevelManager.instance.transform;
        }
    }

    public virtual void OnDisable()
    {

    }

    #endregion

    #region "Public Functions"

    public virtual void Fire(float time, Vector3 position, Color color, object setValue)
    {

    }

    public virtual void Despawn()
    {
        // Once the object is inactive, a repeated Despawn call does nothing.
        if (this.gameObject.activeSelf)
        {
            LevelManager.instance.Despawn(this.transform);
        }
    }

    #endregion
}
