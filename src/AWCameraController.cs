/*
 * Orbits the camera around camPivot in response to InputController events. Drags and two-finger
 * pinches become rotations about the pivot by ray-casting screen points onto objects tagged
 * AwEarth, and scroll or pinch spreads move the camera along the pivot direction within a distance
 * band. Each gesture stores its last per-event rotation or zoom step in a field. When the gesture
 * ends, a coroutine keeps applying that step while easing it toward zero, so the motion coasts to
 * a stop. Zoom and ApplyRotation re-tilt the camera from a curve of its normalized distance and
 * report that value through Zoomed, while a static saved pose carries the camera's position and
 * rotation from one instance to the next unless Reset intervenes.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Linq;
using UnityLibrary.Additions;

public sealed class AWCameraController : OptimizedMonoBehaviour
{
    /// <summary>
    /// Saved local pose, written in OnDestroy and read once by the next instance's Start; static so
    /// it outlives the instance that wrote it.
    /// </summary>
    private static Vector3 lastPosition = Vector3.zero;
    private static Quaternion lastRotation = Quaternion.identity;
    /// <summary>
    /// Set by Reset and cleared in Awake; while set, OnDestroy skips saving, so calling Reset
    /// between a camera's Awake and its destruction makes the next camera keep its own scene pose.
    /// </summary>
    private static bool isHasLastSettingsReseted = false;
    private static bool hasLastSettings = false;

    /// <summary>
    /// Raised by UpdateZoomAngle with Height01, the camera distance mapped so that minZoomDistance
    /// gives 0 and maxZoomDistance gives 1.
    /// </summary>
    public static event Action<float> Zoomed;
    [SerializeField] private bool enableZoom = true;

    [SerializeField] private float moveRotationDamping = 1.0f;
    [SerializeField] private float pinchRotationDamping = 1.0f;
    /// <summary>
    /// Seconds taken by DoRotateSmoothly, measured in real time rather than scaled time.
    /// </summary>
    [SerializeField] private float smoothRotationDuration = 1.5f;
    [SerializeField] private float zoomDamping = 2.0f;
    [SerializeField] private float mouseZoomSpeed = 5.0f;
    [SerializeField] private Transform camPivot;
    /// <summary>
    /// Layers passed to every ground ray cast; within them only hits tagged AwEarth count.
    /// </summary>
    [SerializeField] private LayerMask layerMask;
    [SerializeField] private float minZoomDelta;
    /// <summary>
    /// Maps Height01 to a factor of camZoomAngle, the downward tilt applied by UpdateZoomAngle.
    /// </summary>
    [SerializeField] private AnimationCurve zoomCurve = new AnimationCurve();
    [SerializeField] private float camZoomAngle = 30.0f;
    /// <summary>
    /// Zoom only moves the camera when the resulting distance to camPivot lies strictly between
    /// these two values; maxZoomDistance also limits the length of ground ray casts.
    /// </summary>
    [SerializeField] private float minZoomDistance = 52.0f;
    [SerializeField] private float maxZoomDistance = 200.0f;

    /// <summary>
    /// Drops any saved pose and stops the current camera from saving one when it is destroyed.
    /// </summary>
    public static void Reset()
    {
        hasLastSettings = false;
        isHasLastSettingsReseted = true;
    }

    private Camera camera;
    /// <summary>
    /// Fetches the Camera component on first use and caches it.
    /// </summary>
    private Camera Camera
    {
        get
        {
            if (camera != null)
            {
                return camera;
            }
            return camera = GetComponent<Camera>();
        }
    }

    private InputController inputController;

    /// <summary>
    /// Rotation applied by the latest drag event; DoStopMovingSmoothly keeps reapplying it while
    /// shrinking it toward identity.
    /// </summary>
    private Quaternion moveRotation;
    private Coroutine stopMoveRotationCoroutine;

    /// <summary>
    /// Latest pinch rotation, reused and decayed by DoStopPinchRotationSmoothly.
    /// </summary>
    private Quaternion pinchRotation;
    private Coroutine stopPinchRotationCoroutine;

    /// <summary>
    /// Latest zoom step, reused and decayed by DoStopZoomingSmoothly.
    /// </summary>
    private Vector3 zoomVector;
    private Coroutine stopZoomingCoroutine;

    private Coroutine smoothRotationCoroutine;

    private void Awake()
    {
        inputController = InputController.Instance;
        // Clears a Reset flag left by an earlier instance so that this camera saves its pose on
        // destroy.
        isHasLastSettingsReseted = false;
    }

    private void Start()
    {
        minZoomDelta = Mathf.Abs(minZoomDelta);
        if (hasLastSettings)
        {
            transform.localPosition = lastPosition;
            transform.localRotation = lastRotation;
        }
        // Cleared after one use so that a saved pose is restored by only one Start.
        hasLastSettings = false;
        // Applies the tilt for the starting distance and sends the first Zoomed value.
        UpdateZoomAngle();
    }

    private void OnEnable()
    {
        // inputController is read in Awake, which runs before OnEnable; OnDisable removes this
        // same set of handlers.
        if (inputController != null)
        {
            inputController.Pressed += OnPressed;
            inputController.Moved += OnMove;
            inputController.MoveEnded += OnMoveEnded;
            inputController.Zoomed += OnScrollZoom;
            inputController.TouchRotated += OnTouchRotated;
            inputController.TouchRotationEnded += OnRotationEnded;
        }
    }

    private void OnDisable()
    {
        if (inputController != null)
        {
            inputController.Pressed -= OnPressed;
            inputController.Moved -= OnMove;
            inputController.MoveEnded -= OnMoveEnded;
            inputController.Zoomed -= OnScrollZoom;
            inputController.TouchRotated -= OnTouchRotated;
            inputController.TouchRotationEnded -= OnRotationEnded;
        }
    }

    void OnDestroy()
    {
        if (!isHasLastSettingsReseted)
        {
            lastPosition = transform.localPosition;
            lastRotation = transform.localRotation;
            hasLastSettings = true;
        }
    }

    private void OnPressed(Vector2 screenPoint)
    {
        if (RayCastHitGround(screenPoint, (int)layerMask))
        {
            // A press on the earth brakes any coasting drag or pinch ten times faster than a
            // normal release.
            StopMovingSmoothly(moveRotationDamping * 10.0f);
            StopPinchRotationSmoothly(moveRotationDamping * 10.0f);
        }
    }

    private void OnMoveEnded(Vector2 delta, Vector2 screenPoint)
    {
        if (RayCastHitGround(screenPoint, (int)layerMask))
        {
            StopMovingSmoothly();
        }
    }

    private void OnMove(Vector2 delta, Vector2 screenPoint)
    {
        // delta is the movement since the last event, so the previous finger position is
        // screenPoint minus delta.
        Vector2 oldScreenPoint = screenPoint - delta;
        Vector2 newScreenPoint = screenPoint;

        Vector3 earthFromPos, earthToPos;
        if (RayCastHitGround(oldScreenPoint, out earthFromPos, (int)layerMask) && RayCastHitGround(newScreenPoint, out earthToPos, (int)layerMask))
        {
            MoveRotation(earthFromPos, earthToPos);
        }
        else if (stopMoveRotationCoroutine == null)
        {
            // If either point leaves the earth mid-drag, the last rotation coasts out instead,
            // unless a coast is already running.
            StopMovingSmoothly();
        }
    }

    private void OnScrollZoom(float zoom, Vector2 screenPoint)
    {
        if (!enableZoom)
        {
            return;
        }
        ScrollZoom(zoom);
    }

    private void OnTouchRotated(Vector2 pos0, Vector2 pos1, Vector2 shift0, Vector2 shift1)
    {
        // Shift values are per-event finger movements, so pos minus shift gives the previous
        // finger positions for the rotation.
        PinchZoom(pos0, pos1, shift0, shift1);
        PinchRotate(pos0 - shift0, pos1 - shift1, pos0, pos1);
    }

    private void OnRotationEnded(Vector2 pos0, Vector2 pos1, Vector2 shift0, Vector2 shift1)
    {
        StopPinchRotationSmoothly();
        StopZoomingSmoothly();
    }

    private void MoveRotation(Vector3 earthFromPos, Vector3 earthToPos)
    {
        // A new drag step cancels any coast so that the two never rotate the camera at once.
        if (stopMoveRotationCoroutine != null)
        {
            StopCoroutine(stopMoveRotationCoroutine);
            stopMoveRotationCoroutine = null;
        }

        // Rotation about the pivot that carries the earlier ground point to the later one; its
        // inverse is applied to the camera, so the ground under the finger follows the finger.
        Quaternion fromToRotation = Quaternion.FromToRotation(earthFromPos - camPivot.position, earthToPos - camPivot.position);
        Rotate(moveRotation = Quaternion.Inverse(fromToRotation));
    }

    private void Rotate(Quaternion fromToRotation)
    {
        // Rotates the camera's offset from camPivot and assigns the result as its position, then
        // turns its orientation by the same rotation.
        Vector3 newPos = fromToRotation * (transform.position - camPivot.position);
        transform.position = newPos;
        transform.rotation = fromToRotation * transform.rotation;
    }

    /// <summary>
    /// Sets the new orientation, moves the camera by the rotation between its old and new forward
    /// directions, then re-applies the distance-based tilt.
    /// </summary>
    private void ApplyRotation(Quaternion newRotation)
    {
        Vector3 oldForward = transform.TransformDirection(Vector3.forward);
        transform.rotation = newRotation;
        Quaternion rotationDelta = Quaternion.FromToRotation(oldForward, transform.TransformDirection(Vector3.forward));
        Vector3 newPos = rotationDelta * (transform.position - camPivot.position);
        transform.position = newPos;
        UpdateZoomAngle();
    }

    private void ScrollZoom(float zoom)
    {
        // The step toward the pivot is proportional to the current distance: at 100 units with
        // mouseZoomSpeed 5 and zoom 0.01 the step is 5 units, leaving 95 if that stays inside the
        // band; a negative zoom moves the camera away.
        var newZoomVector = (camPivot.position - transform.position) * mouseZoomSpeed * zoom;
        Zoom(newZoomVector);

        // Starts coasting with this step right away, so each scroll tick glides on after it.
        StopZoomingSmoothly();
    }

    /// <summary>
    /// Builds a rotation about the pivot from the fingers' previous and current ground points in
    /// three stages. It first aligns the normal of the plane through the pivot and both points,
    /// then a direction built from their midpoint and that normal, then the axis perpendicular to
    /// both. The inverses are composed so that the earth turns with the fingers.
    /// </summary>
    private void PinchRotate(Vector2 scrFrom0, Vector2 scrFrom1, Vector2 scrTo0, Vector2 scrTo1)
    {
        Quaternion newPinchRotation;
        Vector3 src0, src1, dst0, dst1, srcCross, dstCross, src0Cross, dst0Cross;
        if (RayCastHitGround(scrFrom0, out src0, (int)layerMask) &&
            RayCastHitGround(scrFrom1, out src1, (int)layerMask) &&
            // The end points must hit the earth as well, or the pinch rotation coasts to a stop.
            RayCastHitGround(scrTo0, out dst0, (int)layerMask) &&
            RayCastHitGround(scrTo1, out dst1, (int)layerMask))
        {
            Quaternion inverseRotation;
            {
                srcCross = Vector3.Cross(src0 - camPivot.position, src1 - camPivot.position);
                dstCross = Vector3.Cross(dst0 - camPivot.position, dst1 - camPivot.position);
                Quaternion xFromToRotation = Quaternion.FromToRotation(srcCross, dstCross);
                inverseRotation = Quaternion.Inverse(xFromToRotation);
            }
            {
                src0 = (src0 + src1) / 2;
                dst0 = (dst0 + dst1) / 2;
                src0Cross = Vector3.Cross(src0 - camPivot.position, srcCross);
                dst0Cross = Vector3.Cross(dst0 - camPivot.position, dstCross);
                Quaternion yFromToRotation = Quaternion.FromToRotation(src0Cross, dst0Cross);
                inverseRotation = Quaternion.Inverse(yFromToRotation) * inverseRotation;
            }
            {
                Vector3 zX = Vector3.Cross(srcCross, src0Cross);
                Vector3 zY = Vector3.Cross(dstCross, dst0Cross);
                Quaternion zFromToRotation = Quaternion.FromToRotation(zX, zY);
                inverseRotation = Quaternion.Inverse(zFromToRotation) * inverseRotation;
            }

            // Only half of the combined rotation is applied per event.
            newPinchRotation = Quaternion.Lerp(Quaternion.identity, inverseRotation, 0.5f);

            // Active pinch input cancels any running pinch coast.
            if (stopPinchRotationCoroutine != null)
            {
                StopCoroutine(stopPinchRotationCoroutine);
                stopPinchRotationCoroutine = null;
            }
            Rotate(pinchRotation = newPinchRotation);
        }
        else if (stopPinchRotationCoroutine == null)
        {
            StopPinchRotationSmoothly();
        }
    }

    private void PinchZoom(Vector2 finger0, Vector2 finger1, Vector2 shift0, Vector2 shift1)
    {
        // dist is the current finger spacing and newDist the previous one, so zoom is above 1 when
        // the fingers spread: going from 100 to 200 pixels gives zoom 2.
        float dist = Mathf.Sqrt(Vector2.SqrMagnitude(finger0 - finger1));
        float newDist = Mathf.Sqrt(Vector2.SqrMagnitude((finger0 - shift0) - (finger1 - shift1)));
        float zoom = dist / newDist;
        RaycastHit hit;
        // Unmasked ray from the camera toward the pivot; its hit point is the centre that the
        // camera closes in on.
        if (Physics.Raycast(transform.position, camPivot.position - transform.position, out hit))
        {
            // Scales the camera's offset from the hit point by 1/zoom: at 100 units away with zoom
            // 2 the target is 50 units away, subject to Zoom's distance band.
            Vector3 zoomPos = hit.point + (transform.position - hit.point) / zoom;
            Vector3 newZoomVector = zoomPos - transform.position;
            Zoom(newZoomVector);
        }
    }

    private void Zoom(Vector3 newZoomVector)
    {
        // Squared distances are compared to avoid a square root; a step that would leave the band
        // is dropped entirely and zoomVector is left unchanged.
        float dist = Vector3.SqrMagnitude(camPivot.position - (transform.position + newZoomVector));
        if (dist > minZoomDistance * minZoomDistance && dist < maxZoomDistance * maxZoomDistance)
        {
            zoomVector = newZoomVector;
            transform.position += zoomVector;
            UpdateZoomAngle();
        }
    }

    private float Height01
    {
        get
        {
            // The result is not clamped. With min 52 and max 200, a distance of 126 gives 74 / 148
            // = 0.5, and distances outside the band give values outside 0 to 1.
            var height = Vector3.Magnitude(camPivot.position - transform.position) - minZoomDistance;
            var height01 = height / (maxZoomDistance - minZoomDistance);
            return height01;
        }
    }

    private void UpdateZoomAngle()
    {
        var height01 = Height01;

        // The pivot direction is turned by minus the curve-scaled angle about the camera's right
        // axis, and the camera looks along it while keeping its current up.
        float angle = camZoomAngle * zoomCurve.Evaluate(height01);
        Vector3 direction = Quaternion.AngleAxis(-angle, transform.TransformDirection(Vector3.right)) * (camPivot.position - transform.position);
        transform.rotation = Quaternion.LookRotation(direction, transform.TransformDirection(Vector3.up));

        EventSender.SendEvent(Zoomed, height01);
    }

    private void RotateSmoothly(Quaternion fromToRotation)
    {
        // Cancels any running smooth turn and both coasts so that only this rotation drives the
        // camera.
        if (smoothRotationCoroutine != null)
        {
            StopCoroutine(smoothRotationCoroutine);
            smoothRotationCoroutine = null;
        }
        if (stopMoveRotationCoroutine != null)
        {
            StopCoroutine(stopMoveRotationCoroutine);
            stopMoveRotationCoroutine = null;
        }
        if (stopPinchRotationCoroutine != null)
        {
            StopCoroutine(stopPinchRotationCoroutine);
            stopPinchRotationCoroutine = null;
        }
        smoothRotationCoroutine = StartCoroutine(DoRotateSmoothly(fromToRotation));
    }

    private IEnumerator DoRotateSmoothly(Quaternion fromToRotation)
    {
        // The target is fixed at the start. Progress uses real time and a sine ease-out: with a
        // duration of 1.5, at 0.75 s t is 0.5 and the eased value is about 0.71.
        Quaternion toRotation = fromToRotation * transform.rotation;
        Quaternion fromRotation = transform.rotation;
        float smoothRotationStartTime = Time.realtimeSinceStartup;
        float t = 0.0f;
        while (t <= 1.0f)
        {
            t = (Time.realtimeSinceStartup - smoothRotationStartTime) / smoothRotationDuration;
            Quaternion newRotation = Quaternion.Slerp(fromRotation, toRotation, Mathf.Sin(t * Mathf.PI * 0.5f));
            ApplyRotation(newRotation);
            yield return null;
        }
    }

    public void LookAtLocation(Vector3 targetPosition, bool smoothly = true, float screenWidth01 = 0.5f, float screenHeight01 = 0.5f)
    {
        Vector3 hitPoint;

        // Ray through the given fraction of the screen; if it misses the earth, nothing happens.
        if (RayCastHitGround(new Vector2(Screen.width * screenWidth01, Screen.height * screenHeight01), out hitPoint, (int)layerMask))
        {
            // Rotation from the target's direction to the ground point at that screen spot; its
            // inverse turns the camera so the target lands there.
            Quaternion fromToRotation = Quaternion.FromToRotation(targetPosition - camPivot.position, hitPoint - camPivot.position);
            if (smoothly)
            {
                RotateSmoothly(Quaternion.Inverse(fromToRotation));
            }
            else
            {
                ApplyRotation(Quaternion.Inverse(fromToRotation) * transform.rotation);
            }
        }
    }

    private void TurnTo(Vector3 targetPosition)
    {
        RaycastHit hit;
        // Uses the hit of an unmasked ray toward the pivot as the centre, then turns smoothly from
        // the ground point at screen centre toward targetPosition.
        if (Physics.Raycast(transform.position, camPivot.position - transform.position, out hit))
        {
            Vector3 camPivotPosition = hit.point;
            Vector3 cameraDir;
            if (RayCastHitGround(new Vector2(Screen.width / 2f, Screen.height / 2f), out cameraDir, (int)layerMask))
            {
                Quaternion fromToRotation = Quaternion.FromToRotation(cameraDir - camPivotPosition, targetPosition - camPivotPosition);
                RotateSmoothly(fromToRotation);
            }
        }
    }

    private void StopMovingSmoothly()
    {
        StopMovingSmoothly(moveRotationDamping);
    }

    private void StopMovingSmoothly(float damping)
    {
        // Replaces any running drag coast and halts a smooth turn before starting a new coast with
        // the given damping.
        if (stopMoveRotationCoroutine != null)
        {
            StopCoroutine(stopMoveRotationCoroutine);
        }
        if (smoothRotationCoroutine != null)
        {
            StopCoroutine(smoothRotationCoroutine);
        }
        stopMoveRotationCoroutine = StartCoroutine(DoStopMovingSmoothly(damping));
    }

    private IEnumerator DoStopMovingSmoothly(float damping)
    {
        do
        {
            // Each frame keeps part of the remaining rotation: with damping 1 at 60 fps the lerp
            // factor is about 0.017, so about 98% remains. Quaternion equality in Unity is
            // approximate, so the loop ends once the rotation is near identity.
            moveRotation = Quaternion.Lerp(moveRotation, Quaternion.identity, Time.deltaTime * damping);
            Rotate(moveRotation);
            yield return null;
        } while (moveRotation != Quaternion.identity);
    }

    private void StopPinchRotationSmoothly()
    {
        StopPinchRotationSmoothly(pinchRotationDamping);
    }

    private void StopPinchRotationSmoothly(float damping)
    {
        if (stopPinchRotationCoroutine != null)
        {
            StopCoroutine(stopPinchRotationCoroutine);
        }
        if (smoothRotationCoroutine != null)
        {
            StopCoroutine(smoothRotationCoroutine);
        }
        stopPinchRotationCoroutine = StartCoroutine(DoStopPinchRotationSmoothly(damping));
    }

    private IEnumerator DoStopPinchRotationSmoothly(float damping)
    {
        do
        {
            // Same decay as DoStopMovingSmoothly, applied to the pinch rotation.
            pinchRotation = Quaternion.Lerp(pinchRotation, Quaternion.identity, Time.deltaTime * damping);
            Rotate(pinchRotation);
            yield return null;
        } while (pinchRotation != Quaternion.identity);
    }

    private void StopZoomingSmoothly()
    {
        StopZoomingSmoothly(zoomDamping);
    }

    private void StopZoomingSmoothly(float damping)
    {
        if (stopZoomingCoroutine != null)
        {
            StopCoroutine(stopZoomingCoroutine);
        }
        stopZoomingCoroutine = StartCoroutine(DoStopZoomingSmoothly(damping));
    }

    private IEnumerator DoStopZoomingSmoothly(float damping)
    {
        do
        {
            // Decays the zoom step each frame, even for steps that Zoom rejects; the loop ends
            // when the vector is approximately zero.
            zoomVector = Vector3.Lerp(zoomVector, Vector3.zero, Time.deltaTime * damping);
            Zoom(zoomVector);
            yield return null;
        } while (zoomVector != Vector3.zero);
    }

    private bool RayCastHitGround(Vector2 screenPoint, int layerMask = 1 << 0)
    {
        Vector3 hitPoint;
        return RayCastHitGround(screenPoint, out hitPoint, layerMask);
    }

    private bool RayCastHitGround(Vector2 screenPoint, out Vector3 hitPoint, int layerMask = 1 << 0)
    {
        Transform hitObject;
        return RayCastHitGround(screenPoint, out hitPoint, out hitObject, layerMask);
    }

    private bool RayCastHitGround(Vector2 screenPoint, out Vector3 hitPoint, out Transform hitObject, int layerMask = 1 << 0)
    {
        var ray = Camera.ScreenPointToRay(screenPoint);
        // Casts up to maxZoomDistance and takes the first hit tagged AwEarth; when none matches,
        // FirstOrDefault yields a default hit whose transform is null, which selects the miss
        // branch.
        var hitInfo = Physics.RaycastAll(ray, maxZoomDistance, layerMask).FirstOrDefault(h => h.transform.CompareTag("AwEarth"));
        if (hitInfo.transform != null)
        {
            hitPoint = hitInfo.point;
            hitObject = hitInfo.transform;
            return true;
        }

        // On a miss hitPoint is zero, so callers must rely on the return value.
        hitPoint = Vector3.zero;
        hitObject = null;
        return false;
    }
}
