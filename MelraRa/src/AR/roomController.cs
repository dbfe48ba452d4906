/*
 * Sets up the school room scene and handles leaving it. On start it shows the cursor, and when a
 * session exists it does one of two things. In no-lesson mode it instantiates an object at
 * teacherPlace and limits the board's numbers; otherwise it shows the profile panel, wires the
 * exit button and clears the desk text. ExitSchool logs out in the school app and otherwise loads
 * the Soroban scene, while ExitExampleRoutine stops the abacus animation and re-initialises the
 * board.
 */
using System.Collections;
using System.Collections.Generic;
using AR;
using JetBrains.Annotations;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Utils;

namespace AR
{
    public class RoomController : Singleton<RoomController>
    {
        public SchoolBoard schoolBoard;
        public AbacusAnimator abacusAnimator;
        public Transform teacherPlace;

        [SerializeField]
        private Button exitTapestryBtn;
        
        [SerializeField] [CanBeNull] private TextMeshProUGUI deskText;

        void Start()
        {
            SimpleGameManager.SetCursorVisible(true);
            // Without a session, nothing beyond the cursor is set up.
            if (Session.I != null)
            {
                if (Session.NO_LESSON)
                {
                    Session.I.AssetLoader.InstantiateSchoolDed(DoneInstantiating, teacherPlace.position, teacherPlace.rotation);
                    SetAlloweNumbers(Session.MaxTopicId, Session.I.MaxCapacity);
                }
                else
                {
                    UIPrimeController.I?.ShowProfilePanel(true);
                    exitTapestryBtn?.onClick.AddListener(() => { SchoolSceneManager.I.UnloadScene(); });
                    SetDeskText("");
                }
            }
        }

        public void ExitSchool()
        {
            if (Session.IS_SCHOOL_APP)
            {
                Session.I.LogOut(null, true, false);
                return;
            }

            // OnLoaded then tells the session that the main scene has loaded.
            GameHelper.SceneLoad("Soroban", OnLoaded);
        }

        public void ExitExampleRoutine()
        {
            abacusAnimator.Stop();
            schoolBoard.Init();
        }

        private void DoneInstantiating()
        {
            StartCoroutine(WaitAndHello());
        }

        /// <summary>
        /// The greeting plays at the end of the frame after instantiation, and only when
        /// Session.ShowAnimation is set.
        /// </summary>
        private IEnumerator WaitAndHello()
        {
            yield return new WaitForEndOfFrame();
            if (Session.ShowAnimation)
            {
                SorobanAnimator.I.Hello(null);
            }
        }

        void OnLoaded(AsyncOperation param)
        {
            Session.I.OnMainSceneLoaded(false);
        }

        /// <summary>
        /// Passes the board's static available numbers together with the session capacity.
        /// </summary>
        void SetAlloweNumbers(int themeId, int capacity)
        {
            schoolBoard.SetAllowedNumbers(SchoolBoard.availableNumbers, capacity);
        }

        /// <summary>
        /// deskText is optional; without it the call does nothing.
        /// </summary>
        public void SetDeskText(string text)
        {
            if (deskText != null)
            {
                deskText.text = text;
            }
        }
    }
}
