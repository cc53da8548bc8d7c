using System;

/// <summary>
/// What a piece is. Each kind has its own bit so that sets of kinds can be tested with a mask;
/// Unknown (no bits) is what a plain Piece reports.
/// </summary>
[Flags]
public enum PieceType
{
    Unknown = 0,
    None = Unknown,
    Player = 1 << 0,
    Land = 1 << 1,
    Log = 1 << 2,
    Raft = 1 << 3,
    Tree = 1 << 4,
    TreeStump = 1 << 5,
    Rock = 1 << 6,
    Obstacle = 1 << 7,
    ShallowWater = 1 << 8,
    Ramp = 1 << 9,
    Trigger = 1 << 10,
    ShouldBeLand = 1 << 11,
    ShouldBeWater = 1 << 12,
    Monument = 1 << 13,
    Landmark = 1 << 14,
    Villager = 1 << 15,
    Campfire = 1 << 16,
    Caption = 1 << 17,
    ActiveSpawnPoint = 1 << 18,
    PassiveSpawnPoint = 1 << 19,
    WarpPoint = 1 << 20,
    Birdsnest = 1 << 21,

    /// <summary>
    /// Pieces the player kicks rather than pushes.
    /// </summary>
    Rocks = Rock | Obstacle,

    /// <summary>
    /// Pieces that move when pushed: trees, logs and rafts.
    /// </summary>
    InteractablePlatforms = Tree | Log | Raft,

    /// <summary>
    /// Everything a tap can act on.
    /// </summary>
    Interactable = InteractablePlatforms | Rocks | WarpPoint | Landmark,
}
