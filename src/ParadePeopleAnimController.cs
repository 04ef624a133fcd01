/*
 * Starts each crowd figure's Animator on a random animation through its SetAnim integer.
 */
using UnityEngine;

[RequireComponent(typeof(Animator))]
public class ParadePeopleAnimController : MonoBehaviour 
{
	private Animator anim;

	private void Start () 
	{
		this.anim = this.GetComponent<Animator>();

		int amountClip = anim.runtimeAnimatorController.animationClips.Length;
		// The upper bound is excluded, so with 5 clips the value is 1, 2 or 3.
		this.anim.SetInteger("SetAnim", Random.Range(1, amountClip - 1));
	}
}
