using System;
using UnityEngine;

namespace UnityStandardAssets.Characters.ThirdPerson
{
    [RequireComponent(typeof (ThirdPersonCharacter))]
    public class ThirdPersonUserControl : MonoBehaviour
    {
        [NonSerialized]
        public bool inputActive = true;

        private ThirdPersonCharacter m_Character;   // A reference to the ThirdPersonCharacter on the object
        private Transform m_Cam;                  // A reference to the main camera in the scenes transform
        private Vector3 m_CamForward;             // The current forward direction of the camera
        private Vector3 m_Move;
        private bool m_Jump;


        private void Start()
        {
            // get the transform of the main camera
            if (Camera.main != null)
            {
                m_Cam = Camera.main.transform;
            }
            else
            {
                Debug.LogWarning(
                    "Warning: no main camera found. Third person character needs a Camera tagged \"MainCamera\", for camera-relative controls.", gameObject);
                // we use world-relative controls in this case, which may not be what the user wants, but hey, we warned them!
            }

            // get the third person character ( this should never be null due to require component )
            m_Character = GetComponent<ThirdPersonCharacter>();
        }


        private void Update()
        {
            // Latched in Update so a press between physics steps is not lost; FixedUpdate clears
            // it after passing it on.
            if (!m_Jump)
            {
                m_Jump = SimpleInput.GetAxis("Jump") > 0f;
            }

            if(Input.GetKeyDown(KeyCode.Escape))
            {
                if (Singleton<SimpleGameManager>.I.isInDialog)
                {
                    Singleton<SimpleGameManager>.I.EndDialog();
                }
                else if (Singleton<SimpleGameManager>.I.isInQuest)
                {
                    Singleton<SimpleGameManager>.I.questPanel.OpenConfirmationPanel();
                }
                else Singleton<SimpleGameManager>.I.OnQuit(false);
            }

            if (Input.GetKeyDown(KeyCode.BackQuote))
            {
                // A missing panel counts as closed, so the cursor is freed; an open panel is about
                // to close, so the cursor is locked again.
                if (Singleton<UI.GameDebugPanel>.I?.isActiveAndEnabled ?? false)
                {
                    SimpleGameManager.SetCursorVisible(false);
                    SimpleGameManager.SetCursorLock(CursorLockMode.Locked);
                }
                else
                {
                    SimpleGameManager.SetCursorVisible(true);
                    SimpleGameManager.SetCursorLock(CursorLockMode.None);
                }
                Singleton<DebugPanelLoader>.I.ToggleTestPanel();
            }
            if(Input.GetKeyDown(KeyCode.F))
            {
                Singleton<SimpleGameManager>.I.Interact();
            }
            if(Input.GetKeyDown(KeyCode.M))
            {
                Singleton<SimpleGameManager>.I.ToggleMap(false);
            }
        }


        // Фиксированное обнавление 
        private void FixedUpdate()
        {
            float h = SimpleInput.GetAxis("Horizontal");
            float v = SimpleInput.GetAxis("Vertical");
            bool crouch = Input.GetKey(KeyCode.C);

            if (m_Cam != null)
            {
                // calculate camera relative direction to move:
                m_CamForward = Vector3.Scale(m_Cam.forward, new Vector3(1, 0, 1)).normalized;
                m_Move = v * m_CamForward + h * m_Cam.right;
            }
            else
            {
                // we use world-relative directions in the case of no main camera
                m_Move = v * Vector3.forward + h * Vector3.right;
            }
            // Halving the vector lowers the forward amount Move receives, so the character walks.
            if (Input.GetKey(KeyCode.LeftShift)) m_Move *= 0.5f;

            // pass all parameters to the character control script
            if (inputActive)
                m_Character.Move(m_Move, crouch, m_Jump);
            else
                m_Character.Move(Vector3.zero, false, false);
            m_Jump = false;
        }
    }
}
