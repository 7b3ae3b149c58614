// Stand-in for the AnimatorEvents helper component (plain replacement written from the game's callers).
using UnityEngine;

public class AnimatorEvents : MonoBehaviour
{
	public Animator animator;
	public Transform target;

	public void SetAnimator(Animator animator)
	{
		this.animator = animator;
	}

	public void SetTarget(Transform target)
	{
		this.target = target;
	}
}
