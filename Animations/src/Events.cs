/// <summary>
/// The game's global events. Each is a plain multicast delegate field: listeners add themselves with
/// += and remove themselves with -=, and the code that raises an event invokes it when it is not null.
/// </summary>
public static class Events
{
    /// <summary>
    /// Signature for events that carry no data. Because the fields are static, a listener that
    /// never removes itself stays referenced, and assigning with = instead of += drops every
    /// listener already added.
    /// </summary>
    public delegate void VoidEvent();
    /// <summary>
    /// Signature for a handler that is given one Sounds.Sound.
    /// </summary>
    public delegate void SoundEvent(Sounds.Sound sound);

    /// <summary>
    /// Data-free events, in alphabetical order. A field with no listeners is null, so invoking it
    /// directly throws.
    /// </summary>
    public static VoidEvent biomeChanged;
    public static VoidEvent biomeColorsChanged;
    public static VoidEvent cameraUpdated;
    public static VoidEvent captionHidden;
    public static VoidEvent captionShown;
    public static VoidEvent capturingThumbnail;
    public static VoidEvent configChanged;
    public static VoidEvent cursorDown;
    public static VoidEvent cursorMove;
    public static VoidEvent cursorUp;
    public static VoidEvent endingShown;
    public static VoidEvent fireworksBurst;
    public static VoidEvent friendHugged;
    public static VoidEvent gameStateChanged;
    public static VoidEvent gridViewChanged;
    public static VoidEvent impact;
    public static VoidEvent inputMethodChanged;
    public static VoidEvent introImpact;
    public static VoidEvent islandCoordinatesChanged;
    public static VoidEvent languageChanged;
    public static VoidEvent lateUpdate;
    public static VoidEvent load;
    public static VoidEvent logFellIntoWater;
    public static VoidEvent menuCreditsFinished;
    public static VoidEvent menuCreditsStarted;
    public static VoidEvent playerActed;
    public static VoidEvent playerBalanced;
    public static VoidEvent playerChopped;
    public static VoidEvent playerDriftedOffOnRaft;
    public static VoidEvent playerMoved;
    public static VoidEvent playerPeeked;
    public static VoidEvent playerPushed;
    public static VoidEvent playerRolled;
    public static VoidEvent playerSat;
    public static VoidEvent playerSatOnBench;
    public static VoidEvent playerStartedDrinkingCoffee;
    public static VoidEvent playerStartedEatingPopcorn;
    public static VoidEvent playerStartedRidingRaft;
    public static VoidEvent playerStood;
    public static VoidEvent playerStoodFromBench;
    public static VoidEvent playerStoppedDrinkingCoffee;
    public static VoidEvent playerStoppedEatingPopcorn;
    public static VoidEvent playerStoppedRidingRaft;
    public static VoidEvent playerWarpedElsewhere;
    public static VoidEvent preRedo;
    public static VoidEvent preUndo;
    public static VoidEvent raftFormed;
    public static VoidEvent raftJourneyStopped;
    public static VoidEvent raftPushoff;
    public static VoidEvent redo;
    public static VoidEvent reset;
    public static VoidEvent setupForIntro;
    public static VoidEvent startedRedoing;
    public static VoidEvent startedUndoing;
    public static VoidEvent stoppedRedoing;
    public static VoidEvent stoppedUndoing;
    public static VoidEvent titleCardShown;
    public static VoidEvent trophyPlaqueHidden;
    public static VoidEvent trophyPlaqueShown;
    public static VoidEvent undo;
    public static VoidEvent update;
    public static VoidEvent warpModeEntered;
    public static VoidEvent warpModeExited;
    public static VoidEvent warpModeFinishedTransitioningIn;
    public static VoidEvent warpModeFinishedTransitioningOut;
    public static VoidEvent warpModeStartedTransitioningIn;
    public static VoidEvent warpModeStartedTransitioningOut;

    /// <summary>
    /// Events that carry a string, passed to every listener as given.
    /// </summary>
    public static System.Action<string> animationEvent;
    public static System.Action<string> triggerEvent;

    /// <summary>
    /// Events that carry a world position.
    /// </summary>
    public static System.Action<UnityEngine.Vector3> cameraMoved;
    public static System.Action<UnityEngine.Vector3> hit;

    /// <summary>
    /// Event that carries one float level.
    /// </summary>
    public static System.Action<float> fogPercentageChange;

    /// <summary>
    /// Events that carry the island concerned.
    /// </summary>
    public static System.Action<Island> islandDespawned;
    public static System.Action<Island> islandDiscovered;
    public static System.Action<Island> islandReset;
    public static System.Action<Island> islandRevisited;
    public static System.Action<Island> islandSpawned;
    public static System.Action<Island> islandVisited;
    public static System.Action<Island> islandVisuallyDiscovered;
    public static System.Action<Island> islandVisuallyRevisited;
    public static System.Action<Island> islandVisuallyVisited;
    public static System.Action<Island> playerHistoryWarpedToIsland;
    public static System.Action<Island> playerSteppedOntoIsland;
    public static System.Action<Island> playerTeleportedToIsland;
    public static System.Action<Island> playerTravelledToIsland;
    public static System.Action<Island> raftArrivedAtIsland;

    /// <summary>
    /// Events that carry the log concerned.
    /// </summary>
    public static System.Action<Log> logFell;
    public static System.Action<Log> logFinishedRolling;
    public static System.Action<Log> logLifted;
    public static System.Action<Log> logSlid;
    public static System.Action<Log> logSplashed;
    public static System.Action<Log> logSplit;
    public static System.Action<Log> logStartedRolling;

    /// <summary>
    /// Event that carries the piece that was interacted with.
    /// </summary>
    public static System.Action<Piece> pieceInteractedWith;

    /// <summary>
    /// Event that carries the raft that splashed.
    /// </summary>
    public static System.Action<Raft> raftSplashed;

    /// <summary>
    /// Events that carry the tree concerned.
    /// </summary>
    public static System.Action<TreeLog> treeChopped;
    public static System.Action<TreeLog> treeHit;
}
