/*
 * Turns raw mouse, touch and keyboard input into gesture events. A short press becomes Clicked,
 * and a drag becomes Moved and then MoveEnded. A right-button drag becomes MouseRotated, and two
 * fingers become TouchRotated and TouchRotationEnded. The scroll wheel becomes Zoomed, and the
 * Horizontal and Vertical axes become KeyboardMoved. Update polls keyboard, touches and mouse in
 * that order, and all three share one state machine: inputState, source, the last positions and
 * the press time. Only one source owns a gesture at a time. A gesture begins from None only where
 * no 2D collider lies under the GUI camera.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityLibrary.Additions;
using UnityLibrary.Extensions;

/// <summary>
/// Registers itself as the singleton instance in Awake.
/// </summary>
public class InputController : MonoBehaviourSingletone<InputController>
{
	/// <summary>
	/// Clicked means pressed but not yet judged as a click or a drag. Move is a one-pointer drag.
	/// Rotate is either a right-button drag or a two-finger gesture.
	/// </summary>
	private enum InputState
	{
		None,
		Clicked,
		Move,
		Rotate
	}

	/// <summary>
	/// Every transition sets this together with inputState, and every reset returns both to None.
	/// </summary>
	private enum InputSource
	{
		None,
		MouseLeftButton,
		MouseRightButton,
		Touch
	}

	[SerializeField]
	private Camera guiCamera;

	[SerializeField]
	private string guiLayerName = "GUI";

	private const string MouseScrollWheelAxis = "Mouse ScrollWheel";
	private const string InputHorizontal = "Horizontal";
	private const string InputVertical = "Vertical";

	/// <summary>
	/// These are Unity mouse button indices: 0 is the primary button and 1 the secondary.
	/// </summary>
	private int LeftMouseButtonIndex = 0;
	private int RightMouseButtonIndex = 1;

	/// <summary>
	/// A press counts as a click only if it is released within maxClickDuration seconds and no more
	/// than maxClickShift pixels from where it started. Past either limit it becomes a drag.
	/// </summary>
	[SerializeField]
	private float maxClickDuration = 0.3f;
	[SerializeField]
	private int maxClickShift = 7;

	public event Action<Vector2> Pressed;
	public event Action<Vector2> Clicked;
	public event Action<Vector2, Vector2> Moved;
	public event Action<Vector2, Vector2> MoveEnded;
	public event Action<Vector2, Vector2> MouseRotated;
	
	/// <summary>
	/// The arguments are both current touch positions, followed by each finger's shift since the
	/// positions last reported.
	/// </summary>
	public event Action<Vector2, Vector2, Vector2, Vector2> TouchRotated;
	public event Action<Vector2, Vector2, Vector2, Vector2> TouchRotationEnded;

	public event Action<float, Vector2> Zoomed;
	public event Action<Vector2> KeyboardMoved;

	private Camera GuiCamera
	{
		get
		{
			return guiCamera;
		}
	}


	/// <summary>
	/// This is the origin for mouse deltas. It is set on press and advanced only when an event
	/// reports movement.
	/// </summary>
	private Vector2 mousePos = Vector2.zero;
	/// <summary>
	/// These are snapshots of the tracked fingers at their last reported point. Deltas are measured
	/// from them, and fingerId matches them against each frame's touches.
	/// </summary>
	private Touch touch0 = new Touch();
	private Touch touch1 = new Touch();

	private InputState inputState = InputState.None; 
	private InputSource source = InputSource.None;

	/// <summary>
	/// This holds Time.timeSinceLevelLoad at press. It is set to 0 when a rotate falls back to one
	/// finger.
	/// </summary>
	private float clickedTime;

	private int guiLayer;
	
	private void Awake()
	{
		InitSingletone(this);
		
		guiLayer = LayerMask.NameToLayer(guiLayerName);

		if (guiCamera == null)
		{
			// The camera is looked up by the GUI layer only when none was assigned in the
			// inspector.
			guiCamera = NGUITools.FindCameraForLayer(guiLayer);
		}
		this.Check("guiCamera", GuiCamera != null, LogType.Warning);

		// Invalid inspector values are warned about and then replaced: a non-positive duration
		// becomes 0.3, and a negative shift becomes 0.
		if (!this.Check("maxClickDuration", maxClickDuration > 0f, LogType.Warning))
		{
			maxClickDuration = 0.3f;
		}
		if (!this.Check("maxClickShift", maxClickShift >= 0, LogType.Warning))
		{
			maxClickShift = 0;
		}
	}

	void Update()
	{
		// The keyboard is read first, so it sees the gesture state left by the previous frame's
		// touch and mouse handling.
		UpdateKeyboard();
		UpdateTouches();
		UpdateMouse();
	}

	SortedDictionary<float, string> debugMsgList = new SortedDictionary<float, string>();
	float debugMsgShowTime = 3f;
	float debugMsgLineHeight = 20f;
	float debugMsgMaxCount = 20f;

	/// <summary>
	/// Draws each stored message as its own label, prefixed by its timestamp. Labels are stacked
	/// one line height apart, starting one line down from the top.
	/// </summary>
	void OnGUI()
	{
		UpdateDebugMsgList();

		var nextTop = debugMsgLineHeight;
		
		foreach (var pair in debugMsgList)
		{
			var labelMsg = string.Format("[ {0} ] {1}", pair.Key, pair.Value);
			GUI.Label(new Rect(0, nextTop, Screen.width, debugMsgLineHeight), labelMsg);
			nextTop += debugMsgLineHeight;
		}
	}

	void UpdateDebugMsgList()
	{
		foreach (var pair in debugMsgList)
		{
			if (pair.Key - Time.realtimeSinceStartup > debugMsgShowTime)
			{
				debugMsgList.Remove(pair.Key);
			}
		}
	}

	void ShowDebugMsg(string msg)
	{
		// When the list is full, the entry with the smallest timestamp, which is the oldest, is
		// dropped before the new one is added.
		if (debugMsgList.Count >= debugMsgMaxCount)
		{
			debugMsgList.Remove(debugMsgList.Keys.Min());
		}
		debugMsgList.Add(Time.realtimeSinceStartup, msg);
	}
	
	/// <summary>
	/// Converts the screen point through the GUI camera and checks for any 2D collider at that
	/// spot. With no GUI camera, no point counts as GUI.
	/// </summary>
	private bool IsGUIPressed(Vector3 screenPosition)
	{
		if (GuiCamera != null)
		{
			var worldPosition = GuiCamera.ScreenToWorldPoint(screenPosition);
			var collider = Physics2D.OverlapPoint(worldPosition);
			if (collider)
			{
				return true;
			}
		}
		
		return false;
	}
	
	private void UpdateMouse()
	{	
		// Zoom ignores the gesture state, so it can fire during a drag or rotate. It is skipped
		// only over GUI.
		if (Input.GetAxis(MouseScrollWheelAxis) != 0)
		{
			OnZoom(Input.mousePosition);
		}
		
		
		// Press and release are handled before the held-button checks. On the press frame, the
		// held check then sees zero movement and zero time, so the state stays Clicked.
		if (Input.GetMouseButtonDown(LeftMouseButtonIndex))
		{
			OnMouseLeftButtonDown(Input.mousePosition);
		}
		if (Input.GetMouseButtonUp(LeftMouseButtonIndex))
		{
			OnMouseLeftButtonUp(Input.mousePosition);
		}

		
		if (Input.GetMouseButtonDown(RightMouseButtonIndex))
		{
			OnMouseRightButtonDown(Input.mousePosition);
		}
		if (Input.GetMouseButtonUp(RightMouseButtonIndex))
		{
			OnMouseRightButtonUp(Input.mousePosition);
		}


		// Held-button handlers run on every frame the button is down, even when the pointer is
		// still. They compare against mousePos to decide what to report.
		if (Input.GetMouseButton(LeftMouseButtonIndex))
		{
			OnMouseLeftButtonMoved(Input.mousePosition);
		}
		if (Input.GetMouseButton(RightMouseButtonIndex))
		{
			OnMouseRightButtonMoved(Input.mousePosition);
		}
	}
	
	private void UpdateKeyboard()
	{
		// Keyboard movement is blocked during clicks, drags and touch gestures. It is still
		// allowed while rotating with the right mouse button.
		if (inputState == InputState.None ||
		    (inputState == InputState.Rotate && source == InputSource.MouseRightButton))
		{
			if (Input.GetButton(InputHorizontal) || Input.GetButton(InputVertical))
			{
				var xMove = Input.GetAxisRaw(InputHorizontal);
				var zMove = Input.GetAxisRaw(InputVertical);

				// GetAxisRaw gives -1, 0 or 1 per axis. For example, holding only the positive
				// horizontal input at 60 fps sends about (0.0167, 0) each frame.
				KeyboardMoved.SendEvent(new Vector2(xMove, zMove) * Time.deltaTime);
			}
		}
	}
	
	private void UpdateTouches()
	{
		var touches = Input.touches;
		OnTouches(touches);
	}

	private void OnTouches(Touch[] touches)
	{
		// A mouse gesture in progress blocks all touch handling until it ends.
		if (inputState != InputState.None && source != InputSource.Touch)
		{
			return;
		}
		
		switch (inputState)
		{
			case InputState.None: OnTouchesFromNone(touches); break;
			case InputState.Clicked: OnTouchesFromClicked(touches); break;
			case InputState.Move: OnTouchesFromMove(touches); break;
			case InputState.Rotate: OnTouchesFromRotate(touches); break;
		}
	}
	
	private void OnZoom(Vector2 mousePos)
	{
		if (!IsGUIPressed(mousePos))
		{
			Zoomed.SendEvent(Input.GetAxis(MouseScrollWheelAxis), mousePos);
		}
	}

	private void OnMouseLeftButtonDown(Vector2 pos)
	{
		// A press is accepted only when no gesture is active and the point is not over GUI. A
		// press on GUI leaves the state untouched.
		if (inputState == InputState.None && !IsGUIPressed(pos))
		{
			mousePos = pos;
			inputState = InputState.Clicked;
			source = InputSource.MouseLeftButton;
			clickedTime = Time.timeSinceLevelLoad;
			Pressed.SendEvent(pos);
		}
	}

	private void OnMouseLeftButtonUp(Vector2 pos)
	{
		// A release of a button that does not own the gesture is ignored.
		if (source != InputSource.MouseLeftButton)
		{
			return;
		}

		// A release far than maxClickShift, or a slow release that moved at all, reports the whole
		// shift as one Moved. Otherwise a quick release off GUI is a Clicked. With shift 7: 10 px
		// gives Moved, 3 px after 0.2 s gives Clicked, and 3 px after 0.5 s gives Moved.
		if (inputState == InputState.Clicked)
		{
			if (Vector2.Distance(mousePos, pos) > maxClickShift ||
			    (Time.timeSinceLevelLoad - clickedTime > maxClickDuration && Vector2.Distance(mousePos, pos) > 0f))
			{
				Moved.SendEvent(pos - mousePos, pos);
			}
			else if (Time.timeSinceLevelLoad - clickedTime <= maxClickDuration && !IsGUIPressed(pos))
			{
				Clicked.SendEvent(pos);
			}
		}
		else if (inputState == InputState.Move)
		{
			// Release from Move sends the last step since the previous report, then MoveEnded with
			// that same step rather than the whole drag.
			if (Vector2.Distance(mousePos, pos) > 0f)
			{
				Moved.SendEvent(pos - mousePos, pos);
			}
			
			MoveEnded.SendEvent(pos - mousePos, pos);
		}
		// Any release by the owning button ends the gesture, whatever state it was in.
		mousePos = pos;
		inputState = InputState.None;
		source = InputSource.None;
	}
	
	private void OnMouseRightButtonDown(Vector2 pos)
	{
		// Starts a gesture the same way as the left button, but raises no Pressed event.
		if (inputState == InputState.None && !IsGUIPressed(pos))
		{
			mousePos = pos;
			inputState = InputState.Clicked;
			source = InputSource.MouseRightButton;
			clickedTime = Time.timeSinceLevelLoad;
		}
	}

	private void OnMouseRightButtonUp(Vector2 pos)
	{
		if (source != InputSource.MouseRightButton)
		{
			return;
		}

		// Sends any remaining rotation step on release. The right button has no click outcome.
		if (inputState == InputState.Rotate || inputState == InputState.Clicked)
		{
			if (Vector2.Distance(mousePos, pos) > 0f)
			{
				MouseRotated.SendEvent(pos - mousePos, pos);
			}
		}
		mousePos = pos;
		inputState = InputState.None;
		source = InputSource.None;
	}
	
	private void OnMouseLeftButtonMoved(Vector2 pos)
	{
		if (source == InputSource.MouseLeftButton)
		{
			if (inputState == InputState.Clicked)
			{
				// The drag begins once the pointer passes maxClickShift or the press is held too
				// long. mousePos is reset here, so movement made while still in Clicked is not
				// reported, and the first Moved step is measured from this point.
				if (Vector2.Distance(mousePos, pos) > maxClickShift ||
				    Time.timeSinceLevelLoad - clickedTime > maxClickDuration)
				{
					mousePos = pos;
					inputState = InputState.Move;
				}
			}
			else if (inputState == InputState.Move)
			{
				// mousePos advances only when an event is sent, so each Moved delta covers exactly
				// the distance since the last report.
				if (Vector2.Distance(mousePos, pos) > 0f)
				{
					Moved.SendEvent(pos - mousePos, pos);
					mousePos = pos;
				}
			}
		}
	}

	private void OnMouseRightButtonMoved(Vector2 pos)
	{
		if (source == InputSource.MouseRightButton)
		{
			// Any held frame turns a right press into Rotate at once, with no click threshold.
			// That first frame sends a rotation only if the pointer has already moved.
			if (inputState == InputState.Clicked)
			{
				if (Vector2.Distance(mousePos, pos) > 0f)
				{
					MouseRotated.SendEvent(pos - mousePos, pos);
				}
				mousePos = pos;
				inputState = InputState.Rotate;
			}
			else if (inputState == InputState.Rotate)
			{
				if (Vector2.Distance(mousePos, pos) > 0f)
				{
					MouseRotated.SendEvent(pos - mousePos, pos);
					mousePos = pos;
				}
			}
		}
	}

	/// <summary>
	/// Starts a one-finger Clicked gesture and raises Pressed, or clears the state. By default only
	/// a touch in its Began phase qualifies. With beganPhaseOnly false, any touch still on the
	/// screen qualifies. Touches over GUI also clear the state.
	/// </summary>
	private void OneToucheOrNone(Touch touch, bool beganPhaseOnly = true)
	{
		if (touch.phase == TouchPhase.Began || (!beganPhaseOnly && touch.phase != TouchPhase.Ended && touch.phase != TouchPhase.Canceled))
		{
			if (!IsGUIPressed(touch.position))
			{
				touch0 = touch;
				inputState = InputState.Clicked;
				source = InputSource.Touch;
				clickedTime = Time.timeSinceLevelLoad;
				Pressed.SendEvent(touch.position);
			}
			else
			{
				inputState = InputState.None;
				source = InputSource.None;
			}
		}
		else
		{
			inputState = InputState.None;
			source = InputSource.None;
		}
	}

	/// <summary>
	/// Starts a two-finger Rotate only when both touches are still down and neither is over GUI,
	/// otherwise it clears the state. Unlike the one-finger path, no Began phase is required and no
	/// Pressed is sent.
	/// </summary>
	private void TwoTouchesOrNone(Touch touch_0, Touch touch_1)
	{
		if (touch_0.phase != TouchPhase.Ended && touch_0.phase != TouchPhase.Canceled &&
		    touch_1.phase != TouchPhase.Ended && touch_1.phase != TouchPhase.Canceled &&
		    !IsGUIPressed(touch_0.position) && !IsGUIPressed(touch_1.position))
		{
			touch0 = touch_0;
			touch1 = touch_1;
			inputState = InputState.Rotate;
			source = InputSource.Touch;
		}
		else
		{
			inputState = InputState.None;
			source = InputSource.None;
		}
	}

	private void OnTouchesFromNone(Touch[] touches)
	{
		// From idle, zero touches or three or more touches are ignored, and the state stays None.
		if (touches.Length == 1)
		{
			OneToucheOrNone(touches[0]);
		}
		else if (touches.Length == 2)
		{
			TwoTouchesOrNone(touches[0], touches[1]);
		}
	}
	
	private void OnTouchesFromClicked(Touch[] touches)
	{
		switch (touches.Length)
		{
			case 0:

				inputState = InputState.None;
				source = InputSource.None;
				
				return;
				
			case 1:
			
				// The same finger, not newly begun, continues the press. A Began phase or a
				// different fingerId counts as a new touch and restarts through OneToucheOrNone.
				if (touch0.fingerId == touches[0].fingerId && touches[0].phase != TouchPhase.Began)
				{
					if (touches[0].phase == TouchPhase.Ended || touches[0].phase == TouchPhase.Canceled)
					{
						// Applies the same click-or-drag rule as a left mouse release, measured
						// from the press snapshot in touch0.
						if (Vector2.Distance(touch0.position, touches[0].position) > maxClickShift ||
						    (Time.timeSinceLevelLoad - clickedTime > maxClickDuration && Vector2.Distance(touch0.position, touches[0].position) > 0f))
						{
							Moved.SendEvent(touches[0].position - touch0.position, touches[0].position);
						}
						else if (Time.timeSinceLevelLoad - clickedTime <= maxClickDuration && !IsGUIPressed(touches[0].position))
						{
							Clicked.SendEvent(touches[0].position);
						}
						
						inputState = InputState.None;
						source = InputSource.None;
					}
					else
					{
						// While the finger is still down, passing the shift or time limit turns
						// the press into Move. touch0 becomes the origin for the first Moved step.
						if (Vector2.Distance(touch0.position, touches[0].position) > maxClickShift ||
						    Time.timeSinceLevelLoad - clickedTime > maxClickDuration)
						{
							touch0 = touches[0];
							inputState = InputState.Move;
							source = InputSource.Touch;
						}
					}
				}
				else
				{
					OneToucheOrNone(touches[0]);
				}
				
				break;
				
			default:
				
				var existingTouch = new Touch();
				// Searches the current touches for the finger that owns the press.
				foreach (var t in touches)
				{
					if (t.fingerId == touch0.fingerId)
					{
						existingTouch = t;
						break;
					}
				}
				// Before switching to two fingers, a tracked finger that moved past maxClickShift
				// reports its shift as a Moved.
				if (existingTouch.fingerId == touch0.fingerId &&
				    existingTouch.phase != TouchPhase.Began &&
				    Vector2.Distance(touch0.position, existingTouch.position) > maxClickShift)
				{
					Moved.SendEvent(existingTouch.position - touch0.position, existingTouch.position);
				}
				
				// Exactly two touches can start a rotate. Three or more end the gesture.
				if (touches.Length == 2)
				{
					TwoTouchesOrNone(touches[0], touches[1]);
				}
				else
				{
					inputState = InputState.None;
					source = InputSource.None;
				}
				break;
		}
	}

	private void OnTouchesFromMove(Touch[] touches)
	{
		switch (touches.Length)
		{
			case 0:
				
				inputState = InputState.None;
				source = InputSource.None;
				
				return;
				
			case 1:
				
				// Only the tracked finger continuing its touch extends the drag. Any other single
				// touch restarts through OneToucheOrNone.
				if (touch0.fingerId == touches[0].fingerId && touches[0].phase != TouchPhase.Began)
				{
					if (touches[0].phase == TouchPhase.Ended || touches[0].phase == TouchPhase.Canceled)
					{
						if (Vector2.Distance(touch0.position, touches[0].position) > 0f)
						{
							Moved.SendEvent(touches[0].position - touch0.position, touches[0].position);
						}
						
						// MoveEnded carries the final step since the last Moved, not the whole
						// drag.
						MoveEnded.SendEvent(touches[0].position - touch0.position, touches[0].position);
						
						inputState = InputState.None;
						source = InputSource.None;
					}
					else
					{
						// touch0 advances only when a Moved is sent, so small moves add up until
						// reported.
						if (Vector2.Distance(touch0.position, touches[0].position) > 0f)
						{
							Moved.SendEvent(touches[0].position - touch0.position, touches[0].position);
							touch0 = touches[0];
						}
					}
				}
				else
				{
					OneToucheOrNone(touches[0]);
				}
				
				break;
				
			default:
				
				var existingTouch = new Touch();
				foreach (var t in touches)
				{
					if (t.fingerId == touch0.fingerId)
					{
						existingTouch = t;
						break;
					}
				}
				// Sends the tracked finger's last step before a second finger turns the drag into
				// a rotate or extra fingers end it.
				if (existingTouch.fingerId == touch0.fingerId &&
				    existingTouch.phase != TouchPhase.Began &&
				    Vector2.Distance(existingTouch.position, touch0.position) > 0f)
				{
					Moved.SendEvent(existingTouch.position - touch0.position, existingTouch.position);
				}
				
				if (touches.Length == 2)
				{
					TwoTouchesOrNone(touches[0], touches[1]);
				}
				else
				{
					inputState = InputState.None;
					source = InputSource.None;
				}
				
				break;
		}
	}

	private void OnTouchesFromRotate(Touch[] touches)
	{
		switch (touches.Length)
		{
			case 0:
				
				inputState = InputState.None;
				source = InputSource.None;
				
				return;
				
			case 1:
				// A remaining finger that was already down becomes a new press with clickedTime 0.
				// Once the level has run longer than maxClickDuration, it cannot produce a click,
				// and its first movement turns it into Move.
				if (touches[0].phase != TouchPhase.Ended && touches[0].phase != TouchPhase.Canceled && touches[0].phase != TouchPhase.Began)
				{
					touch0 = touches[0];
					
					inputState = InputState.Clicked;
					source = InputSource.Touch;
					clickedTime = 0;
				}
				else
				{
					// A newly begun touch restarts a press. A lifted one clears the state.
					OneToucheOrNone(touches[0]);
				}
				
				break;
				
			case 2:
				var existingTouch0 = new Touch();
				var existingTouch1 = new Touch();
				// Matches both tracked fingers by fingerId, stopping early once both are found and
				// neither is new.
				foreach (var t in touches)
				{
					if (t.fingerId == touch0.fingerId)
					{
						existingTouch0 = t;
					}
					if (t.fingerId == touch1.fingerId)
					{
						existingTouch1 = t;
					}
					if (existingTouch0.fingerId == touch0.fingerId && existingTouch1.fingerId == touch1.fingerId &&
					    existingTouch0.phase != TouchPhase.Began && existingTouch1.phase != TouchPhase.Began)
					{
						break;
					}
				}
				if (existingTouch0.fingerId == touch0.fingerId && existingTouch1.fingerId == touch1.fingerId &&
					existingTouch0.phase != TouchPhase.Began && existingTouch1.phase != TouchPhase.Began)
				{
					// If either finger lifted, send its last rotation step if anything moved, then
					// TouchRotationEnded. The remaining finger then continues as a one-finger
					// press, or the state goes idle if both lifted.
					if (existingTouch0.phase == TouchPhase.Ended || existingTouch0.phase == TouchPhase.Canceled ||
					    existingTouch1.phase == TouchPhase.Ended || existingTouch1.phase == TouchPhase.Canceled)
					{
						if (Vector2.Distance(existingTouch0.position, touch0.position) > 0f ||
						    Vector2.Distance(existingTouch1.position, touch1.position) > 0f)
						{
							TouchRotated.SendEvent(existingTouch0.position, existingTouch1.position,
											existingTouch0.position - touch0.position,
											existingTouch1.position - touch1.position);
						}
						
						TouchRotationEnded.SendEvent(existingTouch0.position, existingTouch1.position,
								      existingTouch0.position - touch0.position,
								      existingTouch1.position - touch1.position);

						if ((existingTouch0.phase != TouchPhase.Ended && existingTouch0.phase != TouchPhase.Canceled) ||
						    (existingTouch1.phase != TouchPhase.Ended && existingTouch1.phase != TouchPhase.Canceled))
						{
							touch0 = (existingTouch0.phase != TouchPhase.Ended && existingTouch0.phase != TouchPhase.Canceled) ? existingTouch0 : existingTouch1;
							inputState = InputState.Clicked;
							source = InputSource.Touch;
							clickedTime = 0;
						}
						else
						{
							inputState = InputState.None;
							source = InputSource.None;
						}
					}
					else
					{
						// Both fingers are still down. Report the step and advance both snapshots
						// only when something moved, so each TouchRotated delta is measured since
						// the last report.
						if (Vector2.Distance(existingTouch0.position, touch0.position) > 0f ||
						    Vector2.Distance(existingTouch1.position, touch1.position) > 0f)
						{
							TouchRotated.SendEvent(existingTouch0.position, existingTouch1.position,
											existingTouch0.position - touch0.position,
											existingTouch1.position - touch1.position);
							
							touch0 = existingTouch0;
							touch1 = existingTouch1;
						}
					}
				}
				else
				{
					// If the tracked pair is not matched, the two current touches start a new
					// rotate, or the state is cleared.
					TwoTouchesOrNone(touches[0], touches[1]);
				}
				
				break;
				
			default:
				
				// Three or more fingers end the rotate without sending TouchRotationEnded.
				inputState = InputState.None;
				source = InputSource.None;
				
				return;
		}
	}
}
