using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Holds a scene name; Update does nothing.
/// </summary>
public class TestSceneLoad : MonoBehaviour
{
    [SerializeField] string sceneName;
    // Update is called once per frame
    void Update()
    {
    }
}
