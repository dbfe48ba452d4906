/*
 * Unity helpers: a search for a component across every loaded scene, and a component lookup that
 * returns null when the component is missing.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

// ReSharper disable once CheckNamespace
namespace Utils
{
    static class UnityEx
    {
        public static T FindObjectOfTypeInAnyScene<T>() where T : Object
        {
            // Scenes that are not loaded are skipped. Within each scene, the root objects are
            // searched in order, and inactive children are included.
            foreach (var scene in SceneManager.GetAllScenes()) {
                if (!scene.isLoaded) continue;
                foreach (var rootObject in scene.GetRootGameObjects()) {
                    var retComponent = rootObject.GetComponentInChildren<T>(true);
                    // This uses Unity's object truth test, so a destroyed component does not count
                    // as found.
                    if (retComponent) return retComponent;
                }
            }
            return null;
        }

        /// <summary>
        /// TryGetComponent or null.
        /// </summary>
        public static T GetComponentOrDefault<T>(this Component component) where T : Component
        {
            return component.TryGetComponent(out T c) ? c : null;
        }
    }
}
