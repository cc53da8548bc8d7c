/*
 * Holds one reference per game sound, grouped under Inspector headers, and hands them out by kind.
 * Looping, NoOverlaps and OneShot each gather their sounds by reflecting over this class's fields
 * whenever they are enumerated. A field's declared kind, not its header, decides which of the
 * three lists it appears in. Field names also serve as data keys when the library is built.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Every sound the game plays, under the name the scripts use. Looping sounds run until stopped,
/// NoOverlaps sounds restart rather than layer, and OneShot sounds may overlap themselves.
/// </summary>
[CreateAssetMenu(fileName = "Sound Library", menuName = "Sound Library")]
public class SoundLibrary : ScriptableObject
{
    /// <summary>
    /// Headers only group fields in the Inspector, and All ignores them. Assets.SoundLibrary fills
    /// each field from the Sounds.json entry named after the field and creates an instance of the
    /// field's declared type. Renaming a field or changing its kind therefore changes which entry
    /// it reads and which class it gets.
    /// </summary>
    [Header("Menus")]
    public Sounds.NoOverlaps hover;
    public Sounds.NoOverlaps forwardSelect;
    public Sounds.NoOverlaps backDeselect;
    public Sounds.NoOverlaps slider;
    public Sounds.NoOverlaps optionsPause;
    public Sounds.NoOverlaps returnToGameResume;
    public Sounds.NoOverlaps resetGame;
    public Sounds.NoOverlaps quitGame;
    public Sounds.OneShot resetWarningSound;

    [Header("Music and ambience")]
    public Sounds.Looping ambience;
    public Sounds.Looping fogAmbience;
    public Sounds.Looping foggyWeather;
    public Sounds.Looping rainyWeather;
    public Sounds.Looping snowyWeather;
    public Sounds.Looping islandPuzzle;
    public Sounds.Looping introTheme;
    public Sounds.Looping titleCard;
    public Sounds.Looping credits;
    public Sounds.Looping carouselCursedMusic;
    public Sounds.Looping sittingByTheOcean;
    public Sounds.Looping raftJourneyLong;
    /// <summary>
    /// This is declared as OneShot, so it is listed by OneShot rather than Looping even though it
    /// sits under the music header.
    /// </summary>
    public Sounds.OneShot raftJourneyShort;

    [Header("Player")]
    public Sounds.OneShot playerMove;
    public Sounds.OneShot playerTurnLeft;
    public Sounds.OneShot playerChop;
    public Sounds.OneShot playerChopImpact;
    public Sounds.OneShot playerPushImpact;
    public Sounds.OneShot playerKick;
    public Sounds.OneShot playerKickImpact;
    public Sounds.OneShot playerInspect;
    public Sounds.OneShot playerPeek;
    public Sounds.OneShot playerBalance;
    public Sounds.Looping playerBalancing;
    /// <summary>
    /// This is a NoOverlaps sound among the player one-shots, so only NoOverlaps lists it.
    /// </summary>
    public Sounds.NoOverlaps peekOrBalance;
    public Sounds.OneShot playerHug;
    public Sounds.OneShot playerWake;
    public Sounds.OneShot playerSitOnBench;
    public Sounds.Looping playerSittingOnBench;
    public Sounds.OneShot playerStandFromBench;
    public Sounds.OneShot playerPourCoffee;
    public Sounds.Looping playerDrinkingCoffee;
    public Sounds.OneShot playerDrinkingCoffeeStop;
    public Sounds.OneShot playerGrabPopcorn;
    public Sounds.Looping playerEatingPopcorn;
    public Sounds.OneShot playerEatingPopcornStop;
    public Sounds.OneShot playerJumpOffBoat;
    public Sounds.OneShot playerJumpBackOntoBoat;

    [Header("Trees and logs")]
    public Sounds.OneShot treeTapStart;
    public Sounds.OneShot treeTapStop;
    public Sounds.OneShot treeChopDynamic;
    public Sounds.OneShot treeFoliageExplosion;
    public Sounds.OneShot logPushDynamic;
    public Sounds.OneShot logRollDynamic;
    public Sounds.Looping rollLog;
    public Sounds.OneShot rollLogAndBounceImpact;
    public Sounds.OneShot slideLog;
    public Sounds.OneShot knockOverLog;
    public Sounds.OneShot knockOverLogOntoParallelLog;
    public Sounds.OneShot standUpLog;
    public Sounds.OneShot standUpLogAndBounceImpact;
    public Sounds.OneShot standUpLogIntoWater;
    public Sounds.OneShot standUpLogOntoParallelLogInWater;
    public Sounds.OneShot standUpLogOntoPerpendicularLogInWater;
    public Sounds.OneShot failToStandUpLog;
    public Sounds.OneShot logFellIntoWater;

    [Header("Rafts")]
    public Sounds.OneShot formRaft;
    public Sounds.OneShot raftFormed;
    public Sounds.OneShot moveRaftAlongLand;
    public Sounds.OneShot moveRaftAndBounce;
    public Sounds.OneShot moveRaftAndBounceImpact;
    public Sounds.OneShot moveRaftFallIntoWaterImpact;

    [Header("History")]
    public Sounds.OneShot undo;
    public Sounds.OneShot redo;
    public Sounds.Looping undoLoop;

    [Header("World")]
    public Sounds.OneShot discoverIsland;
    public Sounds.OneShot revisitIsland;
    public Sounds.OneShot fogDisappear;
    public Sounds.NoOverlaps viewCaption;
    public Sounds.OneShot youMadeAFriend;
    public Sounds.Looping conversing;
    public Sounds.OneShot snowmanPopsOutArms;

    [Header("Postboxes and ferry")]
    public Sounds.OneShot tapPostbox;
    public Sounds.OneShot goingIntoPostbox;
    public Sounds.OneShot exitingPostbox;
    public Sounds.OneShot fastTravelEnter;
    public Sounds.OneShot fastTravelExit;
    public Sounds.OneShot confirmDestination;
    public Sounds.NoOverlaps boatIntroSequence;
    public Sounds.NoOverlaps boatOutroSequence;

    /// <summary>
    /// Each property is lazy: every enumeration reruns All with a fresh set. It therefore reflects
    /// the fields as they are at that moment, and every loop repeats the reflection.
    /// </summary>
    public IEnumerable<Sounds.Looping> Looping => All<Sounds.Looping>();
    public IEnumerable<Sounds.NoOverlaps> NoOverlaps => All<Sounds.NoOverlaps>();
    public IEnumerable<Sounds.OneShot> OneShot => All<Sounds.OneShot>();

    /// <summary>
    /// The assigned sounds of one kind, each once even if it sits in several fields.
    /// </summary>
    IEnumerable<T> All<T>() where T : Sounds.Sound
    {
        var found = new HashSet<T>();
        // GetFields with no binding flags returns only public fields, so a sound stored in a
        // non-public field is never listed. The order of its results is not guaranteed to match
        // declaration order.
        foreach (var field in typeof(SoundLibrary).GetFields())
        {
            // The type test rejects fields of other kinds and empty ones. found.Add returns false
            // for a sound that was already yielded, and that is how a shared asset is skipped.
            if (field.GetValue(this) is T sound && sound != null && found.Add(sound))
            {
                // Sounds are yielded as they are found, so a caller that stops early skips reading
                // the remaining fields.
                yield return sound;
            }
        }
    }
}
