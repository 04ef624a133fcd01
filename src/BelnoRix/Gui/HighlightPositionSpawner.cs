/*
 * Keeps a horse's highlight tag over the horse on screen and chooses a free slot for it. Each
 * LateUpdate it projects the horse through the race camera into UI space. It then updates a
 * visibility and button state machine and raises the static ToNewPositionAction with the first
 * free on-screen PositionContainer, which moves the child controller. Init must follow OnEnable,
 * because it uses the child controller cached there. Init also registers container and
 * toggle-button handlers, which OnDestroy removes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityLibrary.Extensions;

namespace BelnoRix.Gui
{
	public class HighlightPositionSpawner : strange.extensions.mediation.impl.View
	{
		/// <summary>
		/// Holds the first active HighlightPositionController under each other spawner, and is
		/// handed to every container.
		/// </summary>
		private HighlightPositionController[] otherHighlightArray;

		public Transform leftCircle;

		public Transform RightCircle;

		public Transform panelT;

		private HighlightPositionController myHighlightPositionController;

		/// <summary>
		/// If empty, this is filled from child containers sorted by priority. Order matters because
		/// the first free visible container wins.
		/// </summary>
		public List<PositionContainer> positionContainers;

		private PositionContainer curentPosition;

		private Camera curentCamera;

		private Camera UiCamera;

		private HorseTargetInfo horseTarget;

		private Transform myTransform;

		private UISprite buttonArrowSprite;

		public List<HighlightPositionSpawner> tooltips;

		private float delayBeforeRaceStart = 5f;

		private TweenAlpha[] tween;

		public UIPanel panel;

		private int depth;

		/// <summary>
		/// Starts as an empty lambda, so Invoke works with no subscribers. Because all spawners
		/// share it, listeners filter on the sender argument.
		/// </summary>
		public static Action<PositionContainer, HighlightPositionSpawner> ToNewPositionAction = (container, controller) => { };

		/// <summary>
		/// The first four states pair on-screen or off-screen with button on or off. Neither
		/// SetState overload leaves delayStart, so tags stay hidden until Init moves the state to
		/// invisibleCamera.
		/// </summary>
		enum ArrowState
		{
			visibleCamera,
			invisibleCamera,
			visibleCameraBottonOff,
			invisibleBottonOff,
			delayStart,

		};

		private ArrowState state = ArrowState.delayStart;


		[Inject]
		public RaceController RaceController { get; set; }

		protected override void Start()
		{
			base.Start();

			// The camera-change handler is attached only when the injected RaceController and its
			// CameraController both exist.
			if(this.Check("RaceController", RaceController != null) && RaceController.CameraController != null)
			{
				RaceController.CameraController.CameraChanged += OnCameraChanged;
			}
		}

		protected override void OnDestroy()
		{
			// Removes the handlers added in Init and Start. Removing a delegate that was never
			// added leaves the event unchanged.
			PositionContainer.IsBusyAction -= SetNewPositionFromCurent;
			ButtonToggle.ButtonAction -= ButtonAction;

			if (this.Check("RaceController", RaceController != null) && RaceController.CameraController != null)
			{
				RaceController.CameraController.CameraChanged -= OnCameraChanged;
			}

			base.OnDestroy();
		}

		public void Init(WatchingCamera currentCamera, HorseTargetInfo horseTarget, HighlightPositionSpawner[] otherHighlights, int depth)
		{
			// Each other spawner must have at least one active child controller, or First throws.
			var highlightArray = otherHighlights.Select(i => i.GetComponentsInChildren<HighlightPositionController>(false).First()).ToArray();
			otherHighlightArray = highlightArray;
			this.horseTarget = horseTarget;
			myHighlightPositionController.Init(horseTarget);
			ContainersInit();
			
			PositionContainer.IsBusyAction += SetNewPositionFromCurent;
			ButtonToggle.ButtonAction+=ButtonAction;

			// The state is reset first. With a camera it then drops to invisibleCamera and
			// reverses the tweens at once, and the next LateUpdate switches to visibleCamera if
			// the horse is on screen.
			state = ArrowState.delayStart;
			this.depth = depth;

			if(panel != null)
			{
				panel.depth = depth;
			}
			if (currentCamera != null)
			{
				OnCameraChanged(currentCamera);
				state = ArrowState.invisibleCamera;
				UpdateState();
			}
		}

		private void OnEnable()
		{
			if(myTransform == null)
			{
				myTransform = transform;
			}
			if (myHighlightPositionController == null)
			{
				myHighlightPositionController = GetComponentInChildren<HighlightPositionController>();
			}
			if (UiCamera == null)
			{
				// The UI camera is taken to be whatever Camera.main returns.
				UiCamera = Camera.main;
			}
			if (tween == null)
			{
				tween = GetComponentsInChildren<TweenAlpha>(false);
			}
			// Reapplies the depth stored by Init each time the object is re-enabled.
			if (panel != null)
			{
				panel.depth = depth;
			}
		}

		private void ButtonAction(GameObject button, ButtonToggle.ButtonState buttonState)
		{
			// The button event is static, so every spawner gets every press. The first button seen
			// becomes the sprite whose name tracks this spawner's state.
			if (buttonArrowSprite == null)
			{
				buttonArrowSprite = button.GetComponent<UISprite>();
			}
			SetState(buttonState);
		}


		private void OnCameraChanged(WatchingCamera watchingCamera)
		{
			curentCamera = watchingCamera.Camera;
		}

		private void ContainersInit()
		{
			if (!positionContainers.Any())
			{
				// Example: children named "2", "0" and "1" sort to priorities 0, 1, 2.
				positionContainers = GetComponentsInChildren<PositionContainer>(false).OrderBy(i => i.GetPriority()).ToList();
			}
			
			foreach (var container in positionContainers)
			{
				container.tooltips = tooltips;
			}

			if (!positionContainers.Any())
			{
				Debug.Log("positionContainers empty");
				return;
			}

			positionContainers.ForEach(i =>
				{
					i.SetOtherHightlightlist(otherHighlightArray);
				});
			// Places the tag once right away, after the containers have their tooltip and
			// highlight lists.
			SetHighlightToPosition(GetAvalebelContainer());
		}

		private void SetNewPositionFromCurent(PositionContainer positionContainer)
		{
			// Any container can raise this. It only re-picks a slot when the busy container is the
			// one currently in use.
			if(curentPosition != null && curentPosition.Equals(positionContainer))
			{
				SetHighlightToPosition(GetAvalebelContainer());
			}
		}
			

		private void LateUpdate()
		{
			// Runs first, so the visibility test below uses this frame's projected position. The
			// slot is then re-chosen every frame.
			SetPosition();
			SetState(InsideScopeCamera(myTransform.position));
			if (positionContainers.Any())
			{
				SetHighlightToPosition(GetAvalebelContainer());
			}
		}

		private void SetPosition()
		{
			if (curentCamera == null || horseTarget == null)
				return;
			// Converts from world to screen through the race camera, then from screen back to
			// world through the UI camera.
			var poss = curentCamera.WorldToScreenPoint(horseTarget.TargetTransform.position);
			var wordPosv = UiCamera.ScreenToWorldPoint(poss);
			transform.position = new Vector3(wordPosv.x, wordPosv.y, 0);
			// Flattens z, then fixes local z at 60, so the tag sits at a constant depth under its
			// parent.
			transform.localPosition = new Vector3(transform.localPosition.x, transform.localPosition.y, 60f);
		}

		/// <summary>
		/// Changes only the button half of the state and keeps the visibility half. Example:
		/// visibleCamera with Off gives visibleCameraBottonOff, so the tweens reverse and the
		/// sprite turns grey.
		/// </summary>
		private void SetState(ButtonToggle.ButtonState buttonState)
		{
			switch (state)
			{
				case ArrowState.visibleCamera:
				if(buttonState == ButtonToggle.ButtonState.Off)
					{
						state = ArrowState.visibleCameraBottonOff;
					}
					break;
				case ArrowState.invisibleCamera:
					if (buttonState == ButtonToggle.ButtonState.Off)
					{
						state = ArrowState.invisibleBottonOff;
					}
					break;
				case ArrowState.visibleCameraBottonOff:
					if (buttonState == ButtonToggle.ButtonState.On)
					{
						state = ArrowState.visibleCamera;
					}
					break;
				case ArrowState.invisibleBottonOff:
					if (buttonState == ButtonToggle.ButtonState.On)
					{
						state = ArrowState.invisibleCamera;
					}
					break;
			}
			UpdateState();
		}

		/// <summary>
		/// The mirror of the overload above: it changes only the visibility half. It is called
		/// every frame, so UpdateState replays the tweens each frame.
		/// </summary>
		private void SetState(bool isVisible)
		{

			switch (state)
			{
				case ArrowState.visibleCamera:
				if(!isVisible)
					{
						state = ArrowState.invisibleCamera;
					}
					break;
				case ArrowState.invisibleCamera:
					if (isVisible)
					{
						state = ArrowState.visibleCamera;
					}
					break;
				case ArrowState.visibleCameraBottonOff:
					if (!isVisible)
					{
						state = ArrowState.invisibleBottonOff;
					}
					break;
				case ArrowState.invisibleBottonOff:
					if (isVisible)
					{
						state = ArrowState.visibleCameraBottonOff;
					}
					break;
			}
			UpdateState();
		}

		private void SetHighlightToPosition(PositionContainer newpositionConteiner)
		{
			curentPosition = newpositionConteiner;
			ToNewPositionAction.Invoke(curentPosition, this);
		}

		/// <summary>
		/// Only visibleCamera fades the tweens in; every other state fades them out. The sprite is
		/// blue while the button is on and grey otherwise.
		/// </summary>
		private void UpdateState()
		{
			switch (state)
			{
				case ArrowState.visibleCamera:
					if (buttonArrowSprite != null)
						buttonArrowSprite.spriteName = "blue_button";
					Array.ForEach(tween, i => i.PlayForward());
					break;
				case ArrowState.invisibleCamera:
					if (buttonArrowSprite != null)
						buttonArrowSprite.spriteName = "blue_button";
					Array.ForEach(tween, i => i.PlayReverse());
					break;
				case ArrowState.visibleCameraBottonOff:
					if (buttonArrowSprite != null)
						buttonArrowSprite.spriteName = "grey_button";
					Array.ForEach(tween, i => i.PlayReverse());
					break;
				case ArrowState.invisibleBottonOff:
					if (buttonArrowSprite != null)
						buttonArrowSprite.spriteName = "grey_button";
					Array.ForEach(tween, i => i.PlayReverse());
					break;
				case ArrowState.delayStart:
					if (buttonArrowSprite != null)
						buttonArrowSprite.spriteName = "grey_button";
					Array.ForEach(tween, i => i.PlayReverse());
					break;
			}
		}

		private PositionContainer GetAvalebelContainer()
		{
			// Takes the first container in priority order that is both free and inside the
			// viewport margins. If none qualifies, it falls back to the first container.
			return positionContainers.FirstOrDefault(p => p.IsAvailable() && InsideScopeCamera(p.transform.position)) ?? positionContainers[0];
		}

		private bool InsideScopeCamera(Vector3 pos)
		{
			// Returns false whenever the race camera is missing or inactive, which hides the tag.
			if (curentCamera != null && curentCamera.isActiveAndEnabled)
			{
				var button = UiCamera.WorldToViewportPoint(pos);
				// The point is projected through the UI camera. The visible band is 5% to 95%
				// across and 5% to 90% up, so a point at viewport (0.5, 0.93) counts as outside.
				return button.x > 0.05f && button.y > 0.05f && button.x < 0.95f && button.y < 0.90f;
			}
			return false;
		}
	}
}
