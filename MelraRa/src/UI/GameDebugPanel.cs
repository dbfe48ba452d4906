/*
 * Debug panel for changing quality, camera view distance and vsync, moving the player, and driving
 * homework, tutorial, review and quest flows by hand. OnGUI recomputes on each GUI event which
 * controls are usable, based on whether a SimpleGameManager exists and whether a homework answer
 * can be submitted. The answer buttons submit through NewRoomController using currentResult, which
 * UpdateResult sets.
 */
using System;
using Cysharp.Threading.Tasks;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace UI
{
    public class GameDebugPanel : Singleton<GameDebugPanel>
    {
        public Dropdown qualityDropdown;
        public Slider viewDistanceSlider;
        public Toggle vSyncToggle;
        public GameObject bundlePanel;
        public Toggle[] bundleToggles;
        public int startHideIndex = 0;
        public Transform content;
        public CanvasGroup positionCanvas;
        public InputField xInputField;
        public InputField yInputField;
        public InputField zInputField;
        public Button inputAnswerButton;
        public Text inputAnswerText;
        public Button wrongAnswerButton;
        public Button endHomeworkButton;
        public Button toQuestButton;
        private static Transform PlayerTransform => Singleton<SimpleGameManager>.I.player.transform;
 
        private void Start()
        {
            bundlePanel.SetActive(false);
        }

        public void Show()
        {
            // Syncs the controls to the current quality level and camera far clip plane before the
            // user edits them.
            qualityDropdown.value = QualitySettings.GetQualityLevel();
            viewDistanceSlider.value = Singleton<SimpleGameManager>.I.CinemachineFreeLook.m_Lens.FarClipPlane;
        }

        private void OnGUI()
        {
            // View distance, the quest button and the position inputs are usable only while a
            // SimpleGameManager instance exists.
            viewDistanceSlider.interactable = Singleton<SimpleGameManager>.CheckInstance();
            toQuestButton.gameObject.SetActive(Singleton<SimpleGameManager>.CheckInstance());
            positionCanvas.interactable = viewDistanceSlider.interactable;
            // All three answer controls share one condition: homework mode with the submit button
            // active.
            endHomeworkButton.interactable =
                School.NewRoomController.mode == School.Mode.Homework && 
                Singleton<School.NewRoomController>.I.submitButton.activeSelf;
            inputAnswerButton.interactable = endHomeworkButton.interactable;
            wrongAnswerButton.interactable = endHomeworkButton.interactable;
            // The expected result is appended to the label only while answering is possible.
            inputAnswerText.text =
                "Відповісти правильно " +
                (inputAnswerButton.interactable
                    ? " (" + currentResult + ")"
                    : string.Empty);
        }

        /// <summary>
        /// Expected answer for the current homework question, read by the answer buttons and their
        /// label.
        /// </summary>
        private int currentResult;
        
        public void InputAnswer()
        {
            Singleton<School.NewRoomController>.I.SetCurrentNumber(currentResult);
            Singleton<School.NewRoomController>.I.OnSubmit();
        }
        
        public void InputWrongAnswer()
        {
            // Submits 1 when the expected result is 0 and 0 otherwise, so the number always
            // differs from currentResult.
            Singleton<School.NewRoomController>.I.SetCurrentNumber(currentResult==0?1:0);
            Singleton<School.NewRoomController>.I.OnSubmit();
        }
        
        public void EndHomework()
        {
            Singleton<School.NewRoomController>.I.EndHomework();
            InputAnswer();
        }

        public void ChangeQualityLevel()
        {
            // The call is skipped when that level is already active; true applies expensive
            // changes such as anti-aliasing at once.
            if (QualitySettings.GetQualityLevel() != qualityDropdown.value)
            {
                QualitySettings.SetQualityLevel(qualityDropdown.value, true);
            }
        }
        
        public void ChangeViewDistance()
        {
            if (!Singleton<SimpleGameManager>.CheckInstance()) return;
            Singleton<SimpleGameManager>.I.CinemachineFreeLook.m_Lens.FarClipPlane = viewDistanceSlider.value;
        }

        public void ChangeVSync(bool flag)
        {
            // vSyncCount 1 waits for every vertical blank, and targetFrameRate -1 restores the
            // platform default rate.
            QualitySettings.vSyncCount = flag ? 1 : 0;
            Application.targetFrameRate = -1;
        }
        
        public void PlayerToPosition()
        {
            // Empty fields are written back as 0 so float.Parse gets a number; other non-numeric
            // text still makes it throw.
            if (string.IsNullOrEmpty(xInputField.text))
                xInputField.text = "0";
            
            
            if (string.IsNullOrEmpty(yInputField.text))
                yInputField.text = "0";
            
            
            if (string.IsNullOrEmpty(zInputField.text))
                zInputField.text = "0";

            ToPosition(new Vector3(float.Parse( xInputField.text),float.Parse( yInputField.text),float.Parse( zInputField.text)));
        }

        private static void ToPosition(Vector3 position)
        {
            PlayerTransform.position = position;
            // Velocity is cleared so the player does not keep moving or falling with its old speed
            // after the teleport.
            PlayerTransform.GetComponent<Rigidbody>().velocity = Vector3.zero;
        }

        internal void UpdateResult(int value)
        {
            currentResult = value;
        }

        public void SkipTutorial()
        {
            // Fires TutorialCompleted only if it has subscribers; TakeTutorial instead deletes the
            // FirstLaunch key from PlayerPrefs.
            UITutorialPanel.TutorialCompleted?.Invoke();
        }
        
        public void TakeTutorial()
        {
            PlayerPrefs.DeleteKey("FirstLaunch");
        }

        public void SetActiveBundle(Toggle toggle)
        {
        }

        public void LaunchReview()
        {
            if (Singleton<InAppReviewManager>.CheckInstanceStatic(false))
            {
                Singleton<InAppReviewManager>.I.LaunchPlatformReview();
            }
        }

        public void ShowRandomQuestButton()
        {
            var quests = Singleton<QuestController>.I.GetQuests();
            if (quests.Length==0)
                return;
            
            // Random.Range with int bounds excludes the maximum, so the index runs from 0 to
            // Length-1; e.g. 4 quests give 0–3.
            quests[UnityEngine.Random.Range(0,quests.Length)].ActivateCompleteQuestButton();

        }

        private async UniTask UpdateCurrentBundle(Toggle toggle)
        { 
        }
    }
}
