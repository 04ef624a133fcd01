/*
 * Moves the object along a BezierCurve, heading for the point at parameter t and advancing t by
 * 0.01 each time it gets close, with t wrapping below 0.999. When useGravity is set, it also turns
 * the object to face its target, with its up direction pointing away from the world origin. Start
 * places the object at the point at t and aims it toward the point at 0.01.
 */
using UnityEngine;
using UnityLibrary.Additions;
using UnityLibrary.Extensions;
using UnityLibrary;

public class CurveMoverWithGravity : OptimizedMonoBehaviour {

    #region Public Variables

    #endregion

    #region Private Variables

    [SerializeField]
    private BezierCurve curve;

    private Vector3 destinationPoint;

    [SerializeField]
    private float speed = 1.0f;

    [SerializeField]
    private float t = 0.001f;

    [SerializeField]
    private bool useGravity = true;

    #endregion

    #region FinalVariables

    #endregion

    #region Methods

    void Awake () { 

        this.Check("curve", curve != null, LogType.Warning); 

    }

    void Start () {

        if (curve != null) {
            destinationPoint = curve.GetPointAt(t);
        }

        transform.position = destinationPoint;
        transform.rotation = Quaternion.LookRotation(curve.GetPointAt(0.01f) - transform.position, 
            transform.transform.position - Vector3.zero);

    }

    void Update () {

        if (curve != null) {

            // A squared distance of 0.1 means the object counts as arrived within about 0.32 units
            // of the target.
            if ((transform.position - destinationPoint).sqrMagnitude > 0.1f) {
                transform.position = Vector3.MoveTowards(transform.position, destinationPoint, Time.deltaTime * speed);
            }
            else {
                // Repeat wraps t back to the start: 0.995 plus 0.01 becomes 0.006.
                t = Mathf.Repeat(t + 0.01f, 0.999f);
                destinationPoint = curve.GetPointAt(t);
            }
            
        }
            
        if (useGravity) {

            // The up vector is the object's position minus the origin, so the object stays upright
            // relative to the origin while facing its target.
            var newRot = Quaternion.LookRotation(destinationPoint - transform.position,
                transform.transform.position - Vector3.zero);

            // Lerping by deltaTime times speed eases toward the new heading instead of snapping; a
            // factor above 1 is clamped, giving newRot outright.
            transform.rotation = Quaternion.Lerp(Quaternion.identity * transform.rotation, newRot, Time.deltaTime * speed);

        }

    }

    #endregion
}
