/*
 * Watches for colliders tagged "Orb" entering this trigger. Ones with an Orb component call
 * OnEnteredVortex, and the rest are despawned through LevelManager.
 */
using UnityEngine;

[RequireComponent(typeof(Collider2D))]
public class DeadZone : MonoBehaviour
{
    #region "Trigger Functions"

    private void OnTriggerEnter2D(Collider2D hitObject)
    {
        if (hitObject.CompareTag("Orb"))
        {
            Orb orb = hitObject.GetComponent<Orb>();

            if (orb != null)
            {
                orb.OnEnteredVortex();
            }
            else
            {
                LevelManager.instance.Despawn(hitObject.transform);
            }
        }
    }

    #endregion

    #region "Gizmo Functions"

    private void OnDrawGizmos()
    {
        if (GetComponent<Collider2D>())
        {
            Gizmos.color = Color.red;
            // The gizmo box matches the size of the collider's bounds.
            Gizmos.DrawWireCube(this.transform.position, GetComponent<Collider2D>().bounds.size);
        }
    }

    #endregion
}
