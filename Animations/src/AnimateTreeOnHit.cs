/*
 * Wobbles a tree when it is hit. The tree's hit event stores the hit direction, derives a
 * horizontal axis from it and restarts the hit animation. UpdateProperties then reads the current
 * wobbleAmount and windOffsetAmount. It turns them into trunk and canopy rotations and a
 * per-renderer shader wind offset. Only trees on the player's current island do this work:
 * island-change events switch the Animator on or off and gate updates.
 */
using System.Collections.Generic;
using UnityEngine;

public class AnimateTreeOnHit : MonoBehaviour {
    public Animator animator;
    public TreeLog tree;
    public string hitAnimation;
    public float wobbleAmount;
    public Vector2 windOffsetAmount;
    /// <summary>
    /// Holds every enabled instance, added in OnEnable and removed in OnDisable, so
    /// UpdateProperties can be called on each from outside.
    /// </summary>
    static public List<AnimateTreeOnHit> All { get; private set; } = new List<AnimateTreeOnHit>();
    private Vector3 axis;
    private Vector3 direction;
    private MaterialPropertyBlock properties;

    private Island belongingIsland;
    private bool islandIsActive;
    private void Start() {
        belongingIsland = GetComponentInParent<Island>();
        // Start runs after OnEnable, so the owning island is found before the first comparison;
        // until then islandIsActive stays false and updates are skipped.
        OnPlayerEnteredIsland(Simulator.current.island);
    }
    void OnEnable() {
        tree.onHit.AddListener(OnHit);
        Events.playerTravelledToIsland += OnPlayerEnteredIsland;
        Events.playerTeleportedToIsland += OnPlayerEnteredIsland;
        Events.playerSteppedOntoIsland += OnPlayerEnteredIsland;
        // One property block is reused for every canopy renderer on each update.
        properties = new MaterialPropertyBlock();
        All.Add(this);
    }

    private void OnDisable() {
        tree.onHit.RemoveListener(OnHit);
        Events.playerTravelledToIsland -= OnPlayerEnteredIsland;
        Events.playerTeleportedToIsland -= OnPlayerEnteredIsland;
        Events.playerSteppedOntoIsland -= OnPlayerEnteredIsland;
        All.Remove(this);
    }

    private void OnPlayerEnteredIsland(Island island) {
        // Compares by reference, so a null or different island turns the tree's animation off.
        islandIsActive = belongingIsland == island;
        animator.enabled = islandIsActive;
    }

    public void UpdateProperties() {
        if(!islandIsActive)
            return;

        for(int i = 0; i < tree.canopy.renderers.Count; i++) {
            Renderer treeCanopy = tree.canopy.renderers[i];
            treeCanopy.GetPropertyBlock(properties);
            // The wind offset is expressed in each renderer's local space; windOffsetAmount.x
            // scales the horizontal components and .y is a fixed vertical lift, e.g. direction
            // (1,0,0) on an unrotated renderer with amount (0.2, 0.1) gives (0.2, 0.1, 0, 0).
            Vector3 localWindDir = treeCanopy.transform.InverseTransformDirection(direction);
            properties.SetVector("_WindOffset", new Vector4(localWindDir.x * windOffsetAmount.x, windOffsetAmount.y, localWindDir.z * windOffsetAmount.x, 0));
            treeCanopy.SetPropertyBlock(properties);
        }

        // A wobbleAmount of 1 maps to 180 degrees about the axis, so 0.05 gives 9 degrees.
        Quaternion rotationOffset = Quaternion.AngleAxis(wobbleAmount * 180, axis);
        GameObject trunkInstance = tree.trunk.instance;
        if(trunkInstance) {
            // The offset is applied on top of the spawn rotation rather than accumulated, so each
            // call replaces the previous tilt.
            trunkInstance.transform.localRotation = rotationOffset * tree.trunk.GetSpawnRotation();
        }

        GameObject canopyInstance = tree.canopy.instance;
        if(canopyInstance) {
            canopyInstance.transform.localRotation = rotationOffset * tree.canopy.GetSpawnRotation();
        }
    }

    private void OnHit(Vector3 direction) {
        this.direction = direction;
        // The axis is perpendicular to both up and the hit direction, so the wobble swings in the
        // vertical plane of the hit; a vertical direction gives a zero axis.
        axis = Vector3.Cross(Vector3.up, direction);
        // Normalized time 0 restarts the clip from its start on every hit, even mid-play.
        animator.Play(hitAnimation, -1, 0f);
    }
}
