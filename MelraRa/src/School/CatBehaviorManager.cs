/*
 * Switches the cat between its idle and follow-player behaviors, enabling exactly one of the two
 * components. Feeding is passed on to the idle behavior only while Session.ShowAnimation is set.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

using UnityStandardAssets.Characters.ThirdPerson;

namespace School
{
    public class CatBehaviorManager : Singleton<CatBehaviorManager>
    {
        [SerializeField] CatIdleBehavior catIdleBehavior;
        [SerializeField] CatFollowPlayer catFollowPlayer;

        public void SwitchBehavior()
        {
            if (catIdleBehavior.enabled)
            {
                catIdleBehavior.enabled = false;
                catFollowPlayer.enabled = true;

                // The target is set on every switch because disabling the follower clears it.
                var player = ThirdPersonCharacter.I.transform;
                catFollowPlayer.SetTarget(player);
            }
            else
            {
                catFollowPlayer.enabled = false;
                catIdleBehavior.enabled = true;
            }
        }


        public void FeedCat()
        { 
            if (Session.ShowAnimation)
            {
                catIdleBehavior.FeedCat();
            }
        }
    }
}
