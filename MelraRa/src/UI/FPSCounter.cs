/*
 * Debug overlay that shows smoothed frame time, frame rate and the player's position. Update folds
 * each unscaled frame time into a running average. OnGUI formats that average, plus position text
 * read from SimpleGameManager's player, into fpsText.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace UI
{
    public class FPSCounter : Singleton<FPSCounter>
    {
        public Text fpsText;
        [NonSerialized]
        public Vector3 playerPosition;
        [NonSerialized]
        public Vector3 lastGroundPosition;
        private float deltaTime;
        private string positionText="";
        private float sec;
        private float fps;

        void Update()
        {
            // Each frame moves the average 10% toward the newest sample, an exponential moving
            // average that damps single-frame spikes.
            deltaTime += (Time.unscaledDeltaTime - deltaTime) * 0.1f;
        }

        public void OnGUI()
        {
            sec = deltaTime * 1000.0f;
            // e.g. a 0.016 s average shows 16 ms and 62.5 fps.
            fps = (1.0f / deltaTime);
            // The position text is rebuilt only when the player's position or lastGroundPosition
            // differs from the values held in the two fields.
            if (playerPosition != Singleton<SimpleGameManager>.I.player.transform.position || 
                Singleton<SimpleGameManager>.I.player.lastGroundPosition != lastGroundPosition )
            {
                positionText = $"{Singleton<SimpleGameManager>.I.player.transform.position}\n" +
                               $"{Singleton<SimpleGameManager>.I.player.lastGroundPosition}";
            }

            fpsText.text =
                $"{Math.Round(sec, 2)} ms ({Math.Round(fps, 2)} fps)\n{positionText}";
        }
    }

}
