/*
 * Exposes the first TrackingManager instance as a static controller, set in Awake before the base
 * setup runs.
 */
using UnityEngine;

public class TrackingController : TrackingManager {

    public static TrackingController controller;

    // Awake override
    public override void Awake() {
        if (!TrackingManager.createdInstance) {
            controller = this;
        }
        base.Awake();
    }
}
