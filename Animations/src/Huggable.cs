/*
 * Switches a hug animation: Hugged plays it with a sound only from the Unhugged state and
 * otherwise fires Rehug, while AlreadyHugged shows the finished pose by starting at normalized
 * time 1.
 */
using UnityEngine;

public class Huggable : MonoBehaviour {
    public Animator animator;

    public void Unhugged() {
        animator.Play("Unhugged", -1, 0);
    }

    public void AlreadyHugged()
    {
        animator.Play("Hugged", -1, 1.0f);
    }

    public void Hugged() {
        
        if (animator.GetCurrentAnimatorStateInfo(0).IsName("Unhugged")) {
            animator.Play("Hugged");
            Globals.sounds.snowmanPopsOutArms.Play();
        } else {
            animator.SetTrigger("Rehug");            
        }
        
    }
}
