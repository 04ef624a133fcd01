/*
 * Swings a set of transforms back and forth each frame on top of the local rotations they had at
 * Start. Start caches those rotations; LateUpdate blends between two fixed rotations and
 * multiplies each cached rotation by the blend, so the swing stays relative to each transform's
 * starting pose.
 */
using UnityEngine;
using UnityLibrary;

public class AwRotatePinPongObj : MonoBehaviour {

    [SerializeField]
    private Transform[] rotateTransforms;

    #region Private Variables

    private Quaternion rotCurent;
    private Quaternion[] cashLocalRotation;

    #endregion

    #region FinalVariables

    private Quaternion rotA = new Quaternion(0, -0.1305262f, 0, 0.9914449f);
    private Quaternion rotB = new Quaternion(0, 0.1305262f, 0, 0.9914449f);

    #endregion

    #region Methods

    void Start () {

        cashLocalRotation = cashLocalRotation ?? new Quaternion[rotateTransforms.Length];

        for (int i = 0; i < cashLocalRotation.Length; i++) {
            cashLocalRotation[i] = rotateTransforms[i].localRotation;
        }

	}

    void LateUpdate () {
        
        // PingPong sends Time.time from 0 up to 1 and back, so the blend goes from rotA to rotB in
        // one second and returns over the next.
        rotCurent = Quaternion.Lerp(rotA, rotB, Mathf.PingPong(Time.time, 1.0f));

        for (int i = 0; i < rotateTransforms.Length; i++) {
            // Applying the swing after the cached rotation turns each transform about its own
            // local axes.
            rotateTransforms[i].localRotation = cashLocalRotation[i] * rotCurent;
        }
        
    }

    #endregion
}
