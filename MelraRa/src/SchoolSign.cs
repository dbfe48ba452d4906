using UnityEngine;
using UnityEngine.SceneManagement;

public class SchoolSign : Clickable
{
    /// <summary>
    /// In the AR scene, a click counts only while the camera is at the Library place.
    /// </summary>
    protected override void Clicked(Component[] components)
    {
        if (SceneManager.GetSceneByName("AR").isLoaded)
            if (SceneCamera.Instance.CurrentCameraPlace != SceneCameraPlace.Library)
                return;

        // The school loads only when the sign alone was hit, by a logged-in user who is not busy
        // playing, while the mode is Default.
        if (components != null && components.Length == 1 && components[0] == transform
                                && !Session.I.IsGuest && !Session.I.IsBusyPlaying
                                && School.NewRoomController.mode == School.Mode.Default)
        {
            UIPublicPanel.I.ToggleSocialButton(false);
            Session.I.LoadSchool(School.Mode.Default);
        }
    }
}
