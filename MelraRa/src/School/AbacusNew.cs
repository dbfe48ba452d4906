/*
 * Turns pointer and touch events into bead movement on a 3D abacus. Each screen point is raycast
 * twice: against the "Abacus" layer to find the bead under the finger, and against the
 * "AbacusPlane" layer to get a world point on the board. During a drag, a dictionary keyed by
 * pointer id tracks which bead each finger moves, and the plane-space vertical delta moves it.
 * After a drag, or after fixAbacusDelay seconds with no input following any move, the columns read
 * their values back from bead positions. A long leftward swipe clears any NullifyArea colliders
 * along its path. Init gives each column's beads their travel ranges, values and neighbour links.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using TeacherPro;
using Tymski;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace School {
	public class AbacusNew : Singleton<AbacusNew> {
		public Text resultText;
		public RectTransform testMarker;
		public Transform abacusPlane;
		public AbacusController abacusController;
		public Camera abacusCamera;
		public float fixAbacusDelay = 0.5f;
		/// <summary>
		/// Counts seconds with no mouse button or touch held; any contact resets it to zero.
		/// </summary>
		private float _timer;
		/// <summary>
		/// Set on pointer down and cleared when a drag begins, so a press that turns into a drag is
		/// not also handled as a click in OnPointerUp.
		/// </summary>
		private bool _clickActive;
		private AbacusKnuckle _clickedKnuckle;
		private int _abacusLayerMask;
		private int _abacusPlanelayerMask;
		private bool _isResultText;

		/// <summary>
		/// Keyed by pointer id so that each finger moves its own bead.
		/// </summary>
		private readonly Dictionary<int, AbacusKnuckle> _knuckles =
			new Dictionary<int, AbacusKnuckle>();

		/// <summary>
		/// Set whenever a bead actually moves; Update consumes it to snap the abacus once input has
		/// been idle.
		/// </summary>
		private bool _needFix;

		/// <summary>
		/// Screen x in pixels at drag start and end, compared in CheckDirectionAndLength.
		/// </summary>
		public float fingerDownPosition;
		public float fingerUpPosition;

		[SerializeField] private Vector3 startPointV;
		[SerializeField] private Vector3 endPointV;

		/// <summary>
		/// Measured in screen pixels: a drag from x = 900 to x = 400 spans 500 &gt; 400 and counts
		/// as a swipe.
		/// </summary>
		[SerializeField] private float minDistanceSwipe = 400;

		[SerializeField] private NullifyArea col1;
		public bool clearPaint = true;

		[UsedImplicitly]
		public void OnDrag(BaseEventData data) {
			abacusController.dragMode = true;
			var ped = (PointerEventData) data;
			if (testMarker != null)
				testMarker.anchoredPosition = ped.position;

			var delta = GetAbacusDelta(ped);
			var knuckle = GetKnuckleFromRaycast(ped, out var hit);
			var mousePosition = GetWorldPosition(ped.position);

			// Offset from the bead's hit point to the pointer's point on the board plane.
			if (knuckle != null)
				knuckle.pressPos = mousePosition - hit.point;

			// delta.y holds the plane-local z difference packed by GetAbacusDelta.
			KnuckleMove(ped, knuckle, delta.y, mousePosition);
		}

		[UsedImplicitly]
		public void OnBeginDrag(BaseEventData data) {
			var ped = (PointerEventData) data;
			fingerDownPosition = ped.position.x;
			startPointV = GetWorldPosition(ped.position);
			_clickActive = false;
			if (clearPaint)
				abacusController.ClearPaint();
		}

		[UsedImplicitly]
		public void OnEndDrag(BaseEventData data) {
			var ped = (PointerEventData) data;
			fingerUpPosition = ped.position.x;
			endPointV = GetWorldPosition(ped.position);
			// The finger's bead is released before FixAbacus(false) reads column values without
			// animating, and only then is the answer checked.
			RemoveKnuckle(ped.pointerId);
			FixAbacus(false);
			abacusController.CheckAnswer();
			if (Input.GetMouseButton(0) && Input.touchCount != 0)
				abacusController.AnimateCurrentNumber();
			CheckDirectionAndLength(ped);
		}

		[UsedImplicitly]
		public void OnPointerDown(BaseEventData data) {
			var ped = (PointerEventData) data;
			// Stored even when the method returns early; OnPointerUp also requires _clickActive.
			_clickedKnuckle = GetKnuckleFromRaycast(ped, out var hit);
			// Continues when the left mouse button is held or exactly one touch is present.
			if (!Input.GetMouseButton(0) && Input.touchCount != 1)
				return;
			_clickActive = true;
			_knuckles.Clear();
		}

		[UsedImplicitly]
		public void OnPointerUp(BaseEventData data) {
			bool multiTouch = Input.GetMouseButton(0) && Input.touchCount != 0;
			// A click needs a bead under the press, a press that never became a drag, and not the
			// mouse button held alongside touches.
			if ((_clickedKnuckle == null || !_clickActive) || multiTouch)
				return;

			abacusController.dragMode = false;
			if (clearPaint)
				abacusController.ClearPaint();
			_clickedKnuckle.OnClick();
		}

		private void KnuckleMove(PointerEventData ped, AbacusKnuckle knuckle, float yDelta, Vector3 pos) {
			// For a pointer already tracked, this call moves the previously stored bead; a swap of
			// the stored reference only takes effect on the next event.
			if (_knuckles.ContainsKey(ped.pointerId)) {
				if (_knuckles.ContainsKey(ped.pointerId)) {
					var prevKnuckle = _knuckles[ped.pointerId];
					//Если переключились на другой candle (крылышку) или вверх низ или dir, то перезаписываем ссылку
					if (knuckle != null) {
						if (prevKnuckle.IsTop != knuckle.IsTop || prevKnuckle.column != knuckle.column || prevKnuckle.LastDeltaDir != GetDir(yDelta))
							_knuckles[ped.pointerId] = knuckle;
					}

					if (yDelta != 0) {
						prevKnuckle.Move(yDelta, pos);
						_needFix = true;
					}
				}
			} else {
				// The first event for a pointer only registers its bead and does not move it.
				if (knuckle != null)
					AddKnuckle(ped.pointerId, knuckle);
			}
		}

		/// <summary>
		/// Zero counts as upward: GetDir(0) returns 1.
		/// </summary>
		public static int GetDir(float delta) => delta < 0 ? -1 : 1;

		public Vector3 GetWorldPosition(Vector2 position) {
			Physics.Raycast(abacusCamera.ScreenPointToRay(position), out var hit, 100, _abacusPlanelayerMask);
			return hit.point;
		}

		public AbacusKnuckle GetKnuckleFromRaycast(PointerEventData ped, out RaycastHit hit) {
			var ray = abacusCamera.ScreenPointToRay(ped.position);
			var hitted = Physics.Raycast(ray, out var h, 100, _abacusLayerMask);
			Debug.DrawRay(ray.origin, ray.direction);
			// Assigned whether or not the ray hit, so the out parameter is always set.
			hit = h;
			if (!hitted)
				return null;
			return h.collider.GetComponent<AbacusKnuckle>();
		}

		public void FixAbacus(bool needAnim = true) {
			foreach (var col in abacusController.abacusColumns)
				col.UpdateValueFromPos();
			abacusController.NotifyDidgitChange();

			if (needAnim) {
				abacusController.dragMode = false;
				abacusController.AnimateCurrentNumber();
			}
		}

		private void RemoveKnuckle(int pointerId) {
			if (_knuckles.ContainsKey(pointerId)) {
				_knuckles[pointerId].OnEndDrag();
				_knuckles.Remove(pointerId);
			}
		}

		private void AddKnuckle(int pointerId, AbacusKnuckle knuckle) {
			if (!_knuckles.ContainsKey(pointerId))
				_knuckles.Add(pointerId, knuckle);
			else if (_knuckles[pointerId] != knuckle) {
				RemoveKnuckle(pointerId);
				_knuckles.Add(pointerId, knuckle);
			}
			knuckle.isMove = false;
		}

		private void Update() {
			if (_isResultText)
				resultText.text = abacusController.currentNumber.ToString();
			// While any button or touch is held the timer resets and the method returns, so the
			// snap never runs during contact; at 0.1 s per frame, about five idle frames reach the
			// 0.5 s default.
			if (!Input.GetMouseButton(0) && Input.touchCount <= 0)
				_timer += Time.deltaTime;
			else {
				_timer = 0;
				return;
			}
			if (_timer >= fixAbacusDelay && _needFix) {
				_needFix = false;
				_timer = 0;
				FixAbacus();
			}
		}

		private void Awake() {
			var sf = GetComponentInParent<CanvasScaler>();
			_abacusLayerMask = LayerMask.GetMask("Abacus");
			_abacusPlanelayerMask = LayerMask.GetMask("AbacusPlane");
			Input.multiTouchEnabled = true;

		}

		private void OnDestroy() {
			Input.multiTouchEnabled = false;
		}

		private Vector3 GetAbacusDelta(PointerEventData ped) {
			// Previous position minus current position, so moving the pointer toward +z in plane
			// space gives a negative value.
			var posDelta = abacusPlane.InverseTransformPoint(GetWorldPosition(ped.position - ped.delta)) -
			               abacusPlane.InverseTransformPoint(GetWorldPosition(ped.position));
			// Drops the plane's local y (its normal) and packs local x and z into x and y.
			return new Vector3(posDelta.x, posDelta.z);
		}

		private void CheckDirectionAndLength(PointerEventData ped) {
			// Only leftward drags, where x decreases, are treated as swipes.
			if (fingerUpPosition < fingerDownPosition) {
				if (minDistanceSwipe < Math.Abs(fingerUpPosition - fingerDownPosition))
					NullifySwipedAreas(ped);
			}
		}

		private void NullifySwipedAreas(PointerEventData ped) {
			var magnitude = Vector3.Distance(startPointV, endPointV);
			// Casts against all layers along the segment between the drag's start and end points
			// on the board.
			var hit = Physics.RaycastAll(startPointV, endPointV - startPointV, magnitude);
			Debug.DrawRay(startPointV, endPointV - startPointV, Color.green);
			if (hit.Length == 0)
				return;

			foreach (var h in hit) {
				if (!h.collider.gameObject.tag.Contains("NullifyArea"))
					continue;

				h.collider.GetComponent<NullifyArea>().Nullify();
				abacusController.dragMode = false;
			}
		}

		public override void Start() {
			Init();
		}

		private void Init() {
			_isResultText = resultText != null;

			foreach (var col in abacusController.abacusColumns) {
				// One value step equals the spacing between the first two beads of the column.
				var distanceForOneValue = Mathf.Abs(col.top2bottomItems[0].transform.localPosition.y -
				                                    col.top2bottomItems[1].transform.localPosition.y);
				for (var i = 0; i < col.top2bottomItems.Length; i++) {
					var knuckle = col.top2bottomItems[i];
					knuckle.column = col;
					knuckle.offset = distanceForOneValue;
					var localY = knuckle.transform.localPosition.y;
					// The bead at index 0 travels from its start up one step; every other bead
					// travels from one step below its start up to its start.
					knuckle.posRange = i == 0
						               ? new RangeFloat(localY, localY + distanceForOneValue)
						               : new RangeFloat(localY - distanceForOneValue, localY);
					knuckle.startY = localY;
					if (i == 0)
					{
						knuckle.value = 5;
					}
					// Beads from index 3 on are chained to each other; index 3 gets no top
					// neighbour and the last bead gets no bottom neighbour. Beads at indexes 1 and
					// 2 keep their existing value and links.
					if (i >= 3) {
						knuckle.top = i > 3 ? col.top2bottomItems[i - 1] : null;
						knuckle.bottom = i < col.top2bottomItems.Length - 1 ? col.top2bottomItems[i + 1] : null;
						knuckle.value = 1;
					}
				}
			}
		}
	}
}
