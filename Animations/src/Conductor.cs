/*
 * Drives the game's adaptive audio from gameplay events. While enabled, this MonoBehaviour
 * subscribes handlers to the static Events hub, and each handler starts, stops or fades sounds
 * held in the SoundLibrary. The state shared between handlers is the current island type and a 0–1
 * fullness value. Piece interactions, discoveries and idle time move fullness, and LateUpdate
 * pushes it, together with a movement flag, into the island puzzle loop every frame. Island visits
 * and loads reclassify the island and cross-fade fog ambience and landmark spatial loops to match,
 * while AllowDynamicSounds silences many event sounds during intro, title card or credits music.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class Conductor : MonoBehaviour
{
    /// <summary>
    /// Unknown is the enum's default, so islandType holds it until the first classification;
    /// GetIslandType never returns it, which makes the first visit always count as a type change.
    /// </summary>
    private enum IslandType { Unknown, Puzzle, Warp, Intro }

    /// <summary>
    /// Manhattan distance, in board cells, between the player's position and staged position at
    /// which a raft ride plays the short journey sound.
    /// </summary>
    public int minimumShortRaftJourneyDistance = 4;
    [HeaderAttribute("Fullness")]
    public float fullnessOnIslandDiscovered = (1f / 16f);
    /// <summary>
    /// Seconds without a piece interaction before each idle step while standing;
    /// fullnessSittingIdleTime applies instead while sitting, at a bench or at a hut.
    /// </summary>
    public float fullnessIdleTime = 5f;
    public float fullnessSittingIdleTime = 2f;
    /// <summary>
    /// Negative step applied per idle period, so fullness falls by 1/64 every 5 seconds of standing
    /// idleness, or every 2 seconds while sitting.
    /// </summary>
    public float fullnessOnIdle = -(1f / 64f);
    /// <summary>
    /// Floor that standing idleness cannot push fullness below; LateUpdate also raises fullness
    /// back up to it when it is lower.
    /// </summary>
    public float minimumFullnessToDropTo = 0.1f;
    [HeaderAttribute("Movement")]
    public float minimumMovementRate = 2f;
    /// <summary>
    /// The Movement parameter is 1 only when fullness is at least this value and the smoothed move
    /// rate exceeds minimumMovementRate moves per second.
    /// </summary>
    public float minimumFullnessToIncreaseMovement = 0.8f;

    public SoundLibrary sounds;
    public PieceAnimations pieceAnimations;
    public Progress progress;
    public Simulator simulator;

    private bool initialized = false;
    private IslandType islandType;
    /// <summary>
    /// Kept in the 0–1 range by every write and sent to the island puzzle loop's Fullness
    /// parameter.
    /// </summary>
    private float fullness;
    /// <summary>
    /// Set to the current time on each piece interaction, then moved forward by one idle period at
    /// a time in LateUpdate, so that idle steps repeat at a steady interval.
    /// </summary>
    private float lastPieceInteractionTime;
    /// <summary>
    /// Written every frame by LateUpdate with the instant move rate; nothing in this class reads it
    /// back.
    /// </summary>
    public float averageMovementRate;
    /// <summary>
    /// Together with lastPlayerMoveDeltaTime, written by OnPlayerMoved and read by LateUpdate to
    /// estimate the moves per second.
    /// </summary>
    private float lastPlayerMoveTime;
    private float lastPlayerMoveDeltaTime;
    /// <summary>
    /// Created fresh in OnEnable rather than serialized; it tracks the landmark loops currently
    /// held at half volume for the visited island.
    /// </summary>
    [NonSerialized]
    private List<Sounds.Looping> playingLandmarkSpatialSounds;

    // ----------

    private void OnEnable()
    {
        // Always-active events
        Events.load += OnLoad;
        // Method groups on sounds.undo and similar fields are bound at subscription time, so
        // sounds must be assigned before enabling, and OnDisable must mirror every line exactly
        // for the -= to remove the same delegates.
        Events.gameStateChanged += OnGameStateChanged;
        Events.introImpact += OnIntroImpact;
        Events.playerMoved += OnPlayerMoved;
        Events.playerChopped += OnPlayerChopped;
        Events.playerPushed += OnPlayerPushed;
        Events.playerRolled += OnPlayerRolled;
        Events.playerPeeked += OnPlayerPeekedOrBalanced;
        Events.playerBalanced += OnPlayerPeekedOrBalanced;
        Events.logFellIntoWater += OnLogFellIntoWater;
        Events.raftFormed += OnRaftFormed;
        Events.playerStood += OnPlayerStoodOrStoppedEating;
        Events.playerStoodFromBench += OnPlayerStoodOrStoppedEating;
        Events.playerStoppedDrinkingCoffee += OnPlayerStoodOrStoppedEating;
        Events.playerStoppedEatingPopcorn += OnPlayerStoodOrStoppedEating;
        Events.reset += OnPlayerStoodOrStoppedEating;
        Events.islandVisuallyDiscovered += OnIslandDiscovered;
        Events.islandVisuallyRevisited += OnIslandRevisited;
        Events.islandVisuallyVisited += OnIslandVisited;
        Events.pieceInteractedWith += OnPieceInteractedWith;
        Events.fogPercentageChange += OnFogPercentageChanged;
        Events.warpModeEntered += OnWarpModeEntered;
        Events.warpModeExited += OnWarpModeExited;
        Events.captionShown += OnCaptionShown;
        Events.trophyPlaqueShown += OnCaptionShown;
        Events.captionHidden += OnCaptionHidden;
        Events.startedUndoing += sounds.undo.Play;
        Events.startedUndoing += sounds.undoLoop.Play;
        Events.stoppedUndoing += sounds.undoLoop.Stop;
        Events.startedRedoing += sounds.redo.Play;
        Events.startedRedoing += sounds.undoLoop.Play;
        Events.stoppedRedoing += sounds.undoLoop.Stop;
        Events.treeChopped += OnTreeChopped;
        Events.biomeChanged += AutoPlayWeatherAmbience;
        Events.gameStateChanged += AutoPlayWeatherAmbience;
        Events.friendHugged += OnFriendHugged;
        Events.menuCreditsStarted += OnMenuCreditsStarted;
        Events.menuCreditsFinished += OnMenuCreditsFinished;

        // Cleared so the next game state that allows sounds restarts the base loops once after
        // re-enabling.
        initialized = false;
        playingLandmarkSpatialSounds = new List<Sounds.Looping>(4);
    }

    private void OnDisable()
    {
        // Mirrors OnEnable one line at a time; a handler left out here would stay attached to the
        // static events after this object is disabled.
        Events.load -= OnLoad;
        Events.gameStateChanged -= OnGameStateChanged;
        Events.introImpact -= OnIntroImpact;
        Events.playerMoved -= OnPlayerMoved;
        Events.playerChopped -= OnPlayerChopped;
        Events.playerPushed -= OnPlayerPushed;
        Events.playerRolled -= OnPlayerRolled;
        Events.playerPeeked -= OnPlayerPeekedOrBalanced;
        Events.playerBalanced -= OnPlayerPeekedOrBalanced;
        Events.logFellIntoWater -= OnLogFellIntoWater;
        Events.raftFormed -= OnRaftFormed;
        Events.playerStood -= OnPlayerStoodOrStoppedEating;
        Events.playerStoodFromBench -= OnPlayerStoodOrStoppedEating;
        Events.playerStoppedDrinkingCoffee -= OnPlayerStoodOrStoppedEating;
        Events.playerStoppedEatingPopcorn -= OnPlayerStoodOrStoppedEating;
        Events.reset -= OnPlayerStoodOrStoppedEating;
        Events.islandVisuallyDiscovered -= OnIslandDiscovered;
        Events.islandVisuallyRevisited -= OnIslandRevisited;
        Events.islandVisuallyVisited -= OnIslandVisited;
        Events.pieceInteractedWith -= OnPieceInteractedWith;
        Events.fogPercentageChange -= OnFogPercentageChanged;
        Events.warpModeEntered -= OnWarpModeEntered;
        Events.warpModeExited -= OnWarpModeExited;
        Events.captionShown -= OnCaptionShown;
        Events.trophyPlaqueShown -= OnCaptionShown;
        Events.captionHidden -= OnCaptionHidden;
        Events.startedUndoing -= sounds.undo.Play;
        Events.startedUndoing -= sounds.undoLoop.Play;
        Events.stoppedUndoing -= sounds.undoLoop.Stop;
        Events.startedRedoing -= sounds.redo.Play;
        Events.startedRedoing -= sounds.undoLoop.Play;
        Events.stoppedRedoing -= sounds.undoLoop.Stop;
        Events.treeChopped -= OnTreeChopped;
        Events.biomeChanged -= AutoPlayWeatherAmbience;
        Events.gameStateChanged -= AutoPlayWeatherAmbience;
        Events.friendHugged -= OnFriendHugged;
        Events.menuCreditsStarted -= OnMenuCreditsStarted;
        Events.menuCreditsFinished -= OnMenuCreditsFinished;
    }

    private void LateUpdate() // After board pieces in animations in simulator
    {
        // Any of these four flags counts as sitting, which shortens the idle period and lets
        // fullness sink all the way to zero.
        bool sitting = (simulator.player.sitting || simulator.coffeeHutManager.active || simulator.popcornHutManager.active || simulator.player.sittingOnBench);
        float idleTime = sitting ? fullnessSittingIdleTime : fullnessIdleTime;
        float minimumFullnessToDropTo = (islandType == IslandType.Intro) ? 0f : this.minimumFullnessToDropTo; // Allow dropping the fullness to zero during the intro theme, otherwise use the custom override value if set
        // At most one idle step per frame; because the timestamp advances by idleTime instead of
        // jumping to now, a long pause produces one step every idle period.
        if (Time.time > lastPieceInteractionTime + idleTime)
        {
            lastPieceInteractionTime += idleTime;
            if (sitting)
            {
                // When sitting, the floor is ignored, so steps of -1/64 can reach exactly 0, which
                // is the condition that starts the ocean ambience below.
                fullness = Mathf.Clamp01(fullness + fullnessOnIdle);
            }
            else if (fullness > minimumFullnessToDropTo)
            {
                // Example with floor 0.1: fullness 0.11 minus 0.015625 gives 0.094375, which is
                // clamped up to 0.1, so standing idleness stops at the floor.
                fullness = Mathf.Clamp(fullness + fullnessOnIdle, minimumFullnessToDropTo, 1f);
            }
            sounds.islandPuzzle.SeekParameter("Fullness", fullness, 0.1f);
        }
        if (!sitting && fullness < minimumFullnessToDropTo)
        {
            // Recovers at 1/50 per second, so fullness climbs from 0 to the default 0.1 floor in
            // about 5 seconds; during the intro the floor is 0 and this never runs.
            fullness = Mathf.Clamp(fullness + Time.deltaTime / 50f, 0f, minimumFullnessToDropTo);
            sounds.islandPuzzle.SetParameter("Fullness", fullness);
        }
        // Time since the last move, averaged with the previous move interval. Example: previous
        // interval 0.3 s and 0.1 s since the last move give 0.2 s, or 5 moves per second; after
        // 0.7 s without moving the average is 0.5 s, or 2 per second, which no longer exceeds the
        // default minimum.
        float now = Time.time - lastPlayerMoveTime;
        float deltaTime = Mathf.Lerp(lastPlayerMoveDeltaTime, now, 0.5f);
        float movementRate = (deltaTime > 0f ? (1f / deltaTime) : 0f);
        sounds.islandPuzzle.SetParameter("Movement", ((fullness >= minimumFullnessToIncreaseMovement && movementRate > minimumMovementRate) ? 1f : 0f));
        averageMovementRate = movementRate;

        // The IsPlaying check keeps this from restarting every frame; the ocean loop starts silent
        // and rises over 10 seconds.
        if (sitting && fullness == 0f && AllowDynamicSounds() && !sounds.sittingByTheOcean.IsPlaying())
        {
            sounds.sittingByTheOcean.Play();
            sounds.sittingByTheOcean.SetParameter("Fade", 0f);
            sounds.sittingByTheOcean.TransitionParameter("Fade", 0f, 1f, 10f, 0f);
            if (islandType == IslandType.Warp)
            {
                // On warp islands the fog ambience fades out under the ocean loop, and
                // OnPlayerStoodOrStoppedEating fades it back in.
                sounds.fogAmbience.TransitionParameter("Fade", 1f, 0f, 5f, 0f);
            }
        }
    }

    // ----------

    private void OnLoad()
    {
        // Reset state for a new island
        fullness = 0f;
        // fullness is zeroed before OnSetupInitialIsland, which may then raise it to the floor on
        // a warp island.
        averageMovementRate = 0f;

        // Play the initial sounds
        OnSetupInitialIsland(simulator.island);

        // If the intro theme is currently playing, make sure to start fading out its underlying music
        if (sounds.introTheme.IsPlaying())
        {
            // The title card check below uses the same pattern: a transition from 0 to 1 on these
            // tracks is what fades them out, per the comment above.
            sounds.introTheme.TransitionParameter("Fade", 0f, 1f, 5f, 0f);
        }

        // Do the same thing as above but for the title card sounds
        if (sounds.titleCard.IsPlaying())
        {
            sounds.titleCard.TransitionParameter("Fade", 0f, 1f, 5f, 0f);
        }
    }

    private void OnGameStateChanged()
    {
        // Runs once per enable, at the first state that allows sounds: the base loops start, the
        // puzzle loop starts silent and empty, then fades in over 5 seconds.
        if (!initialized && GameState.Has(GameState.Capabilities.AllowsSounds))
        {
            sounds.ambience.Play();
            sounds.fogAmbience.Play();
            sounds.islandPuzzle.Play();
            sounds.islandPuzzle.SetParameter("Fade", 0f);
            sounds.islandPuzzle.SetParameter("Fullness", 0f);
            sounds.islandPuzzle.TransitionParameter("Fade", 0f, 1f, 5f, 0f);
            OnSetupInitialIsland(simulator.island);
            initialized = true;
        }

        if (GameState.Is(GameState.RidingRaft) && AllowDynamicSounds())
        {
            // Both thresholds are checked independently, so a journey long enough for the long
            // sound also plays the short one.
            int raftJourneyDistance = Vector3i.ManhattanDistance(simulator.player.position, simulator.player.stagedPosition);
            if (raftJourneyDistance >= minimumShortRaftJourneyDistance)
            {
                sounds.raftJourneyShort.Play();
            }
            if (raftJourneyDistance >= simulator.minimumLongRaftJourneyDistance)
            {
                sounds.raftJourneyLong.Play();
                sounds.raftJourneyLong.SetParameter("Fade", 0f);
                sounds.raftJourneyLong.TransitionParameter("Fade", 0f, 1f, 5f, 0f);
                // The long journey loop fades in while the puzzle loop fades out; the
                // GameState.Was branch below reverses both once the ride ends.
                sounds.islandPuzzle.TransitionParameter("Fade", 1f, 0f, 5f, 0f);
            }
        }

        if (GameState.Is(GameState.FinishingDemo) && AllowDynamicSounds())
        {
            sounds.raftJourneyShort.Play();
        }

        if (GameState.Was(GameState.RidingRaft))
        {
            // Runs after any raft ride, whether or not the long loop was started, and brings the
            // puzzle loop back in over 2 seconds.
            sounds.raftJourneyLong.TransitionParameter("Fade", 1f, 0f, 5f, 0f, sounds.raftJourneyLong.Stop);
            sounds.islandPuzzle.TransitionParameter("Fade", 0f, 1f, 2f, 0f);
        }

        if (GameState.Is(GameState.TitleScreen))
        {
            sounds.titleCard.Play();
            sounds.titleCard.SetParameter("2", 1f);
            // The puzzle loop fades out over 5 seconds, then the callback fades it back in; the
            // last argument, 24, is the timeline position to resume from, as in OnIntroImpact.
            sounds.islandPuzzle.TransitionParameter("Fade", 1f, 0f, 5f, 0f, delegate
            {
                sounds.islandPuzzle.TransitionParameter("Fade", 0f, 1f, 5f, 24f);
            });
        }

        if (GameState.Is(GameState.Outro))
        {
            // The credits start at Fade 0; they are stopped at the end of a transition from 0 to
            // 1, so on this track a rising Fade means fading out.
            sounds.credits.Play();
            sounds.credits.SetParameter("Fade", 0f);
            sounds.islandPuzzle.TransitionParameter("Fade", 1f, 0f, 2f, 0f);
            sounds.ambience.TransitionParameter("Fade", 0f, 0.3f, 5f, 0f);
        }
        else if (GameState.Was(GameState.OutroNoGameplayCamera))
        {
            sounds.credits.TransitionParameter("Fade", 0f, 1f, 10f, 0f, sounds.credits.Stop);
            sounds.islandPuzzle.TransitionParameter("Fade", 0f, 1f, 10f, 0f);
            sounds.ambience.TransitionParameter("Fade", 0.3f, 0f, 10f, 0f);
        }

        // Matches the carousel landmark by its prefab name; its music replaces the puzzle loop for
        // as long as the caption is viewed.
        if (GameState.Is(GameState.ViewingCaption) && Globals.simulator.captionViewer.landmarkGroup.prefab.name == "LM_Carousel")
        {
            if (!sounds.carouselCursedMusic.IsPlaying())
            {
                sounds.carouselCursedMusic.Play();
                sounds.carouselCursedMusic.SetParameter("Fade", 0f);
            }
            // Issued even when the music was already playing, so re-entering the caption state
            // fades it in again.
            sounds.carouselCursedMusic.TransitionParameter("Fade", 0f, 1f, 0.6f, 0f);
            sounds.islandPuzzle.TransitionParameter("Fade", 1f, 0f, 0.6f, 0f);
        }
        else if (GameState.Was(GameState.ViewingCaption) && sounds.carouselCursedMusic.IsPlaying())
        {
            sounds.carouselCursedMusic.TransitionParameter("Fade", 1f, 0f, 0.6f, 0f, sounds.carouselCursedMusic.Stop);
            if (AllowDynamicSounds())
            {
                // The puzzle loop returns only if dynamic sounds are allowed, so it stays silent
                // under the intro, title card or credits.
                sounds.islandPuzzle.TransitionParameter("Fade", 0f, 1f, 0.6f, 0f);
            }
        }
    }

    private void OnIntroImpact()
    {
        // Mark the island as having played its intro music and set a custom resume point
        if (islandType == IslandType.Intro)
        {
            Sounds.Set soundSet = simulator.island.biome.soundSet;
            // Recorded per sound set, which is what lets GetIslandType stop reporting Intro for
            // this island at the end of this method.
            progress.profile.MarkIntroThemePlayed(soundSet);

            float fadeOutTime = 2f;

            sounds.introTheme.Stop();
            // Stop followed by Play restarts the intro theme from its beginning.
            sounds.introTheme.Play();
            sounds.introTheme.SetParameter("Fade", 0f);

            sounds.islandPuzzle.TransitionParameter("Fade", 1f, 0f, fadeOutTime, 0f, delegate {
                // Determine the timeline position to resume island puzzle ambience from
                switch (soundSet)
                {
                    case Sounds.Set.Set01:
                        // Each resume offset is reduced by the 2-second fade-out, so Set01 fades
                        // back in from 64 over 10 seconds; other sets use their own offsets and
                        // fade times.
                        sounds.islandPuzzle.TransitionParameter("Fade", 0f, 1f, 10f, 66f - fadeOutTime);
                        break;
                    case Sounds.Set.Set02:
                        sounds.islandPuzzle.TransitionParameter("Fade", 0f, 1f, 12f, 90f - fadeOutTime);
                        break;
                    case Sounds.Set.Set03:
                        sounds.islandPuzzle.TransitionParameter("Fade", 0f, 1f, 13f, 86f - fadeOutTime);
                        break;
                    case Sounds.Set.Set04:
                        sounds.islandPuzzle.TransitionParameter("Fade", 0f, 1f, 2f, 86f - fadeOutTime);
                        break;
                }
            });

            // Reclassifies the island, normally as Warp or Puzzle now that the theme is marked
            // played, without calling OnIslandTypeChanged, so fullness and fog keep their intro
            // settings.
            islandType = GetIslandType(simulator.island);
        }
    }

    private void OnPlayerMoved()
    {
        // Must be computed before lastPlayerMoveTime is overwritten; LateUpdate blends this
        // interval with the time elapsed since the move.
        lastPlayerMoveDeltaTime = Time.time - lastPlayerMoveTime;
        lastPlayerMoveTime = Time.time;
    }

    private void OnPlayerChopped()
    {
        if (AllowDynamicSounds())
        {
            sounds.treeChopDynamic.Play();
        }
    }

    private void OnPlayerPushed()
    {
        if (AllowDynamicSounds())
        {
            sounds.logPushDynamic.Play();
        }
    }

    private void OnPlayerRolled()
    {
        if (AllowDynamicSounds())
        {
            sounds.logRollDynamic.Play();
        }
    }

    private void OnPlayerPeekedOrBalanced()
    {
        // The IsPlaying guard keeps peeks or balances in quick succession from stacking copies of
        // the sound.
        if (AllowDynamicSounds() && !sounds.peekOrBalance.IsPlaying())
        {
            sounds.peekOrBalance.Play();
        }
    }

    private void OnLogFellIntoWater()
    {
        if (AllowDynamicSounds())
        {
            sounds.logFellIntoWater.Play();
        }
    }

    private void OnRaftFormed()
    {
        if (AllowDynamicSounds())
        {
            sounds.raftFormed.Play();
        }
    }

    private void OnPlayerStoodOrStoppedEating()
    {
        // Also subscribed to Events.reset; nothing happens unless the ocean loop started in
        // LateUpdate is playing.
        if (sounds.sittingByTheOcean.IsPlaying())
        {
            sounds.sittingByTheOcean.TransitionParameter("Fade", 1f, 0f, 5f, 0f, sounds.sittingByTheOcean.StopAndFadeOut);
            if (islandType == IslandType.Warp)
            {
                sounds.fogAmbience.TransitionParameter("Fade", 0f, 1f, 5f, 0f);
            }
        }
    }

    private void OnIslandDiscovered(Island island)
    {
        if (GameState.Is(GameState.Gameplay) && AllowDynamicSounds())
        {
            sounds.discoverIsland.Play();
        }

        // Played whatever the game state or intro status, unlike the discovery sound above.
        sounds.fogDisappear.Play();

        if (islandType == IslandType.Puzzle)
        {
            // Example: fullness 0.1 becomes 0.1625; discovering a warp or intro island leaves
            // fullness unchanged.
            fullness = Mathf.Clamp01(fullness + fullnessOnIslandDiscovered);
            sounds.islandPuzzle.SeekParameter("Fullness", fullness, 0.1f);
        }
    }

    private void OnIslandRevisited(Island island)
    {
        if (GameState.Is(GameState.Gameplay) && AllowDynamicSounds() && ShouldPlayRevisitAudio(island))
        {
            sounds.revisitIsland.Play();
        }
    }

    /// <summary>
    /// Warp islands always qualify; other islands qualify only when a landmark with caption or hug
    /// interaction overlaps their land bounds, so revisiting a bare puzzle island is silent.
    /// </summary>
    private bool ShouldPlayRevisitAudio(Island island)
    {
        // There's no other conditions that need to be checked for warp islands
        if (GetIslandType(island) == IslandType.Warp)
        {
            return true;
        }

        // Check if there's at least one "complex" landmark type (e.g. a hug piece or caption) in this island
        Boundsi islandLandBounds = island.board.CalculateLandBounds();
        foreach (LandmarkGroup landmarkGroup in Globals.simulator.world.GetLandmarkGroups())
        {
            foreach (Landmark landmark in landmarkGroup.landmarks)
            {
                if (landmark.interactionBehaviour == Landmark.InteractionBehaviour.ViewCaption
                    || landmark.interactionBehaviour == Landmark.InteractionBehaviour.Hug)
                {
                    // A landmark counts if any part of its bounds is inside the island's bounds
                    if (landmark.bounds.IntersectsFlat(islandLandBounds))
                    {
                        return true;
                    }
                }
            }
        }

        return false;
    }

    private void OnIslandVisited(Island island)
    {
        if (AllowDynamicSounds())
        {
            // The current sequence parameter is zeroed, the sequence advances, and the expression
            // is evaluated again to switch the new one on.
            sounds.islandPuzzle.SetParameter(Sounds.Sounds.sequence.parameter, 0f);
            Sounds.Sounds.AdvanceSequence();
            sounds.islandPuzzle.SetParameter(Sounds.Sounds.sequence.parameter, 1f);
        }

        IslandType previousIslandType = islandType;
        IslandType newIslandType = GetIslandType(island);
        // Type-specific fades run only on an actual change, so moving between two puzzle islands
        // keeps the current fullness and fog.
        if (newIslandType != previousIslandType)
        {
            islandType = newIslandType;
            OnIslandTypeChanged();
        }

        // Runs on every visit, including ones without a type change, so the landmark loops follow
        // the island the player is on.
        PlayLandmarkSpatialSoundsForIsland(island);
    }

    private void PlayLandmarkSpatialSoundsForIsland(Island island)
    {
        // Fade out sounds from landmark spatial sounds that are no longer relevant
        foreach (Sounds.Looping sound in playingLandmarkSpatialSounds)
        {
            // Every tracked loop fades from 0.5 to 0 and stops when the fade finishes; a loop
            // reselected below is still playing at this point, so it is faded back in rather than
            // restarted.
            sound.TransitionParameter("Fade", 0.5f, 0f, 5f, 0f, sound.Stop);
        }
        playingLandmarkSpatialSounds.Clear();

        // Fade in sounds from landmark spatial sounds that are relevant
        Boundsi islandLandBounds = island.board.CalculateLandBounds();
        foreach (LandmarkGroup landmarkGroup in simulator.world.GetLandmarkGroups())
        {
            foreach (Landmark landmark in landmarkGroup.landmarks)
            {
                // The Contains check skips a sound shared by several landmarks, so each sound gets
                // one fade and one entry in the list.
                if (landmark.spatialSound != null && !playingLandmarkSpatialSounds.Contains(landmark.spatialSound))
                {
                    // A landmark sound should play if any part of its bounds is inside the island's bounds
                    if (landmark.bounds.IntersectsFlat(islandLandBounds))
                    {
                        if (!landmark.spatialSound.IsPlaying())
                        {
                            PlayLandmarkSpatialSound(landmark);
                        }

                        // 0.5 is the island-level volume; OnCaptionShown raises satellites to 1
                        // and OnCaptionHidden returns tracked ones to 0.5.
                        landmark.spatialSound.TransitionParameter("Fade", 0f, 0.5f, 5f, 0f);
                        playingLandmarkSpatialSounds.Add(landmark.spatialSound);
                    }
                }
            }
        }
    }

    private void PlayLandmarkSpatialSound(Landmark landmark)
    {
        landmark.spatialSound.Play();
        landmark.spatialSound.SetParameter("Fade", 0f);

        // Sync a landmark's spatial sound to the current animation state (only applies to landmarks with loops)
        if (landmark.animator != null && landmark.spatialSoundLoopLength != 0)
        {
            AnimatorStateInfo animationInfo = landmark.animator.GetCurrentAnimatorStateInfo(0);
            // normalizedTime counts completed loops in its integer part. Example: a 4 s clip at
            // normalizedTime 2.25 gives 9000 ms, and a 4000 ms sound loop gives position 1000.
            int animationPositionMs = Mathf.FloorToInt(animationInfo.length * animationInfo.normalizedTime * 1000);
            landmark.spatialSound.SetTimelinePosition(animationPositionMs % landmark.spatialSoundLoopLength);
        }
    }

    private void OnIslandTypeChanged()
    {
        // Unknown matches no case, so switching to it changes nothing.
        switch (islandType)
        {
            case IslandType.Puzzle:
                sounds.islandPuzzle.SeekParameter("Fullness", fullness, 0.2f);
                sounds.fogAmbience.TransitionParameter("Fade", 1f, 0f, 2f, 0f);
                break;
            case IslandType.Warp:
                // This writes the 0.1 field floor, not the intro-aware floor that LateUpdate
                // computes, and seeks over 0.2 seconds instead of jumping.
                fullness = minimumFullnessToDropTo;
                sounds.islandPuzzle.SeekParameter("Fullness", minimumFullnessToDropTo, 0.2f);
                sounds.fogAmbience.TransitionParameter("Fade", 0f, 1f, 2f, 0f);
                break;
            case IslandType.Intro:
                fullness = 0f;
                sounds.islandPuzzle.SeekParameter("Fullness", 0f, 0.2f);
                sounds.fogAmbience.TransitionParameter("Fade", 1f, 0f, 2f, 0f);
                break;
        }
    }

    /// <summary>
    /// Unlike OnIslandTypeChanged, Fullness is set immediately; a puzzle island keeps whatever
    /// fullness the caller left, which is 0 when called from OnLoad.
    /// </summary>
    private void OnSetupInitialIsland(Island island)
    {
        islandType = GetIslandType(island);
        switch (islandType)
        {
            case IslandType.Puzzle:
                sounds.fogAmbience.SetParameter("Fade", 0f);
                break;
            case IslandType.Warp:
                fullness = minimumFullnessToDropTo;
                sounds.fogAmbience.SetParameter("Fade", 0f);
                sounds.fogAmbience.TransitionParameter("Fade", 0f, 1f, 2f, 0f);
                break;
            case IslandType.Intro:
                fullness = 0f;
                sounds.fogAmbience.SetParameter("Fade", 0f);
                break;
        }
        sounds.islandPuzzle.SetParameter("Fullness", fullness);

        PlayLandmarkSpatialSoundsForIsland(island);
    }

    private void OnPieceInteractedWith(Piece piece)
    {
        // Resets the idle clock so LateUpdate's idle steps restart a full period later.
        lastPieceInteractionTime = Time.time;
    }

    private void OnFogPercentageChanged(float percentage)
    {
        // Only fog above 50 percent is audible: 0.5 or less maps to 0, 0.75 to 0.5, and 1 to 1.
        float fog = Mathf.Clamp01((percentage - 0.5f) * 2f);
        sounds.fogAmbience.SetParameter("Fog", fog);
        sounds.islandPuzzle.SetParameter("Fog", fog);
        sounds.ambience.SetParameter("Fog", fog);
    }

    private void OnWarpModeEntered()
    {
        if (AllowDynamicSounds())
        {
            sounds.fastTravelEnter.Play();
        }
    }

    private void OnWarpModeExited()
    {
        if (AllowDynamicSounds())
        {
            sounds.fastTravelExit.Play();
        }
    }

    private void OnCaptionShown()
    {
        // The general caption sound is the default; the last satellite landmark with its own
        // caption sound replaces it.
        Sounds.NoOverlaps soundToPlay = sounds.viewCaption;

        // Play special caption sounds if this is a satellite landmark with a custom sound hook
        // Also play spatial sounds for any satellite landmarks, since those sounds may be more distinct than the main spatial sound
        if (simulator.captionViewer.landmarkGroup != null)
        {
            foreach (Landmark satelliteLandmark in simulator.captionViewer.landmarkGroup.landmarks)
            {
                if (satelliteLandmark.captionSound != null)
                {
                    soundToPlay = satelliteLandmark.captionSound;
                }
                if (satelliteLandmark.spatialSound)
                {
                    if (!satelliteLandmark.spatialSound.IsPlaying())
                    {
                        PlayLandmarkSpatialSound(satelliteLandmark);
                    }
                    // Satellites are raised to full level over 1.2 seconds, above the 0.5 used for
                    // island-level landmark loops.
                    satelliteLandmark.spatialSound.TransitionParameter("Fade", 0f, 1f, 1.2f, 0f);
                }
            }
        }

        soundToPlay.Play();
    }

    private void OnCaptionHidden()
    {
        if (simulator.captionViewer.landmarkGroup != null)
        {
            foreach (Landmark satelliteLandmark in simulator.captionViewer.landmarkGroup.landmarks)
            {
                if (satelliteLandmark.spatialSound)
                {
                    // Loops that belong to the current island go back to 0.5 and keep playing; any
                    // others fade out and stop.
                    if (playingLandmarkSpatialSounds.Contains(satelliteLandmark.spatialSound))
                    {
                        satelliteLandmark.spatialSound.TransitionParameter("Fade", 1f, 0.5f, 0.6f, 0f);
                    }
                    else
                    {
                        satelliteLandmark.spatialSound.TransitionParameter("Fade", 1f, 0f, 1.2f, 0f, satelliteLandmark.spatialSound.Stop);
                    }
                }
            }
        }
    }

    private void OnTreeChopped(TreeLog tree)
    {
        sounds.treeFoliageExplosion.Play();
    }

    /// <summary>
    /// Subscribed to both biome and game state changes; with no current biome nothing is changed.
    /// </summary>
    private void AutoPlayWeatherAmbience()
    {
        Biome currentBiome = Biomes.Current;
        if (currentBiome == null)
        {
            return;
        }

        bool allowsWeather = GameState.Has(GameState.Capabilities.AllowsWeather);
        // Each of the three weather loops is decided on its own, so a biome can play several at
        // once, and all of them fade out when the game state disallows weather.
        AutoFadeWeatherAmbience(sounds.foggyWeather, allowsWeather && currentBiome.foggy);
        AutoFadeWeatherAmbience(sounds.rainyWeather, allowsWeather && currentBiome.raining);
        AutoFadeWeatherAmbience(sounds.snowyWeather, allowsWeather && currentBiome.snowing);
    }

    private void AutoFadeWeatherAmbience(Sounds.Looping weatherAmbience, bool shouldPlay)
    {
        if (shouldPlay)
        {
            FadeInWeatherAmbience(weatherAmbience);
        }
        else
        {
            FadeOutWeatherAmbience(weatherAmbience);
        }
    }

    private void FadeInWeatherAmbience(Sounds.Looping weatherAmbience)
    {
        // A loop is started silent only if it is not already playing, but the transition from 0 to
        // 1 over 2 seconds is issued every time.
        if (!weatherAmbience.IsPlaying())
        {
            weatherAmbience.Play();
            weatherAmbience.SetParameter("Fade", 0f);
        }
        weatherAmbience.TransitionParameter("Fade", 0f, 1f, 2f, 0f);
    }

    private void FadeOutWeatherAmbience(Sounds.Looping weatherAmbience)
    {
        // A loop that is not playing is left alone, so repeated calls do not queue stops.
        if (!weatherAmbience.IsPlaying())
        {
            return;
        }
        weatherAmbience.TransitionParameter("Fade", 1f, 0f, 5f, 0f, weatherAmbience.Stop);
    }

    private void OnFriendHugged()
    {
        sounds.youMadeAFriend.Play();
    }

    private void OnMenuCreditsStarted()
    {
        // If the music is somehow already playing, manually stop it before playing it again
        sounds.credits.Stop();

        // Play sounds
        sounds.credits.Play();
        sounds.credits.SetParameter("Fade", 0f);
        sounds.islandPuzzle.TransitionParameter("Fade", 1f, 0f, 2f, 0f);
    }

    private void OnMenuCreditsFinished()
    {
        // Fade out sounds
        sounds.credits.TransitionParameter("Fade", 0f, 1f, 10f, 0f, sounds.credits.Stop);
        sounds.islandPuzzle.TransitionParameter("Fade", 0f, 1f, 10f, 0f);
    }

    // ----------

    private bool AllowDynamicSounds()
    {
        // False while the intro theme, title card or credits play, or while on an intro island;
        // many event sounds and the ocean ambience check this first.
        return !sounds.introTheme.IsPlaying() && !sounds.titleCard.IsPlaying() && !sounds.credits.IsPlaying() && islandType != IslandType.Intro;
    }

    private IslandType GetIslandType(Island island)
    {
        if (island.id.uid == 2239)
        {
            return IslandType.Intro;
        }
        // An intro island counts as Intro only until its sound set's intro theme is marked played
        // in the profile by OnIntroImpact.
        if (island != null && island.isIntroIsland && !progress.profile.HasPlayedIntroTheme(island.biome.soundSet))
        {
            return IslandType.Intro;
        }
        // Any island whose board has a WarpPoint piece is Warp; every other island falls through
        // to Puzzle.
        if (island?.board.GetPiece<WarpPoint>())
        {
            return IslandType.Warp;
        }
        return IslandType.Puzzle;
    }
}
