/*
 * A warp piece that plays directional entry animations and an exit animation with a particle
 * burst. capabilities is a flags value, so one point can be an entrance, an exit or both (value
 * 3). exitDirection is east, or west when the point is flipped.
 */
using UnityEngine;

public class WarpPoint : Piece
{
    [System.Flags]
    public enum Capabilities { Entrance = 1 << 0, Exit = 1 << 1 }

    [EnumFlags]
    public Capabilities capabilities;
    public bool requiresActivation;

    public Animator animator;
    public ParticleSystem burstParticles;

    [SerializeField] private int _height;
    
    [SerializeField] private bool _flipped = false;

    public override int height { get { return _height; } }
    public bool flipped { get { return _flipped; } }
    public Vector3i exitDirection { get { return _flipped ? Vector3i.west : Vector3i.east; } }

    public override PieceType type { get { return PieceType.WarpPoint; } }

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
        return true;
    }

    public override bool BlocksLandDecoration()
    {
        return true;
    }

    /// <summary>
    /// Mirrors the x component when flipped so the clip names match the unflipped model: a flipped
    /// point entered from east plays "Enter W". Directions other than the four cardinals play
    /// nothing.
    /// </summary>
    public void PlayerEntered(Vector3i direction)
    {
        if (_flipped)
        {
            direction.x = -direction.x;
        }
        
        if (direction == Vector3i.north)
        {
            // Layer -1 and time 0 restart the state from its beginning even if it is already
            // playing.
            animator.Play("Enter N", -1, 0);
        }
        else if (direction == Vector3i.east)
        {
            animator.Play("Enter E", -1, 0);
        }
        else if (direction == Vector3i.south)
        {
            animator.Play("Enter S", -1, 0);
        }
        else if (direction == Vector3i.west)
        {
            animator.Play("Enter W", -1, 0);
        }
    }

    public void PlayerExited()
    {
        animator.Play("Exit", -1, 0);
        burstParticles.Play();
    }

    public void Activate()
    {
    }

    public void AlreadyActivated()
    {
    }
}
