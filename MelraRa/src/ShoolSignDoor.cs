/*
 * Entering this trigger leaves the current game and loads the default school, but only for
 * non-guest, idle sessions in default mode.
 */
using UnityEngine;

public class ShoolSignDoor : MonoBehaviour
{
    private void OnTriggerEnter(Collider other)
    {
        if (!Session.I.IsGuest && !Session.I.IsBusyPlaying && School.NewRoomController.mode == School.Mode.Default)
        {
            SimpleGameManager.I.OnQuit(true);
            Session.I.LoadSchool(School.Mode.Default);
        }
    }
}
