/*
 * Runs the homework and lesson rounds of the abacus scene. It fetches a sequence, plays a
 * countdown, shows each operation with its own step timer, then takes the answer from a numpad,
 * the on-screen abacus or a connected device, scores it, saves it and moves on. In Homework mode
 * the flow is Init, then the camera move, CameraEndCallback, ShowNextSequence, SequenceLoaded and
 * the ReadySteadyGo coroutine, then OnSubmit, SaveResult and AnimationProcessing, which leads to
 * the next sequence, the another-try panel or the exit. Lessons use ShowLessonExample and
 * ReadySteadyGoLesson, and CheckLessonMode hands their results to LessonsController. Update
 * advances the shared timer fields every frame, and the static mode decides which branch each
 * method takes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Api;
using Api.Types;
using AR.Utils;
using DG.Tweening;
using MelraRa;
using MelraRa.ObnoLio;
using MelraRa.TestGame;
using MelraRa.Utils;
using Saves;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Utils;

namespace School {
	/// <summary>
	/// Acts as the ISubmitAcceptor that the numpad is bound to in ShowNumpad, so numpad submissions
	/// come back into OnSubmit.
	/// </summary>
	public class NewRoomController : Singleton<NewRoomController>, ISubmitAcceptor
	{
		/// <summary>
		/// Results already backed up for the current homework. ApplySave replaces the list with the
		/// saved one when the homework id matches, and the whole list is sent with every backup and
		/// with the final write.
		/// </summary>
		public List<HomeworkResult> homeworkResults = new List<HomeworkResult>();

		/// <summary>
		/// When false, Start skips Init and another caller has to run it before any round starts.
		/// </summary>
		public bool onStartupInit = true;
		/// <summary>
		/// True only while ReadySteadyGoLesson is showing the numbers of a mind-mode lesson.
		/// </summary>
		public static bool isMindActive = false;
		public Camera mainCamera;
		public Camera abacusCamera;
		public Camera abacusMultCamera;
		public GameObject anotherTryPanel;
		/// <summary>
		/// Static, so every instance shares it. Default makes Update return at once. Init takes
		/// testMode when there is no Session.
		/// </summary>
		public static Mode mode;
		public Mode testMode;
		public SchoolType[] schoolTypes;
		public AbacusController abacus;

		public GameObject submitButton;

		public GameObject multipleHelpButton;

		private static bool _eabacus;

		/// <summary>
		/// Outside Lesson mode this reads the current homework's flag. The stored value is used
		/// only in lessons, where ShowLessonExample sets it to the opposite of the lesson's mind
		/// flag.
		/// </summary>
		public static bool Eabacus
		{
			get
			{
				if (mode != Mode.Lesson) return HomeworkApi.currentHomework.eabacus; else return _eabacus;
			}
			set
			{
				_eabacus = value;
			}
		}
		/// <summary>
		/// When true the whole sequence is shown as one line with its total time, and the step
		/// loops run a single pass.
		/// </summary>
		private static bool Inline => HomeworkApi.currentHomework.inline;
		/// <summary>
		/// Gates the homework clock in Update. True means neither _timer nor _allTimer advances.
		/// </summary>
		private bool _pauseTimer = true;
			
		/// <summary>
		/// The step countdown: Update adds frame time to _seqTimer and shows _seqTimer /
		/// _currentTimer on the abacus. With _currentTimer at 4, one second in, the bar reads 0.25.
		/// TimerEnd runs once it is reached.
		/// </summary>
		private bool _startTimer;
		private float _seqTimer;
		private float _currentTimer;

		/// <summary>
		/// _currentSeq is the sequence being played. _requestedSeq is the last one passed to
		/// ShowNextSequence, so IsNullSeq can retry the same request; null there means "fetch a new
		/// one".
		/// </summary>
		private Api.Types.GameSequence _currentSeq;
		private Api.Types.GameSequence _requestedSeq;

		/// <summary>
		/// _timer is the time spent on the current sequence and goes into its HomeworkResult.
		/// _startSeqTimer snapshots _allTimer when the operations start, so AnotherTry can rewind
		/// to it. _allTimer is the total compared with the homework playtime.
		/// </summary>
		private float _timer;
		private float _startSeqTimer;
		private float _allTimer;

		private GameType homeworkType => HomeworkApi.currentHomework.HomeworkType;

		/// <summary>
		/// Set once playtime is used up or EndHomework runs. The close itself waits for the next
		/// saved result, when BackupHomework writes every result.
		/// </summary>
		private bool _needClose;
		/// <summary>
		/// True at the start of each freshly fetched sequence, meaning one more try is still open.
		/// AnimationProcessing clears it when it shows the another-try panel, so the next wrong
		/// answer is final.
		/// </summary>
		private bool _needAnotherTry;
		/// <summary>
		/// Running total of the operations shown so far. It is the expected answer that the device
		/// and abacus checks compare against.
		/// </summary>
		private int _result;
		private bool _repeatNeed = false;
		/// <summary>
		/// Index of the operation on display. ReadySteadyGoLesson reads its previous value before
		/// overwriting it.
		/// </summary>
		private int _currentIndex;
		
		private BoardController boardCtrl;

		public UINumpadInput numpadInput;
		public Image numpadBackgroundImage;
		public TMP_InputField displayInput;
		/// <summary>
		/// Seconds given to the current step. The bonus time for a correct answer is derived from
		/// it, and in mind mode it shrinks while the round is paused.
		/// </summary>
		private float _currentDelay;
		/// <summary>
		/// Consecutive correct answers, reset by any wrong one. Every fifth one plays the dance.
		/// </summary>
		private int winStreak;
		public SceneCamera sceneCamera;
		/// <summary>
		/// True while an answer is being taken. While it is set, device digit changes are written
		/// into the answer field.
		/// </summary>
		private bool inputActive;
		/// <summary>
		/// Whether a device was connected when the current sequence started. It decides whether a
		/// wrong answer shows the corrected line.
		/// </summary>
		private bool lastHomeworkConnected;
		/// <summary>
		/// A wrong first try is held here with resultSaved false instead of being backed up.
		/// ReadySteadyGo sets resultSaved to true, which drops the held result when the retry
		/// starts. OnExit saves it if the player leaves first. Null means no sequence has run yet.
		/// </summary>
		private HomeworkResult lastResult;
		private bool? resultSaved;
		/// <summary>
		/// Counts failed sequence loads in a row. A successful load resets it.
		/// </summary>
		private int getSeqErrorCount;
		/// <summary>
		/// Null when the school panel is absent, so every use goes through ?.
		/// </summary>
		private GameObject FeedbackButton => Singleton<UISchoolPanel>.I?.feedbackButton;

		/// <summary>
		/// Nothing runs before a mode is chosen and a homework is set. After that, Enter submits
		/// only while the numpad is visible.
		/// </summary>
		private void Update()
		{
			if (mode == Mode.Default || HomeworkApi.currentHomework == null) return;
			
			if (Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter))
			{
				if (numpadInput.MyObject.activeSelf) numpadInput.OnSubmit();
			}
			
			// The step countdown runs independently of the homework clock below.
			if (_startTimer)
			{
				_seqTimer += Time.deltaTime;
				abacus.SetSeqTimer(_seqTimer / _currentTimer);
				if (_seqTimer >= _currentTimer)
				{
					TimerEnd();
				}
			}

			// Playtime is checked every frame the clock runs, so crossing it marks the round for
			// closing without interrupting it.
			if (!_pauseTimer)
			{
				_timer += Time.deltaTime;
				_allTimer += Time.deltaTime;
				CheckHomeworkTimer();
			}

			// Lessons have no total time, so only homework mirrors the clock and pause state onto
			// the abacus.
			if (mode != Mode.Lesson)
			{
				abacus.SetTime(_allTimer, HomeworkApi.currentHomework.playtime);
				abacus.Pause(_pauseTimer);
			}
		}

		private void CheckHomeworkTimer()
		{
			// This only raises the flag, and only when a Session exists. Without one (test mode)
			// the homework never closes on time.
			if (_allTimer > HomeworkApi.currentHomework.playtime && Session.I != null) _needClose = true;
		}

		/// <summary>
		/// Set on submit so that later device digit changes no longer overwrite the answer.
		/// ReadySteadyGo clears it for the next sequence.
		/// </summary>
		private bool submitPressed = false;

		/// <summary>
		/// Scores the answer on display and gives colour, sound and abacus feedback. In homework it
		/// saves the result, then plays an animation whose end calls AnimationProcessing. needDelay
		/// adds a second before the next sequence. showGrandpaAnim false skips the animation and
		/// the repeated wrong sound. isSkip marks a skipped sequence, which is saved at once.
		/// </summary>
		public void OnSubmit(bool needDelay, bool showGrandpaAnim = true, bool isSkip = false)
		{
			// With a device connected, its hint is switched off and its game ended one second
			// later, after the feedback below has been shown.
			if (ESManager.I.IsSelectedConnected)
				ApiHelper.Invoke(() =>
				{
					TestStepGameManager.DisableHintAndEnd();
				}, 1f);
			
			submitPressed = true;
			// In multiplication rounds TimerEnd also pauses the homework clock, so answering stops
			// the time.
			if (homeworkType == GameType.Mult) TimerEnd();
			submitButton.SetActive(false);
			abacus.SetRepeat(false);
			ShowNumpad(false);
			int currentNumber = GetCurrentNumber();
			HomeworkResult homeworkResult = new HomeworkResult(_currentSeq, currentNumber, _timer, TestStepGameManager.IsWasHint(), !_needAnotherTry && !isSkip);
			DebugEx.Log($"Submit result: {currentNumber}. {homeworkResult.result}\n" + $"CorrectAnswer: {_currentSeq.GetResult() == currentNumber}\n" + $"IsWasHint: {TestStepGameManager.IsWasHint()}\n" + $"_needAnotherTry: {_needAnotherTry}");
			boardCtrl?.SetNumberString(currentNumber.ToString());
			if (homeworkResult.result)
			{
				winStreak++;
				if (homeworkType == GameType.Mult)
				{
					// A correct answer adds time to _allTimer: a fixed 10 in multiplication,
					// otherwise an amount that SorobanUtility.GetBonusTime computes from the step
					// time and the operation count. CheckHomeworkTimer then runs again because the
					// total may now pass playtime.
					_allTimer += 10;
				}
				else
				{
					_allTimer += SorobanUtility.GetBonusTime(_currentDelay, _currentSeq.operations.Length);
				}
				CheckHomeworkTimer();
				boardCtrl?.SetColor(Color.green);
				Singleton<AudioController>.I.PlayCorrectAnswer();
				WalkTimerController.AddMinuteToTimeRemaining();
				// An answer of zero puts no beads on the abacus, so the last column is painted
				// instead of the number.
				if (_currentSeq.GetResult() == 0)
				{
					abacus.PaintLastColumn(abacus.coloredMat);
					// In Lesson mode CheckLessonMode reports the answer and returns true, which
					// skips saving and the animation.
					if (CheckLessonMode(homeworkResult.result, _currentSeq.GetResult(), currentNumber)) return;
				}
				else
				{
					abacus.PaintNumber(false);
					if (CheckLessonMode(homeworkResult.result, _currentSeq.GetResult(), currentNumber)) return;
				}
				if (!isSkip && ESManager.I.IsSelectedConnected)
					TestStepGameManager.ShowHint();
			}
			else
			{
				winStreak = 0;
				boardCtrl?.SetColor(Color.red);
				Singleton<AudioController>.I.PlayWrongAnswer();
				if (CheckLessonMode(homeworkResult.result, _currentSeq.GetResult(), currentNumber)) return;
				// On a final wrong answer the board shows the right result. When a device ran the
				// sequence on the abacus and not every operation was right, it shows the corrected
				// line followed by " = result" in dark red, for example "5 + 3 - 2 = 6".
				if (!_needAnotherTry)
				{
					if (HomeworkApi.currentHomework.HomeworkType != GameType.Mult && lastHomeworkConnected && HomeworkApi.currentHomework.eabacus && !_currentSeq.IsAllCorrect())
					{
						boardCtrl.SetNumberString(_currentSeq.GetCorrectLine() + $" = {_currentSeq.GetResult()}".AddColorTag(new Color32(101, 0, 0, 0)));
					}
					else
					{
						boardCtrl.SetNumberString(_currentSeq.GetResult().ToString());
					}
				}
				else if (HomeworkApi.currentHomework.HomeworkType != GameType.Mult && lastHomeworkConnected && HomeworkApi.currentHomework.eabacus && !_currentSeq.IsAllCorrect())
				{
					// A first wrong try shows only the corrected line, without the result, so the
					// retry still has to be worked out.
					boardCtrl.SetNumberString(_currentSeq.GetCorrectLine() ?? "");
				}

				boardCtrl.SetColor(Color.red);
				if (showGrandpaAnim) Singleton<AudioController>.I.PlayWrongAnswer();
				if (homeworkType != GameType.Mult)
				{
					if (_needAnotherTry)
					{
						// On a first try the wrong number stays on the abacus painted as an error.
						// An empty abacus has only its last column painted.
						if (abacus.currentNumber != 0)
						{
							abacus.Fix();
							abacus.PaintNumber(true);
						}
						else
						{
							abacus.PaintLastColumn(abacus.errorMat);
						}
						if (!isSkip && ESManager.I.IsSelectedConnected)
							TestStepGameManager.ShowNumberHint(0, false);
					}
					else
					{
						// On the final try the device is told the right number and the abacus
						// paints where the answer differs from the result.
						if (!isSkip && ESManager.I.IsSelectedConnected)
							TestStepGameManager.ShowNumberHint((uint)_currentSeq.GetResult());
						boardCtrl.SetColor(QuavivexAppSettings.correctColorAfterError);
						abacus.PaintWrong(_currentSeq.GetResult(), currentNumber);
					}
				}
				else
				{
					abacus.PaintNumber(true);
					if (_needAnotherTry)
					{
						if (!isSkip && ESManager.I.IsSelectedConnected)
							TestStepGameManager.ShowNumberHint(0, false);
					}
					else
					{
						boardCtrl.SetColor(QuavivexAppSettings.correctColorAfterError);
						if (!isSkip && ESManager.I.IsSelectedConnected)
							TestStepGameManager.ShowNumberHint((uint)_currentSeq.GetResult());
					}
				}
			}
			// Cleared before saving so a write callback raised by an earlier answer is not acted
			// on here. BackupHomework may set it again.
			needOnWriteCallback = false;
			SaveResult(homeworkResult, isSkip);
			// Restores the normal 36 by 24 sensor, which ShowInput widens for multiplication.
			mainCamera.gateFit = Camera.GateFitMode.Vertical;
			mainCamera.sensorSize = new Vector2(36f, 24f);
			sceneCamera.SetSmoothCameraPlace(SceneCameraPlace.PreGame);
			abacus.ToggleControllable(false);
			// Every branch ends in AnimationProcessing: after the animation when an animator
			// exists, animations are on and showGrandpaAnim is set, otherwise after a fixed
			// second.
			if (Singleton<SorobanAnimator>.I != null && Session.ShowAnimation && showGrandpaAnim)
			{
				if (homeworkResult.result)
				{
					// The 5th, 10th, 15th... correct answer in a row dances and feeds the cat.
					if (winStreak % 5 == 0)
					{
						Singleton<SorobanAnimator>.I.Dance(0, () =>
						{
							AnimationProcessing(needDelay, homeworkResult, isSkip);
                                    
						});
						Singleton<CatBehaviorManager>.I.FeedCat();
					}
					else
					{
						Singleton<SorobanAnimator>.I.Happy(() =>
						{
							AnimationProcessing(needDelay, homeworkResult, isSkip);
                                    
						});
					}
				}
				else
				{
					Singleton<SorobanAnimator>.I.Angry(() =>
					{
						AnimationProcessing(needDelay, homeworkResult, isSkip);
					});
				}
			}
			else
			{
				StartCoroutine(InvokeAnimationProcessing(needDelay, homeworkResult, isSkip));
			}
		}

		private IEnumerator InvokeAnimationProcessing(bool needDelay, HomeworkResult homeworkResult, bool isSkip)
		{
			yield return new WaitForSeconds(1);
			AnimationProcessing(needDelay, homeworkResult, isSkip);
		}

		/// <summary>
		/// Decides what follows the feedback: the another-try panel, the next sequence, the
		/// deferred close, or a step back in a lesson.
		/// </summary>
		private void AnimationProcessing(bool needDelay, HomeworkResult homeworkResult, bool isSkip)
		{
			// The component may have been destroyed while the animation or delay ran, and Unity's
			// overloaded bool check reports that.
			if (!this) return;
			
			// Outside lessons a first wrong answer opens the panel and clears _needAnotherTry.
			// AnotherTry or Skip carry on from there.
			if (!homeworkResult.result || _repeatNeed)
			{
				if (_needAnotherTry && mode != Mode.Lesson)
				{
					_needAnotherTry = false;
					anotherTryPanel.SetActive(true);
					return;
				}
			}
			if (mode == Mode.Homework)
			{
				// Re-arms the extra try for the sequence that comes next.
				_needAnotherTry = true;
				if (!_needClose)
				{
					_pauseTimer = true;
					if (needDelay)
						this.Invoke(() => ShowNextSequence(), 1f);
					else
						ShowNextSequence();
				}
				else
				{
					// Reached when the round is closing. The close happens here only if the result
					// write finished while the animation queue was still playing.
					if (needOnWriteCallback)
						OnWriteCallback();
				}
			}
			else
			{
				// Any mode other than Homework sends the lesson back to its previous task after
				// half a second.
				this.Invoke(() =>
				{
					Singleton<LessonsController>.I.ReturnPreviousTask(SoundType.Bad);
				}, 0.5f);
			}
		}
		public void OnSubmit(bool needDelay) => OnSubmit(needDelay, true);

		/// <summary>
		/// Only homework is saved. A correct, skipped or final answer is backed up at once. A first
		/// wrong answer is held, so a failed first attempt is not recorded separately from its
		/// retry.
		/// </summary>
		private void SaveResult(HomeworkResult homeworkResult, bool isSkip)
		{
			if (mode == Mode.Homework)
			{
				if (homeworkResult.result || isSkip || !_needAnotherTry)
				{
					resultSaved = true;
					BackupHomework(homeworkResult);
				}
				else
				{
					lastResult = homeworkResult;
					resultSaved = false;
				}
			}
		}

		/// <summary>
		/// When HomeworkApi.CompleteDay is false the scene is left straight away. Otherwise the
		/// statistics panel opens after a second.
		/// </summary>
		private void OnWriteCallback()
		{
			needOnWriteCallback = false;
			if (HomeworkApi.CompleteDay == false)
			{
				OnExit();
			}
			else
			{
				this.Invoke(() =>
				{
					Singleton<UIPrimeController>.I.GoSorobanNewStatPanel(true, Mode.Homework, null);
				}, 1f);
			}
		}
		
		/// <summary>
		/// Stores the result locally together with the total time and commits the sequence. When
		/// the round is closing it also writes every result. If the animator is still playing, the
		/// write callback only sets needOnWriteCallback and AnimationProcessing finishes the close.
		/// </summary>
		private void BackupHomework(HomeworkResult homeworkResult)
		{
			homeworkResults.Add(homeworkResult);
			HomeworkApi.BackupCurrentHomework(HomeworkApi.currentHomework, _allTimer, homeworkResults);
			HomeworkApi.CommitHomeworkGameSeq(_currentSeq, homeworkResult.result);

			if (_needClose && Session.I != null)
			{
				needOnWriteCallback = false;
				HomeworkApi.WriteResult(homeworkResults, (PayloadBase @base) =>
				{
					if (!Singleton<SorobanAnimator>.I.PlayingQueue){
						OnWriteCallback();
					}else{
						needOnWriteCallback = true;
					}
				});
			}
		}

		/// <summary>
		/// With abacus input outside multiplication, the abacus number is passed through
		/// ESUtils.GetWithoutHigh along with the expected result. Homework otherwise parses the
		/// input field, and empty or non-numeric text counts as 0. Lessons read the abacus
		/// directly.
		/// </summary>
		private int GetCurrentNumber()
		{
			if (QuavivexAppSettings.IsAbacusInput && homeworkType != GameType.Mult) return (int)ESUtils.GetWithoutHigh((uint)_currentSeq.GetResult(), (uint)abacus.currentNumber);
			else if (mode == Mode.Homework) return int.TryParse(displayInput.text, out int number) ? number : 0;
			else return abacus.currentNumber;
		}

		/// <summary>
		/// Rewinds the total time to where this sequence started, so the retry doesn't use up
		/// playtime, and replays the same sequence as a repeat.
		/// </summary>
		public void AnotherTry()
		{
			_allTimer = _startSeqTimer;
			ShowNextSequence(_currentSeq);
			anotherTryPanel.SetActive(false);
		}
		
		/// <summary>
		/// Replays the given sequence without rewinding the clock or touching the panel.
		/// </summary>
		public void AnotherTry(GameSequence needSequance)
		{
			ShowNextSequence(needSequance);
		}

		/// <summary>
		/// Submits as a skip with no animation and a one-second delay, so the answer is saved as
		/// final right away.
		/// </summary>
		public void Skip()
		{
			OnSubmit(true, false, true);
			abacus.ResetAbacus();
			anotherTryPanel.SetActive(false);
		}
		
		/// <summary>
		/// Leaves the school scene. It flushes a held wrong answer, ends the device game, resets
		/// camera and mode, then loads the "Soroban" scene.
		/// </summary>
		public void OnExit(bool goStandardGames = false)
		{
			needOnWriteCallback = false;
			if (mode == Mode.Homework && DisplayController.I != null)
			{
				DisplayController.I.board.inputField.gameObject.SetActive(false);
				DisplayController.I.board.numberText.gameObject.SetActive(false);
			}
			
			// resultSaved is false only while a first wrong try is held. Backing it up here may
			// also write the results if the round is closing.
			if (resultSaved != null && resultSaved == false)
			{
				resultSaved = true;
				BackupHomework(lastResult);
			}
			
			if (UILessonPanel.I != null)
			{
				UILessonPanel.I.nullifyLeanWindow.TurnOff();
			}
			
			TestStepGameManager.EndGame();
			mainCamera.gateFit = Camera.GateFitMode.Vertical;
			mainCamera.sensorSize = new Vector2(36f, 24f);
			abacus.SetRepeat(false);
			// Setting Default before the scene loads stops Update from touching the timers and the
			// current homework.
			mode = Mode.Default;
			Session.I.IsHomeworkSet = false;

			Singleton<UIPrimeController>.I?.GoTimerPanel(false);

			GameHelper.SceneLoad("Soroban",
				(operation) =>
				{
					Session.I?.OnMainSceneLoaded(goStandardGames);
				});
		}
		private void PaintCurrentSeq() => abacus.PaintWrong(_result, abacus.currentNumber);
		/// <summary>
		/// The device events subscribed here are removed in OnDestroy.
		/// </summary>
		public override void Start()
		{
			UpdateMode();
			if(onStartupInit) Init();
			ESManager.I.OnDigitsChanged += OnDigitsChanged;
			ESManager.I.OnButtonPressed += OnButtonPressed;
			
		}

		public void Init()
		{
			// Without a Session the scene runs standalone: it takes the inspector testMode and a
			// test homework.
			if (Session.I == null)
			{
				mode = testMode;
				HomeworkApiTest.InitTest();
			}
			// Runs again because the mode may have just changed above.
			UpdateMode();
			ShowNumpad(false);
			if (multipleHelpButton != null) multipleHelpButton.SetActive(mode == Mode.Homework && homeworkType == GameType.Mult);
			switch (mode)
			{
				case Mode.Default:
					abacus.HideTimer();
					abacus.HideMode();
					abacus.ToggleControllable(false);
					break;
				// The saved progress is applied before anything reads the timer. The camera move
				// ends in CameraEndCallback, which starts the first sequence. Multiplication uses
				// the PreGame view, other homework the close view.
				case Mode.Homework:
					Singleton<GameTypeIndicator>.I?.PlaceIndicator(HomeworkApi.currentHomework.GetOldHomeworkType());
					
					ApplySave();
					abacus.SetMode(Eabacus);
					Singleton<UISchoolPanel>.I?.gameObject.SetActive(false);
					FeedbackButton?.SetActive(false);
					UIHint uIHint = FeedbackButton?.GetComponent<UIHint>();
					if (uIHint != null) uIHint.enabled = false;
					abacus.ToggleControllable(false);
					Singleton<DisplayController>.I.GoNumericGame();
					if (homeworkType == GameType.Mult) sceneCamera.SetCameraPlace(SceneCameraPlace.PreGame, CameraEndCallback, CameraSpeed.Normal);
					else sceneCamera.SetCameraPlace(SceneCameraPlace.GameActionCloseView, CameraEndCallback, CameraSpeed.Normal);
					boardCtrl = Singleton<DisplayController>.I.board;
					boardCtrl.DeactivateInput();
					anotherTryPanel.SetActive(false);
					break;
				case Mode.Lesson:
					FeedbackButton?.SetActive(false);
					SceneCamera.Instance.SetCameraPlace(SceneCameraPlace.PreGame, null, CameraSpeed.Fast);
					
					break;
				default:
					// Any other mode value is rejected.
					throw new ArgumentOutOfRangeException();
			}
		}

		/// <summary>
		/// Hooks PaintHint onto the abacus answer check and runs the check once, so the expected
		/// total is painted as a hint. WaitAnswer later clears the whole onCheckAnswer delegate.
		/// </summary>
		public void ShowHint(bool wasHint = true)
		{
			Singleton<LessonsController>.I.wasHint = wasHint;
			abacus.onCheckAnswer += PaintHint;
			abacus.CheckAnswer();
		}
		
		
		/// <summary>
		/// Locks the abacus, then after a second moves the camera to game selection.
		/// ShowLessonExample runs when the move ends.
		/// </summary>
		public void RunLessonState()
		{
			abacus.ToggleControllable(false);
			abacus.SetActiveTimerAndGameMode(false, true);
			this.Invoke(() =>
			{
				SceneCamera.Instance.SetCameraPlace(SceneCameraPlace.GameSelection, ShowLessonExample, CameraSpeed.Fast);
			}, 1f);
		}

		/// <summary>
		/// Builds the lesson's sequence from LessonsController and starts it. With a device
		/// connected, the countdown waits until the device has been set to the needed first number
		/// whenever it already shows digits or the lesson sets the first number.
		/// </summary>
		public void ShowLessonExample()
		{
			void CheckingRealAbacus(GameSequence _sequance)
			{
				if (ESManager.I.GetLastDigits() > 0 || Singleton<LessonsController>.I.setFirst) StartCoroutine(WaitFirstNumberOnEabacus(() => StartCoroutine(ReadySteadyGoLesson(_sequance))));
				else StartCoroutine(ReadySteadyGoLesson(_sequance));
			}
			
			Eabacus = !Singleton<LessonsController>.I.mind;

			GameSequence newSequence = new GameSequence();
			Singleton<LessonsController>.I.CreateCurrentGameSeq(out newSequence);
			
			abacus.SetNumberString("");
			abacus.SetSeqTimer(0f);
			_result = 0;
			Singleton<LessonsController>.I.GetNeedNum();
			if (ESManager.I.IsSelectedConnected)
			{
				TestStepGameManager.ChangeStep(Singleton<LessonsController>.I.CurrentState);
				CheckingRealAbacus(newSequence);
			}
			else
			{
				StartCoroutine(ReadySteadyGoLesson(newSequence));
			}
		}
		
		/// <summary>
		/// StopAllCoroutines ends every coroutine started on this component, not only the
		/// countdown. The step and homework timers are then reset.
		/// </summary>
		public void StopReadySteadyGo()
		{
			StopAllCoroutines();
			_startTimer = false;
			_pauseTimer = true;
			_seqTimer = 0;
			_startSeqTimer = 0f;
			abacus.SetSeqTimer(0f);
			abacus.SetNumberString("");
			abacus.ResetAbacus();
			submitButton.SetActive(false);
		}

		public void Test(int num)
		{
			abacus.AnimateNumber(num);
		}

		/// <summary>
		/// The abacus follows the number only for abacus input outside multiplication. Deactivating
		/// and reactivating the field gives it focus again with the new text.
		/// </summary>
		public void SetCurrentNumber(int number, bool selectAll = false)
		{
			if (QuavivexAppSettings.IsAbacusInput && homeworkType != GameType.Mult) abacus.SetNumber(number);
			displayInput.text = number.ToString();
			if (selectAll)
			{
				displayInput.DeactivateInputField();
				displayInput.ActivateInputField();
			}
		}

		private void OnDestroy()
		{
			if (ESManager.I != null)
			{
				ESManager.I.OnDigitsChanged -= OnDigitsChanged;
				ESManager.I.OnButtonPressed -= OnButtonPressed;
			}
			abacus.onCheckAnswer -= PaintHint; 
		}

		/// <summary>
		/// Resumes an interrupted homework: when the saved id matches, the total time and the saved
		/// result list are restored. Otherwise the list is just cleared.
		/// </summary>
		private void ApplySave()
		{
			SaveManager.InitSaveFile();
			SaveFile save = SaveManager.currentSave;
			homeworkResults?.Clear();
			if (save.last_homework_id == HomeworkApi.currentHomework.id)
			{
				_allTimer = save.last_homework_timer;
				homeworkResults = save.last_homework_result;
			}
			
		}

		private void CheckAnswer(bool obj)
		{
			if (mode == Mode.Homework)
			{
				bool isLastStep = _currentIndex >= _currentSeq.operations.Length - 1;
				if (!Eabacus) return;
				if(homeworkType == GameType.Mult) return;
				if (!isLastStep && !submitButton.activeSelf) PaintCurrentSeq();
				else abacus.ClearPaint();
			}
			else
				PaintCurrentSeq();
		}

		/// <summary>
		/// The camera has settled, so the timer panel opens and the first sequence is requested.
		/// </summary>
		private void CameraEndCallback()
		{
			Singleton<UIPrimeController>.I?.GoTimerPanel(true);
			ShowNextSequence();
		}
		
		/// <summary>
		/// With no sequence, a new one is fetched and the extra try is re-armed. With one, it is
		/// replayed as a repeat. In both cases the board, abacus, timers and submit button are
		/// reset first.
		/// </summary>
		private void ShowNextSequence(GameSequence seq = null)
		{
			if(ESManager.I.IsSelectedConnected)
			{
				TestStepGameManager.EndGame();
			}
			if (homeworkType != GameType.Mult) ShowInput(false);
			_requestedSeq = seq;
			boardCtrl?.ResetColor();
			abacus.ResetAbacus();
			abacus.ClearPaint();
			_pauseTimer = true;
			_timer = 0f;
			_startTimer = false;
			_repeatNeed = false;
			SetDisplayString("");
			submitButton.SetActive(false);
			abacus.SetSeqTimer(0f);
			if (seq == null)
			{
				_needAnotherTry = true;
				HomeworkApi.currentHomework.GetSequance(x => SequenceLoaded(x));
			}
			else
			{
				abacus.SetRepeat(true);
				SequenceLoaded(seq ,true);
			}
		}

		/// <summary>
		/// With setInput true only the board's number string is set. False also shows the board
		/// fields and mirrors the text on the abacus.
		/// </summary>
		private void SetDisplayString(string text, bool setInput = true)
		{
			if (setInput)
				DisplayController.I.board.SetNumberString(text);
			else
			{
				DisplayController.I.board.inputField.gameObject.SetActive(true);
				DisplayController.I.board.numberText.gameObject.SetActive(true);
				DisplayController.I.board.numberText.text = text;
				abacus.SetNumberString(text);
			}
		}
		/// <summary>
		/// Receives the fetched or repeated sequence and starts the matching round coroutine.
		/// </summary>
		private void SequenceLoaded(GameSequence sequence, bool repeat = false)
		{
			if (!this) return;
			
			// Without a Session, or in dev test mode, freshly fetched non-multiplication homework
			// sequences are swapped for a test sequence. Repeats keep theirs.
			if (!repeat && homeworkType != GameType.Mult)
			{
				if (Session.I == null || DevConfig.IsTestMode)
				{
					if(mode != Mode.Lesson)
						sequence = HomeworkApiTest.GetTestSeq();
				}
			}

			
			// A missing sequence shows the offline panel and retries in three seconds.
			if (IsNullSeq(sequence)) return;
			
			
			sequence.InitStartTime(repeat);
			
			if (Application.isEditor)
			{
				DebugEx.Log((float)sequence.GetResult());
			}
			if (mode == Mode.Lesson)
			{
				_result = 0;
				StartCoroutine(ReadySteadyGoLesson(sequence));
			}
			else
			{
				_result = 0;
				StartCoroutine(ReadySteadyGo(sequence));
			}

			if (DebugPanelLoader.CheckInstance(true))
			{
				DebugPanelLoader.I.UpdateResult(sequence.GetResult());
			}
		}

		private bool needOnWriteCallback = false;
		
		/// <summary>
		/// Plays one homework sequence: it starts the device game, counts down, shows each
		/// operation with its timer, tracks the device's answers, then opens the answer input.
		/// Setting resultSaved true here drops a held first wrong try once its retry begins.
		/// </summary>
		private IEnumerator ReadySteadyGo(GameSequence newSequence)
		{
			resultSaved = true;
			submitPressed = false;
			bool mind = !HomeworkApi.currentHomework.eabacus;
			bool isConnected = ESManager.I.IsSelectedConnected;
			lastHomeworkConnected = isConnected;
			
			float ledFirstDelay = 0;
			// A connected device gets the sequence first. Mind homework is started without the
			// device abacus flags.
			if (mode == Mode.Homework && isConnected)
			{
				if (homeworkType == GameType.Mult)
				{
					yield return StartCoroutine(TestGameHelper.StartAndWaitMultHomework(newSequence, true, Inline, false));
				}
				else
				{
					yield return StartCoroutine(TestGameHelper.StartAndWaitHomework(newSequence, !mind, Inline, !mind));
				}
				ledFirstDelay = TestStepGameManager.GetLedFirstDelay();
			}

			FeedbackButton?.SetActive(false);
			int hBase = HomeworkApi.currentHomework.@base;
			int hStartNum = HomeworkApi.currentHomework.start_number ?? 0;
			// Narration is built only outside the school app, not inline, and when
			// AudioController.CheckNeedSound asks for it.
			Singleton<AudioController>.I.CreateAudioArray(newSequence.operations, !Session.IS_SCHOOL_APP && !Inline && Singleton<AudioController>.I.CheckNeedSound(newSequence.operations, hBase, hStartNum));
			_currentSeq = newSequence;
			if (homeworkType == GameType.Mult) ShowInput(true);
			// The device countdown waits the LED delay, then plays beeps over 4 seconds. Without a
			// device it takes 2.5 seconds and clears the abacus midway.
			if (mode == Mode.Homework && isConnected)
			{
				yield return new WaitForSeconds(ledFirstDelay);
				Singleton<AudioController>.I.PlayShortBeep();
				yield return new WaitForSeconds(1f);
				Singleton<AudioController>.I.PlayShortBeep();
				yield return new WaitForSeconds(1f);
				Singleton<AudioController>.I.PlayLongBeepES();
				yield return new WaitForSeconds(2);
			}
			else
			{			
				yield return new WaitForSeconds(0.5f);
				Singleton<AudioController>.I.PlayShortBeep();
				yield return new WaitForSeconds(1f);
				abacus.ResetAbacus();
				Singleton<AudioController>.I.PlayShortBeep();
				yield return new WaitForSeconds(1f);
				Singleton<AudioController>.I.PlayLongBeep();
			}
			// The clock starts here, and the snapshot lets AnotherTry rewind to this point.
			_pauseTimer = false;
			_startSeqTimer = _allTimer;
			var operations = _currentSeq.operations;
			int length = Inline ? 1 : operations.Length;
			bool forceSubmit = false;
            
			if (homeworkType != GameType.Mult)
			{
				for(int i = 0; i < length; i++)
				{
					// When the player works on the device abacus, each step waits until the device
					// reaches step i. Before the last step the device is also told to time out on
					// a match.
					if (isConnected && mind == false)
					{
						if (i == length - 1) TestStepGameManager.SetTimeoutMatch();
						yield return StartCoroutine(TestGameHelper.WaitStep(i));
					}
					else if (!isConnected && i != 0 && operations[i].GetNumber() == operations[i-1].GetNumber())
					{
						SetDisplayString("");
						yield return new WaitForSeconds(0.5f); 
					}
					_currentIndex = i;
					// Inline gets the total time of the sequence. A connected device adds
					// AppSettings.correctedTime.
					_currentDelay = Inline ? _currentSeq.GetTotalTime() : operations[i].GetSeconds();
					if (isConnected)
					{
						_currentDelay += AppSettings.correctedTime;
					}
					StartTimer(_currentDelay);
					string nextNumber = Inline ? _currentSeq.GetLine() : operations[i].operation;
					SetDisplayString(nextNumber);
					// Operations 5, -2 and +4 leave _result at 5, then 3, then 7.
					_result += Inline ? _currentSeq.GetResult() : operations[i].GetNumber();
					if(Inline == false) Singleton<AudioController>.I.PlaySequenceItem(i);
					if (isConnected)
					{
						// Inline on the device: every operation shares the single time budget.
						// With 6 seconds and 4 used, 2 remain for the next step. Once nothing is
						// left, the device is moved to the last step, a hint is recorded and the
						// remaining operations are marked wrong.
						if (Inline && mind == false)
						{
							int inlineResult = 0;
							float startTime = Time.realtimeSinceStartup;
							for (int j = 0; j < operations.Length; j++)
							{
								inlineResult += operations[j].GetNumber();
								int lastStep = operations.Length - 1;
								float delay = _currentDelay - (Time.realtimeSinceStartup - startTime);
								if (delay > 0)
								{
									yield return StartCoroutine(TestGameHelper.WaitStep(j));
									yield return StartCoroutine(TestGameHelper.WaitAnswer(inlineResult, delay, j == lastStep));
									
								}
								else
								{
									if (TestStepGameManager.GetCurrentStepIndex() != lastStep)
									{
										yield return StartCoroutine(TestGameHelper.WaitStep(lastStep));
									}
									TestStepGameManager.WasHint = true;
									for (int k = j; k < operations.Length; k++)
									{
										operations[k].correct = false;
									}
									break;
								}
								operations[j].correct = TestStepGameManager.GetStep(j).correct;
							}
						}
						else if (mind)
						{
							float startTime = Time.realtimeSinceStartup;
							// In mind mode time stops while the nullify window is open or the
							// device isn't zero. With 5 seconds and a pause after 2, _currentDelay
							// becomes 3, and the clock restarts on resume.
							yield return new WaitUntil(() =>
							{
								bool pause = Singleton<UILessonPanel>.I.CheckNulifyWindow() || TestStepGameManager.CurrentValue != 0;
								if (_pauseTimer != pause)
								{
									_pauseTimer = pause;
									if (_pauseTimer)
									{
										_currentDelay -= Time.realtimeSinceStartup - startTime;
									}
									else
									{
										startTime = Time.realtimeSinceStartup;
									}
									Debug.Log("_currentDelay: " + _currentDelay);
								}
								
								return _pauseTimer == false && Time.realtimeSinceStartup - startTime >= _currentDelay;
							});
						}
						else
						{
							// A step whose time earlier overruns have reduced to zero marks it and
							// every later operation wrong and forces a submit after the loop.
							if (operations[i].time <= 0)
							{
								for (int j = i; j < operations.Length; j++)
								{
									operations[j].correct = false;
								}
												
								forceSubmit = true;
								break;
							}
							
							// Waits for the device to show the running total within the step time
							// plus its bonus allowance.
							yield return StartCoroutine(TestGameHelper.WaitAnswer(_result, AppSettings.GetWithBonusTime(_currentDelay), i == length - 1, false, true));
							var step = TestStepGameManager.GetStep(i);
							operations[i].correct = step.correct;
							if (step.correct)
							{
								operations[i].answerTime = step.correctTime;
							}
							else
							{
								// A step the device flagged wrong still counts if the device now
								// shows the total, timed from the step's start. Otherwise it is
								// charged the full allowance.
								step.correct = TestStepGameManager.CurrentValue == _result;
								if (!step.correct)
								{
									operations[i].answerTime = (int) (AppSettings.GetWithBonusTime(_currentDelay) * 1000f);
								}
								else
								{
									operations[i].answerTime = (int) (ESUtils.GetNowUnixTime() - step.startStepTime);
								}
							}
							if (!step.correct)
							{
								TestStepGameManager.WasHint = true;
							}
							// Keeps the answer time between 0 and the operation's time with bonus.
							operations[i].answerTime =
								(int) Mathf.Clamp(operations[i].answerTime, 0f, AppSettings.GetWithBonusTime(operations[i].time));
                                    
							// Moves the time left over, or overrun, on this step into later steps.
							ApplyBonusTime(_currentSeq, i);
							ESMonitor.I.ScreenLog(operations);
						}
					}
					else
					{
						yield return new WaitForSeconds(_currentDelay);
					}
				}
				// Mind on a device: the nullify window closes and the device must be back at step
				// 0 before "=" shows. Abacus input then copies the device value onto the abacus.
				if (isConnected)
				{
					if (mind && !Inline)
					{
						TestGameHelper.NullifyWindowTurn(false);
						yield return StartCoroutine(TestGameHelper.WaitStep(0));
						SetDisplayString("=");
					}
					if (QuavivexAppSettings.IsAbacusInput && homeworkType != GameType.Mult)
						abacus.AnimateNumber(TestStepGameManager.CurrentValue);
				}
				// The clock stops while answering. The submit button appears only for abacus
				// input.
				_pauseTimer = true;
				ShowInput(true);
				SetDisplayString("=");
				submitButton.SetActive(QuavivexAppSettings.IsAbacusInput);
				abacus.ToggleControllable(true);
			}
			else
			{
				// Multiplication: the expected answer is the whole product. The first factor goes
				// on the abacus, "x" and the second factor go on its display, and the answer
				// window is the homework's multTime.
				_result = _currentSeq.GetResult();
				int currentNumber = _currentSeq.GetMultNumber();
				if (isConnected)
				{
					yield return StartCoroutine(TestGameHelper.WaitStep(0));
					abacus.AnimateNumber(currentNumber);
					ShowNumpad(true);
					abacus.SetNumberString($"x {_currentSeq.GetMultTwoNumber()}");
					SetCurrentNumber(TestStepGameManager.CurrentValue);
				}
				else
				{
					abacus.AnimateNumber(currentNumber);
					ShowNumpad(true);
				}
				StartTimer(HomeworkApi.currentHomework.multTime);
				abacus.SetNumberString($"x {_currentSeq.GetMultTwoNumber()}");
				submitButton.SetActive(false);
			}
			// A connected device prefills the answer with its value and gives the field focus.
			if (isConnected)
			{
				SetCurrentNumber(TestStepGameManager.CurrentValue, true);
			}

			if (forceSubmit)
			{
				OnSubmit();
			}
		}
		
		/// <summary>
		/// Moves the time saved or overrun on operation index onto later operations. Example with
		/// bonusTime 0.5: time 4000 and answerTime 1000 give 3000 left. That is capped at the
		/// operation's own time and added to the last operation only. Overruns are floored at -2000
		/// and taken from the last operation first. If that operation has 1500, it drops to 0 and
		/// the remaining -500 moves to the one before it, never going earlier than index + 1.
		/// </summary>
		private void ApplyBonusTime(GameSequence seq, int index)
		{
			var operation = seq.operations[index];
			
			var remainder = operation.time - operation.answerTime;
			var threshold = operation.time * AppSettings.bonusTime;
			var transfer = -(int)threshold;
			if (remainder < transfer)
			{
				remainder = transfer;
			}

			if (remainder > operation.time)
			{
				remainder = operation.time;
			}
			
			for (int i = seq.operations.Length - 1; i > index; i--)
			{
				var dependOperation = seq.operations[i];
				var oldTime = dependOperation.time;
				dependOperation.time += remainder;
				if (dependOperation.time < 0)
				{
					dependOperation.time = 0;
					remainder += oldTime - dependOperation.time;
				}
				else
				{
					remainder = 0;
				}

				if (remainder >= 0) break;
			}
		}

		/// <summary>
		/// A device button press submits only while the submit button is showing.
		/// </summary>
		private void OnButtonPressed(TorleLix soroban, int count)
		{
			if (submitButton.activeSelf)
			{
				OnSubmit();
			}
		}

		/// <summary>
		/// In homework before submission: while input is open the device value becomes the answer.
		/// In mind homework outside multiplication, a nonzero value opens the nullify window and
		/// zero closes it. ReadySteadyGo's mind wait reads that window to pause.
		/// </summary>
		private void OnDigitsChanged(TorleLix soroban, int value)
		{
			if (mode == Mode.Homework && submitPressed == false)
			{
				if (inputActive)
				{
					SetCurrentNumber(value, true);
					if (QuavivexAppSettings.IsAbacusInput && homeworkType != GameType.Mult)
						abacus.AnimateNumber(value);
				}
				else if (HomeworkApi.currentHomework.HomeworkType != GameType.Mult && !HomeworkApi.currentHomework.eabacus)
				{
					if (value != 0)
					{
						UILessonPanel.SetNullifyWindowText(0);
						TestGameHelper.NullifyWindowTurn(true);
					}
					else if (Singleton<UILessonPanel>.I.CheckNulifyWindow())
					{
						TestGameHelper.NullifyWindowTurn(false);
					}
				}
			}
		}

		/// <summary>
		/// Plays one lesson sequence and waits for each step according to the lesson action type.
		/// With a device it submits on its own at the end.
		/// </summary>
		private IEnumerator ReadySteadyGoLesson(GameSequence newSequence)
		{
			TestStepGameManager.ResetWasHints();
			bool isConnected = ESManager.I.IsSelectedConnected;
			FeedbackButton?.SetActive(false);
			Singleton<AudioController>.I.CreateAudioArray(newSequence.operations, false);
			_currentSeq = newSequence;
			// With setFirst the first operation counts as already on the abacus. It is added to
			// _result without being shown or waited on.
			bool setfirst = Singleton<LessonsController>.I.setFirst;
			if (!setfirst) abacus.ResetAbacus();
			if (isConnected)
			{
				yield return new WaitUntil(() => TestStepGameManager.CheckLessonReadyState());
			}else{
				yield return new WaitForSeconds(0.5f);
			}
			_pauseTimer = false;
			_startSeqTimer = _allTimer;
			var operations = _currentSeq.operations;
			bool mind = Singleton<LessonsController>.I.mind;
			isMindActive = mind;
			float hintTime = Singleton<LessonsController>.I.GetHintTime();
			bool inLine = Singleton<LessonsController>.I.inLine;
			TypeAction type = Singleton<LessonsController>.I.CurrentAction();
			int length = inLine ? 1 : operations.Length;
			if (isConnected)
			{
				abacus.ToggleControllable(false);
			}
			else
			{
				abacus.ToggleControllable(!mind);
			}
			abacus.SetActiveSeqTimer(type != TypeAction.Abacus);
			
			for(int i = 0; i < length; i++)
			{
				float currentDelay = 0;
				if (setfirst && i == 0)
				{
					_result += inLine ? _currentSeq.GetResult() : operations[i].GetNumber();
				}
				else
				{
					// _currentIndex still holds the previous step here, so paint is cleared only
					// after the last step of the earlier run.
					if (operations[i].GetNumber() != 0 && Eabacus && !inLine && !(_currentIndex < _currentSeq.operations.Length - 1))
					{
						abacus.ClearPaint();
					}
					_currentIndex = i;
					currentDelay = inLine ? _currentSeq.GetTotalTime() : operations[i].GetSeconds();
					int currentNumber = abacus.currentNumber;
					if (isConnected && mind == false)
					{
						// With setFirst the device step numbers are one behind the operation
						// index, because the first operation is never shown.
						yield return new WaitUntil(() => TestStepGameManager.CheckCurrentStepLesson(i - (setfirst ? 1 : 0)));
						// The step's hint comes when its time is up, as TestGameHelper.WaitStep starts it.
						TestGameHelper.StartTimer();
					}
					StartTimer(currentDelay);
					string nextNumber = inLine ? _currentSeq.GetLine() : operations[i].operation;
					abacus.SetNumberString(nextNumber);
					_result += inLine ? _currentSeq.GetResult() : operations[i].GetNumber();
					// The hint comes hintTime seconds before the step time runs out: 6 and 2 give
					// a hint after 4 seconds. With hintTime 0 the value is 0, and WaitAnswer shows
					// no hint.
					float newHintTime = hintTime > 0 ? currentDelay - hintTime : 0f;
					if (!inLine) Singleton<AudioController>.I.PlaySequenceItem(i);
					if (mind)
					{
						float startTime = Time.realtimeSinceStartup;
						yield return new WaitUntil(() => Time.realtimeSinceStartup - startTime >= currentDelay && !Singleton<UILessonPanel>.I.CheckNulifyWindow());
						
					}else
					{
						// Abacus steps have no time limit and wait for the right number. AbacusE
						// steps only wait their time.
						if (type == TypeAction.Abacus)
						{
							yield return StartCoroutine(WaitAnswer(newHintTime));
							abacus.SetNumberString("");
							if (isConnected)
							{
								yield return new WaitForSeconds(0.25f);
							}
						}
						else if(type == TypeAction.AbacusE)
						{
							yield return new WaitForSeconds(currentDelay);
							
							abacus.SetNumberString("");
							yield return new WaitForSeconds(0.25f);
						}
					}
				}
			}
			isMindActive = false;
			_pauseTimer = true;
			_startTimer = false;
			abacus.SetSeqTimer(0f);
			abacus.SetNumberString("=");
			// The answer goes on the abacus: a mind step locked it for the numbers.
			abacus.ToggleControllable(!isConnected);
			// With a device the answer is submitted automatically. Mind lessons first close the
			// nullify window and wait for the device to return to step 0.
			if (isConnected)
			{
				if (mind)
				{
					TestGameHelper.NullifyWindowTurn(false);
					yield return new WaitUntil(() => TestStepGameManager.CheckCurrentStepLesson(0));
				}
				
				Singleton<LessonsController>.I.wasHint = TestStepGameManager.IsWasHint();
				OnSubmit();
			}
			submitButton.SetActive(true);
		}

		/// <summary>
		/// With a device connected, waits until it shows _result. Otherwise it polls every frame,
		/// shows one hint after hintTimer seconds, and when the abacus matches clears the whole
		/// onCheckAnswer delegate and the paint.
		/// </summary>
		private IEnumerator WaitAnswer(float hintTimer)
		{
			if (ESManager.I.IsSelectedConnected)
			{
				yield return new WaitUntil(() => TestStepGameManager.CurrentValue == _result);
			}
			else
			{
				float myTimer = 0;

				bool needHint = true;
				while (_result != abacus.currentNumber)
				{
					if (needHint && hintTimer > 0 && myTimer > hintTimer)
					{
						needHint = false;
						ShowHint();
					}
					myTimer += Time.deltaTime;
					yield return null;
				}
				abacus.onCheckAnswer = null;
				abacus.ClearPaint();
			}
		}

		/// <summary>
		/// Records inputActive and toggles the numpad parts. With abacus input the field is shown
		/// read-only, since the abacus gives the answer.
		/// </summary>
		private void ShowNumpad(bool flag)
		{
			inputActive = flag;
			numpadInput?.gameObject.SetActive(flag);
			displayInput?.gameObject.SetActive(flag);
			numpadBackgroundImage?.gameObject.SetActive(flag);
			if (flag && numpadInput != null && displayInput != null)
			{
				numpadInput?.Init(displayInput, this);
				if (!QuavivexAppSettings.IsAbacusInput)
					displayInput.ActivateInputField();
				else
					displayInput.interactable = false;
			}
		}

		/// <summary>
		/// Outside multiplication, opening input moves the camera to the abacus or shows the
		/// numpad, and closing returns to the close view and restores the menu panels.
		/// Multiplication widens the sensor, aims at the multiplication camera and passes the
		/// expected answer to the numpad.
		/// </summary>
		private void ShowInput(bool flag)
		{
			if (homeworkType != GameType.Mult)
			{
				abacus.SetDisplay(false);
				if (flag)
				{
					if (QuavivexAppSettings.IsAbacusInput)
					{
						sceneCamera.SetCameraForce(abacusCamera.transform);
						inputActive = true;

					}
					else
					{
						ShowNumpad(true);
					}
				}
				else
				{
					if (Session.ShowAnimation)
						sceneCamera.SetSmoothCameraPlace(SceneCameraPlace.GameActionCloseView);
					else
						sceneCamera.SetCameraPlaceForce(SceneCameraPlace.GameActionCloseView);
				}
				
				UpdateMode();
				
				if (flag)
					Singleton<UIPrimeController>.I?.UpdateActiveAll(false);
				else
				{
					Singleton<UIPrimeController>.I?.ShowProfilePanel(true);
					Singleton<UIPrimeController>.I?.homeworkPanel.gameObject.SetActive(true);
				}
			}
			else
			{
				abacus.SetDisplay(true);
				abacus.ToggleControllable(false);
				if (flag)
				{
					mainCamera.gateFit = Camera.GateFitMode.Vertical;
					mainCamera.sensorSize = new Vector2(40.62f, 24f);
					sceneCamera.SetCameraForce(abacusMultCamera.transform);
				}
				if (boardCtrl != null)
				{
					boardCtrl.ResetColor();
					if (!QuavivexAppSettings.IsAbacusInput)
					{
						if (flag)
							boardCtrl.ActivateInput();
						else
							boardCtrl.DeactivateInput();
					}
				}
				if (numpadInput != null)
				{
					if (flag)
						numpadInput.SetCorrectAnswer(_result);
					else
						numpadInput.gameObject.SetActive(false);
				}
			}
		}

		/// <summary>
		/// Starts the step countdown that Update advances.
		/// </summary>
		private void StartTimer(float seconds)
		{
			_seqTimer = 0;
			_startTimer = true;
			_currentTimer = seconds;
		}

		/// <summary>
		/// Each school type is active only when its mode matches the current one.
		/// </summary>
		private void UpdateMode()
		{
			foreach (var schoolType in schoolTypes)
			{
				schoolType.SetActive(schoolType.mode == mode);
			}
		}

		/// <summary>
		/// In multiplication the step time is the whole answer window, so it also stops the
		/// homework clock.
		/// </summary>
		private void TimerEnd()
		{
			_startTimer = false;
			if (homeworkType == GameType.Mult)
			{
				_pauseTimer = true;
			}
		}

		public void OnSubmit()
		{
			OnSubmit(true);
		}
		

		/// <summary>
		/// Doesn't interrupt audio already playing. Before any sequence exists, the homework's
		/// allowed multiplier is read instead.
		/// </summary>
		public void OnHelp()
		{
			if (Singleton<AudioController>.I.ASource.isPlaying == false)
			{
				int multiplier = _currentSeq?.GetMultTwoNumber() ?? HomeworkApi.currentHomework.GetAllowedMultiplier();
				Singleton<AudioController>.I.PlayMultiplyHelp(multiplier);
			}
		}
		
		/// <summary>
		/// Always hides the submit button. In lessons it reports the answer, then continues the
		/// lesson or goes back a task. A true result tells OnSubmit to stop there.
		/// </summary>
		private bool CheckLessonMode(bool result, int seqAnswer, int inputAnswer)
		{
			submitButton.SetActive(false);
			if (mode == Mode.Lesson)
			{
				Session.I?.RequestWriteResult(Singleton<LessonsController>.I.GetCurrentState(), seqAnswer, inputAnswer);
				if (result)
				{
					_pauseTimer = true;
					_allTimer = 0;
					Singleton<LessonsController>.I.ContinueLesson();
				}
				else
				{
					Singleton<LessonsController>.I.ReturnPreviousTask(SoundType.Bad);
				}
				return true;
			}
			return false;
		}

		/// <summary>
		/// The multiplication clock pauses while a hint shows. The hint paint is drawn only outside
		/// homework.
		/// </summary>
		private void PaintHint(bool obj)
		{
			if (homeworkType == GameType.Mult) _pauseTimer = true;
			if (mode != Mode.Homework)
				abacus.PaintWrong(_result, abacus.currentNumber, abacus.hintMat);

		}

		/// <summary>
		/// Opens the nullify window and waits for the device to show the lesson's needed number. It
		/// closes the window and waits half a second before the callback.
		/// </summary>
		private IEnumerator WaitFirstNumberOnEabacus(Action callback)
		{
			yield return new WaitUntil(() => TestStepGameManager.CheckLessonReadyState());
			UILessonPanel.I.SetNullifyWindowText();
			TestGameHelper.NullifyWindowTurn(true);
			int needNum = Singleton<LessonsController>.I.GetNeedNum();
			yield return new WaitUntil(() => ESManager.I.GetLastDigits() == needNum);
			TestGameHelper.NullifyWindowTurn(false);
			yield return new WaitForSeconds(0.5f);
			callback?.Invoke();
		}

		/// <summary>
		/// On a null sequence or null operations it shows the offline panel with an exit button,
		/// logs the count and retries _requestedSeq in 3 seconds, where null fetches a new
		/// sequence. On success it resets the count and hides the panel.
		/// </summary>
		private bool IsNullSeq(GameSequence sequence)
		{
			if (sequence == null || sequence.operations == null)
			{
				Singleton<UIPrimeController>.I?.GoOfflinePanel(true);
				Singleton<UIPrimeController>.I.offlinePanel.ChangePingText("error_request");
				Singleton<UIPrimeController>.I.offlinePanel.ShowExitButton();
				getSeqErrorCount++;
				DebugEx.LogException(new Exception($"CurrentSequenceResponse or operations == null, Errors: {getSeqErrorCount}"));
				this.Invoke(() => ShowNextSequence(_requestedSeq), 3);
				return true;
			}
			else
			{
				getSeqErrorCount = 0;
				Singleton<UIPrimeController>.I?.GoOfflinePanel(false);
				return false;
			}
		}

		/// <summary>
		/// Uses up the remaining playtime. The round closes after the next saved answer.
		/// </summary>
		public void EndHomework()
		{
			_allTimer = HomeworkApi.currentHomework.playtime;
			_needClose = true;
		}
	}
}
