/*
 * Eases the camera each frame toward a target position and an orthographic size, both read from
 * delegates so the targets can keep changing. Update does nothing until Setup has stored both
 * delegates, so the single-value setters only replace a delegate and never start movement by
 * themselves. The fixed-value overloads wrap their argument in a lambda. Both moves use unscaled
 * time, so the camera keeps easing even when the time scale is zero.
 */
using System;
using UnityEngine;

public class CameraMovement : MonoBehaviour {

    private Func<Vector3> GetFollowPosition;
    private Func<float> GetZoom;

    private Camera myCamera;

    /// <summary>
    /// Only Setup sets this flag; calling SetFollowPosition or SetZoom before Setup leaves the
    /// camera still.
    /// </summary>
    private bool setupDone = false;

    private void Start() {
        // HandleZoom needs this, and it reads orthographicSize from it.
        myCamera = GetComponent<Camera>();
    }

    public void Setup(Func<Vector3> GetFollowPosition_Func, Func<float> GetZoom_Func) {
        this.GetFollowPosition = GetFollowPosition_Func;
        this.GetZoom = GetZoom_Func;
        setupDone = true;
    }

    public void SetFollowPosition_Func(Func<Vector3> FollowPosition_Func) {
        this.GetFollowPosition = FollowPosition_Func;
    }

    public void SetFollowPosition(Vector3 followPosition) {
        SetFollowPosition_Func(() => {
            return followPosition;
        });
    }

    public void SetZoom_Func(Func<float> Zoom_Func) {
        this.GetZoom = Zoom_Func;
    }

    public void SetZoom(float zoom) {
        SetZoom_Func(() => {
            return zoom;
        });
    }

    private void Update() {
        if (setupDone) {
            HandleFollow();
            HandleZoom();
        }
    }

    private void HandleFollow() {
        Vector3 followPosition = GetFollowPosition();
        // Copies the camera's own z so the distance and the step below are measured in the XY
        // plane only.
        followPosition.z = transform.position.z;

        float distance = Vector3.Distance(followPosition, transform.position);
        if (distance > 0) {
            // Target direction
            Vector3 dir = (followPosition - transform.position).normalized;
            // Define speed based off distance
            float followSpeed = 4f;

            // The step is distance * 4 * dt, so the camera covers a fixed share of the remaining
            // gap each frame and slows as it nears the target. For example, with distance 10 and
            // dt 0.016 it moves 0.64.
            Vector3 newCameraPosition = transform.position + dir * distance * followSpeed * Time.unscaledDeltaTime;
            // Snap Position if we are going to move past the distance
            if (Vector3.Distance(newCameraPosition, followPosition) > distance) {
                // The new gap is |distance - step|, so this fires only when step > 2 * distance,
                // which means 4 * dt > 2, a frame longer than half a second.
                newCameraPosition = followPosition;
            }

            transform.position = newCameraPosition;
        }
    }

    private void HandleZoom() {
        float zoom = GetZoom();
        float zoomDiff = zoom - myCamera.orthographicSize;
        float zoomSpeed = 2f;

        // Same easing as the follow step. For example, going from size 5 to target 10 with dt 0.02
        // adds 0.2.
        myCamera.orthographicSize += zoomDiff * Time.unscaledDeltaTime * zoomSpeed;

        // The clamp applies only when the size is growing; a shrinking size is not checked against
        // the target here.
        if (zoomDiff > 0 && myCamera.orthographicSize > zoom) {
            myCamera.orthographicSize = zoom;
        }
    }
}
