/*
 * A tree piece whose height is its stump prefab's height plus four for each unit of log length.
 * With TreeStump's height of 1 and a log of length 2, that gives 9. It is physical, blocks land
 * decoration, and forwards hits to Events.treeHit while enabled.
 */
using UnityEngine;

public class TreeLog : Piece
{
    public Log logPrefab;
    public TreeStump treeStumpPrefab;
    public TreeType treeType;

    public SpawnCanopyPrefab canopy;
    public SpawnStumpPrefab stump;
    public SpawnTrunkPrefab trunk;

    public override int height { get { return treeStumpPrefab.height + (4 * logPrefab.length); } }
    public override PieceType type { get { return PieceType.Tree; } }

    public override bool IsPhysical()
    {
        return true;
    }

    public override bool BlocksLandDecoration()
    {
        return true;
    }
    
    protected override void OnEnable()
    {
        base.OnEnable();
        this.onHit.AddListener(OnHit);
    }

    protected override void OnDisable()
    {
        base.OnDisable();
        this.onHit.RemoveListener(OnHit);
    }

    private void OnHit(Vector3 position)
    {
        Events.treeHit?.Invoke(this);
    }
}
