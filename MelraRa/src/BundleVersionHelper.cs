/*
 * On Awake, if the running app version is at least minAppVersion, sets every non-null target
 * GameObject active and every target Behaviour enabled to match active. On older versions nothing
 * changes.
 */
using System;
using UnityEngine;

public class BundleVersionHelper : MonoBehaviour {

    public string minAppVersion;
    public bool active;
    public GameObject[] targets;
    public Behaviour[] targetBehaviours;

	void Awake() {
        Version appVersion = new Version(Application.version);
        Version minVersion = new Version(minAppVersion);
        // The comparison is numeric per component, so 1.2 is below 1.10 and the method returns
        // early.
        if (appVersion.CompareTo(minVersion) < 0) {
            return;
        }
        if (targets != null && targets.Length > 0) ProcessTargets(active);
        if (targetBehaviours != null && targetBehaviours.Length > 0) ProcessTargetBehaviours(active);
    }

    private void ProcessTargets(bool flag) {
        foreach (var target in targets) {
            if (target != null) target.SetActive(flag);
        }
    }

    void ProcessTargetBehaviours(bool flag) {
        foreach (var target in targetBehaviours) {
            if (target != null) target.enabled = flag;
        }
    }
}
