/*
 * A multi-cell Piece whose footprint is its dimensions rotated by its direction. RecalculateBounds
 * caches the bounds that the bounds property returns, and the transform position is converted to
 * and from the bottom centre of those bounds so the model sits centred over its cells.
 */
using UnityEngine;
using UnityEngine.Serialization;

public class Landmark : Piece {
    public LandmarkGroup group;
    public Vector3i dimensions = Vector3i.one;
    public InteractionBehaviour interactionBehaviour = InteractionBehaviour.ViewCaption;
    public bool hasBeenCombined;

    public Animator animator;
    public Sounds.NoOverlaps captionSound;
    public Sounds.Looping spatialSound;
    public int spatialSoundLoopLength = 0;

    [SerializeField]
    private bool physical = true;

    public enum InteractionBehaviour {
        None,
        // default behavior: player can view the caption of landmarks with captions
        ViewCaption,
        TrophyCollectible,
        Hug,
        CoffeeHut,
        FerryOutro,
        PopcornHut,
        Bench
    }

    public override int height {
        get { return dimensions.y; }
    }

    private Boundsi landmarkBounds;
    public override PieceType type { get { return PieceType.Landmark; } }
    public override Boundsi bounds { get { return landmarkBounds; } }

    public override bool IsInteractable()
    {
        return true;
    }

    public override bool IsPhysical()
    {
        return physical;
    }

    public override bool IsStandable()
    {
        return false;
    }

    public override bool BlocksLandDecoration()
    {
        return true;
    }

    public override Vector3 GetTransformPositionFromState()
    {
        Boundsi bounds = this.bounds;
        // Centre in x and z but the floor in y; e.g. bounds (0,0,0) to (2,3,0) give a position of
        // (1,0,0).
        Vector3 center = (bounds.min + bounds.max).ToVector3() * 0.5f;
        return new Vector3(center.x, bounds.min.ToVector3().y, center.z);
    }

    public override PieceState GetPieceStateFromTransform()
    {
        Vector3i f = (transform.rotation * Vector3.forward).ToVector3i();
        Vector3 worldTransformPosition = transform.position;

        // Reverses the centring by subtracting half the rotated extent in x and z only; e.g. a
        // horizontal extent of 2 along x moves the position back by 1.
        Vector3i bakedDimensions = Vector3i.Rotate(dimensions - Vector3i.one, f);
        Vector3 worldBakedPosition = worldTransformPosition - new Vector3(bakedDimensions.x, 0, bakedDimensions.z) * 0.5f;

        return new PieceState {
            direction = f,
            position = worldBakedPosition.ToVector3i()
        };
    }

    protected override void RecalculateBounds()
    {
        Vector3i min = position;
        // Rotation can put the far corner below position in x or z, so Min and Max reorder the two
        // corners before the bounds are built.
        Vector3i max = position + Vector3i.Rotate(dimensions - Vector3i.one, direction);

        landmarkBounds = new Boundsi(Vector3i.Min(min, max), Vector3i.Max(min, max));
    }

    void OnValidate() {
        // Clamps every dimension to at least 1 when edited in the inspector, so dimensions minus
        // one never goes negative in the bounds maths.
        dimensions = Vector3i.Max(Vector3i.one, dimensions);
    }
}
