/*
 * A conversational piece of height 5 that is interactable and physical but not standable, driven
 * through its Animator parameters.
 */
using UnityEngine;

public class Villager : Piece
{
    [SerializeField] private Animator animator;

    public override int height { get { return 5; } }
    public override PieceType type { get { return PieceType.Villager; } }

    public string place;
    public string character;

    public override bool IsInteractable()
    {
        return true;
    }

    public override bool IsPhysical()
    {
        return true;
    }

    public override bool IsStandable()
    {
        return false;
    }

    public override bool BlocksLandDecoration()
    {
        return true;
    }

    public void EnterConversation(float degreesToTurn)
    {
        animator.SetFloat("Turn", degreesToTurn);
        animator.SetBool("Conversing", true);
    }

    public void ExitConversation()
    {
        animator.SetBool("Conversing", false);
    }

    /// <summary>
    /// Fires a one-shot animator trigger.
    /// </summary>
    public void Flourish()
    {
        animator.SetTrigger("Flourish");
    }

    /// <summary>
    /// Reads the animator's "Ready To Talk" bool, which this class never sets.
    /// </summary>
    public bool ReadyToTalk()
    {
        return animator.GetBool("Ready To Talk");
    }
}
