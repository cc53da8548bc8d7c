/*
 * An always-physical, interactable Piece whose Animator runs only while the player is on this
 * obstacle's island. Three island-entry events, subscribed in OnEnable and removed in OnDisable,
 * plus one check in Start, keep the animator in step. Wobble plays a directional trigger relative
 * to the obstacle's own facing.
 */
using UnityEngine;

public class Obstacle : Piece {
    public bool requiresDiagonalFill = true;

    [SerializeField]
    private int _height = 2;

    [SerializeField]
    private Animator animator;

    private bool islandIsActive;

    public override int height {
        get { return _height; }
    }

    public override PieceType type { get {
            return PieceType.Obstacle;
        }
    }

    public override bool IsPhysical()
    {
        return true;
    }

    public override bool IsStandable()
    {
        // Standable only if its top rises above 2; e.g. height 2 at y 0 reaches 2 and is not
        // standable, while at y 2 it reaches 4 and is.
        return position.y + _height > 2;
    }

    public override bool BlocksLandDecoration()
    {
        return true;
    }

    public override bool IsInteractable()
    {
        return true;
    }

    // MARK: Animator Management

    protected override void OnEnable() {
        base.OnEnable();
        Events.playerTravelledToIsland += OnPlayerEnteredIsland;
        Events.playerTeleportedToIsland += OnPlayerEnteredIsland;
        Events.playerSteppedOntoIsland += OnPlayerEnteredIsland;
    }

    protected override void OnDisable() {
        base.OnDisable();
        Events.playerTravelledToIsland -= OnPlayerEnteredIsland;
        Events.playerTeleportedToIsland -= OnPlayerEnteredIsland;
        Events.playerSteppedOntoIsland -= OnPlayerEnteredIsland;
    }

    protected override void Start() {
        base.Start();
        // Runs the check once at start for the simulator's current island, since the events only
        // report later moves.
        OnPlayerEnteredIsland(Simulator.current.island);
    }

    private void OnPlayerEnteredIsland(Island island) {
        // disable animator if it's not on the player's current island.
        islandIsActive = this.island == island;
        // The animator is optional; without one only the flag is updated.
        if (animator != null) animator.enabled = islandIsActive;
    }

    // MARK: Special visuals

    public void Wobble(Vector3i worldDirection) {
        if (animator == null) return;
        // Converts the world direction into the obstacle's local frame so the trigger matches its
        // own side; non-cardinal results fire no trigger.
        Vector3i d = Vector3i.InverseRotate(worldDirection, direction);
        if (d == Vector3i.north) {
            animator.SetTrigger("Wobble N");
        } else if (d == Vector3i.south) {
            animator.SetTrigger("Wobble S");
        } else if (d == Vector3i.east) {
            animator.SetTrigger("Wobble E");
        } else if (d == Vector3i.west) {
            animator.SetTrigger("Wobble W");
        }
    }
}
