/*
 * Hides its own game object on each enable until the tutorial is skipped.
 */
using UnityEngine;

public class DontShowOnHint : MonoBehaviour
{
    void OnEnable()
    {
        if (!BelnoRix.Hint.HintController.WasTutorialSkiped)
            gameObject.SetActive(false);
    }
}
