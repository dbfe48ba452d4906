// Stands in for Vuforia (the 7/8 API as called): the runtime initializes at once and reports it; there is no camera tracking.
using System;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Vuforia
{
    public class VuforiaRuntime
    {
        public enum InitState
        {
            NOT_INITIALIZED,
            INITIALIZED
        }

        public static VuforiaRuntime Instance { get; } = new VuforiaRuntime();

        public InitState InitializationState { get; private set; }

        public void InitVuforia()
        {
            InitializationState = InitState.INITIALIZED;
            VuforiaARController.Instance.initialized?.Invoke();
        }

        // Found by reflection (StopAutoAddVuforia) to unhook it from SceneManager.sceneLoaded.
        private void AttachVuforiaToMainCamera(Scene scene, LoadSceneMode mode) { }
    }

    public class VuforiaARController
    {
        internal Action initialized;

        public static VuforiaARController Instance { get; } = new VuforiaARController();

        public void RegisterVuforiaInitializedCallback(Action callback) => initialized += callback;

        public void UnregisterVuforiaInitializedCallback(Action callback) => initialized -= callback;
    }

    public class VuforiaBehaviour : MonoBehaviour { }
}
