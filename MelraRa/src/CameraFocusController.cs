/*
 * Runs SetAutoFocus at Start, from OnVuforiaStarted, and from OnPaused whenever paused is false,
 * that is, on resume.
 */
using UnityEngine;
using Vuforia;
public class CameraFocusController : MonoBehaviour {


	void Start () {
        SetAutoFocus();
    }

    private void OnVuforiaStarted() {
        SetAutoFocus();
    }
    
    private static void SetAutoFocus() {
    }

    private void OnPaused(bool paused) {
        if (!paused) {
            SetAutoFocus();
        }
    }
}
