/*
 * Draws the referenced camera's view volume as a yellow editor gizmo: a box when orthographic, a
 * frustum otherwise.
 */
using UnityEngine;

public class GameCamera : MonoBehaviour
{
    public Camera CameraRef;
    
    void OnDrawGizmos()
    {
        // so we can see the camera view frustum in the editor
        if (CameraRef)
        {
            Gizmos.color = Color.yellow;
            Matrix4x4 temp = Gizmos.matrix;
            // Local space of this transform, so shapes below sit at its origin facing along its z
            // axis.
            Gizmos.matrix = Matrix4x4.TRS( transform.position, transform.rotation, Vector3.one );
            
            if (CameraRef.orthographic)
            {
                float spread = CameraRef.farClipPlane - CameraRef.nearClipPlane;
                // E.g. near 1, far 11 give center 6 and depth 10.
                float center = (CameraRef.farClipPlane + CameraRef.nearClipPlane) * 0.5f;
                Gizmos.DrawWireCube(new Vector3(0,0,center),
                                    new Vector3(CameraRef.orthographicSize * 2 * CameraRef.aspect,
                                                CameraRef.orthographicSize * 2,
                                                spread));
            }
            else
            {
                Gizmos.DrawFrustum( Vector3.zero, CameraRef.fieldOfView, CameraRef.farClipPlane, CameraRef.nearClipPlane, CameraRef.aspect );
            }
            
            // Restore so later gizmos don't inherit this transform.
            Gizmos.matrix = temp;
        }
    }
}
