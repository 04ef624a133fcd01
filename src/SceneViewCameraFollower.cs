/*
 * Declares an empty component, marked to run in edit mode, with no behaviour.
 */
using UnityEngine;

[ExecuteInEditMode]
public class SceneViewCameraFollower : MonoBehaviour
{
}
