/*
 * Plays an Animator state picked by index from colorAnimations, and cross-fades to another picked
 * state over duration seconds on request.
 */
using UnityEngine;
using UnityEngine.Video;

public class AnimationBlender : MonoBehaviour
{
    private Animator animator;
    private Coroutine colorChangeRoutine;
	
	public float duration = 1f;
	
	public string[] colorAnimations;
    public int baseAnimationIndex;
	
	private int colorIndex = 0;
   

    private void OnEnable()
    {
        animator = GetComponent<Animator>();
        // Each enable restarts the last picked state, which is index 0 at first.
        animator.Play(colorAnimations[colorIndex]);
    }

    public void ChangeAnimation(int index)
    {
        colorIndex = index;
        animator.CrossFade(colorAnimations[index], duration, 0);
    }

}
