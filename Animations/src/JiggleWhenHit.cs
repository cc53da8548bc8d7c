/*
 * Fires the animator's Jiggle trigger whenever the required sibling Piece raises onHit; the
 * listener is added on enable and removed on disable, so a disabled component does not react to
 * hits.
 */
using UnityEngine;

[RequireComponent(typeof(Piece))]
public class JiggleWhenHit : MonoBehaviour
{
    [SerializeField]
    private Animator animator;

    private Piece piece;

    void OnEnable()
    {
        piece = GetComponent<Piece>();
        piece.onHit.AddListener(OnHit);
    }

    void OnDisable()
    {
        piece.onHit.RemoveListener(OnHit);
        piece = null;
    }

    private void OnHit(Vector3 position)
    {
        animator.SetTrigger("Jiggle");
    }
}
