/*
 * Plays an effect at start, and on Close stops it and swings two fence parts to fixed closed
 * rotations. CloseFence turns both parts a small fraction of the remaining angle each frame until
 * the left part's rotation equals closedL.
 */
using UnityEngine;
using UnityLibrary.Effects;
using UnityLibrary.Extensions;

public class TrotCarFenceOpen : MonoBehaviour
{

    [SerializeField]
    private Effect effect;
    [SerializeField]
    private Transform fenceL, fenceR;

    private Quaternion closedL = new Quaternion(0f, 0.647878f, 0f, 0.7617441f);
    private Quaternion closedR = new Quaternion(0f, -0.6494873f, 0f, 0.7603724f);
    private Quaternion openright;

    private Coroutine closeCorutine;
    [SerializeField]
    private float time = 0.1f;

    public Quaternion test = new Quaternion();

    private void Awake()
    {
        if (this.Check("effect", effect != null, LogType.Warning))
        {
            effect.Play();
        }
    }

    [ContextMenu("Close")]
    public void Close()
    {
        if (closeCorutine != null)
        {
            StopCoroutine(closeCorutine);
        }
        // Restarting cancels a close already in progress, so two loops never rotate the fences at
        // once.
        closeCorutine = StartCoroutine(CloseFence());
        if (effect != null)
        {
            effect.Stop();
        }
    }

    private System.Collections.IEnumerator CloseFence()
    {
        var posl = new Quaternion();
        var posr = new Quaternion();
        fenceL.rotation = posl;
        fenceR.rotation = posr;
        while (fenceL.rotation != closedL)
        {
            // Each frame covers time × fixedDeltaTime of the remaining way; with time 0.1 and a
            // fixed step of 0.02 s that is 0.2 %, so the motion slows as it nears the target.
            fenceL.localRotation = Quaternion.Slerp(fenceL.localRotation, closedL, (time * Time.fixedDeltaTime));
            fenceR.localRotation = Quaternion.Slerp(fenceR.localRotation, closedR, (time * Time.fixedDeltaTime));
            yield return new WaitForEndOfFrame();
        }
    }

    [ContextMenu("showQuaternion")]
    private void Show()
    {
        // Copies the left fence's current local rotation into the public field so it can be read
        // in the Inspector.
        test = fenceL.localRotation;
    }
}
