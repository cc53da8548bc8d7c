/*
 * Unlocks trophies through AchievementTrophyManager by listening to game Events while the
 * component is enabled. Load replays the saved profile, so a trophy earned in an earlier session
 * is triggered again when the profile loads. The live handlers then react as each new event
 * arrives. Island trophies are judged by pairs of previous and next island ids, taken either from
 * the saved visit list or from previousIslandId. The sitting trophy is polled in LateUpdate, and
 * only while checkForSittingTime is set by PlayerSat and cleared by PlayerStood.
 */
using UnityEngine;

public class AchievementUnlocker : MonoBehaviour
{
    // --------------------------------------------------------------- Constants

    // Islands used to detect returning to loose change from the west.
    private const int LOOSE_CHANGE_ISLAND_1 = 1436;
    /// <summary>
    /// Arriving at either LOOSE_CHANGE_ISLAND id directly from either PREVIOUS id counts as coming
    /// back from the west; any other previous id does not.
    /// </summary>
    private const int LOOSE_CHANGE_ISLAND_2 = 1931;
    private const int LOOSE_CHANGE_PREVIOUS_ISLAND_1 = 1560;
    private const int LOOSE_CHANGE_PREVIOUS_ISLAND_2 = 1561;

    // We've arrived!
    private const int WINDMILL_ISLAND = 1984;

    // How long the player must sit before the sitting achievement unlocks
    private const float MINIMUM_SITTING_TIME = 10f;

    // ------------------------------------------------------------ Serialized

    public Localization.ExhibitDescriptions exhibitDescriptions;

    // -------------------------------------------------------------- Internal

    private bool checkForSittingTime;

    /// <summary>
    /// Uid of the last island reported by islandVisuallyVisited. It is 0 after enabling, so the
    /// first visit is checked against a previous id of 0.
    /// </summary>
    private int previousIslandId;

    // ----------------------------------------------------- Initialization Etc

    private void OnEnable()
    {
        // Subscriptions live only while enabled; OnDisable removes each one, so a disabled
        // instance receives no events.
        Events.load += Load;
        Events.titleCardShown += TitleCardShown;
        Events.endingShown += EndingShown;
        Events.islandVisuallyVisited += IslandVisited;
        Events.friendHugged += FriendHugged;
        Events.captionShown += CaptionShown;
        Events.playerSat += PlayerSat;
        Events.playerStood += PlayerStood;
        Events.playerWarpedElsewhere += PlayerWarpedElsewhere;

        // Cleared on each enable, so a sit that began before disabling is not polled, and island
        // pairing restarts from 0.
        checkForSittingTime = false;
        previousIslandId = 0;
    }

    private void OnDisable()
    {
        Events.load -= Load;
        Events.titleCardShown -= TitleCardShown;
        Events.endingShown -= EndingShown;
        Events.islandVisuallyVisited -= IslandVisited;
        Events.friendHugged -= FriendHugged;
        Events.captionShown -= CaptionShown;
        Events.playerSat -= PlayerSat;
        Events.playerStood -= PlayerStood;
        Events.playerWarpedElsewhere -= PlayerWarpedElsewhere;
    }

    private void LateUpdate()
    {
        if (checkForSittingTime)
        {
            // The check is strictly greater than 10 seconds. Once it passes, the flag is cleared
            // so the unlock is triggered only once per sit.
            if (Globals.simulator.player.timeSitting > MINIMUM_SITTING_TIME)
            {
                // Sitting for long enough, stop checking.
                checkForSittingTime = false;
                AchievementTrophyManager.Instance.TriggerTrophyUnlock(AchievementTrophyManager.TrophyID.SIT_10_SECONDS);
            }
        }
    }

    // Triggers when a profile is loaded; we don't want these events but need
    // to know whether or not we've seen this content before.
    private void Load()
    {
        if (Globals.simulator.progress.profile.hasSeenTitleCard)
        {
            AchievementTrophyManager.Instance.TriggerTrophyUnlock(AchievementTrophyManager.TrophyID.SEE_TITLE_CARD);
        }

        if (Globals.simulator.progress.profile.hasSeenEnding)
        {
            AchievementTrophyManager.Instance.TriggerTrophyUnlock(AchievementTrophyManager.TrophyID.SEE_ENDING);
        }

        // Walks consecutive pairs of the saved visit list, so a list of n entries gives n - 1
        // checks. For an empty or one-item list, Count - 1 is -1 or 0 and the loop does not run.
        // Example: for [1560, 1436], i = 0 checks (1560, 1436), which unlocks the loose change
        // trophy. The first entry is only ever a previous id, so it is never checked for the
        // windmill.
        for (int i = 0; i < Globals.simulator.progress.profile.islandsVisited.Count - 1; i++)
        {
            CheckIslandVisitAchievements(Globals.simulator.progress.profile.islandsVisited[i], Globals.simulator.progress.profile.islandsVisited[i + 1]);
        }

        if (Globals.simulator.progress.profile.huggedFriends.Count != 0)
        {
            AchievementTrophyManager.Instance.TriggerTrophyUnlock(AchievementTrophyManager.TrophyID.HUG_A_FRIEND);
            // Passes false so EnablePartyMode knows this comes from loading a profile rather than
            // from a hug that just happened.
            CheckIfAllFriendsHugged(false);
        }

        if (Globals.simulator.progress.profile.exhibitsViewed.Count != 0)
        {
            CheckIfAllCaptionsViewed();
        }
    }

    private void TitleCardShown()
    {
        AchievementTrophyManager.Instance.TriggerTrophyUnlock(AchievementTrophyManager.TrophyID.SEE_TITLE_CARD);
    }

    private void EndingShown()
    {
        AchievementTrophyManager.Instance.TriggerTrophyUnlock(AchievementTrophyManager.TrophyID.SEE_ENDING);
    }

    private void IslandVisited(Island island)
    {
        // Checks against the stored previous id before updating it. Swapping these two lines would
        // compare each island with itself.
        CheckIslandVisitAchievements(previousIslandId, island.id.uid);
        previousIslandId = island.id.uid;
    }

    private void CheckIslandVisitAchievements(int previousId, int nextId)
    {
        if (nextId == LOOSE_CHANGE_ISLAND_1 || nextId == LOOSE_CHANGE_ISLAND_2)
        {
            if (previousId == LOOSE_CHANGE_PREVIOUS_ISLAND_1 || previousId == LOOSE_CHANGE_PREVIOUS_ISLAND_2)
            {
                AchievementTrophyManager.Instance.TriggerTrophyUnlock(AchievementTrophyManager.TrophyID.RETURN_TO_LOOSE_CHANGE_FROM_WEST);
            }
        }

        if (nextId == WINDMILL_ISLAND)
        {
            AchievementTrophyManager.Instance.TriggerTrophyUnlock(AchievementTrophyManager.TrophyID.REACH_WINDMILL);
        }
    }

    private void FriendHugged()
    {
        AchievementTrophyManager.Instance.TriggerTrophyUnlock(AchievementTrophyManager.TrophyID.HUG_A_FRIEND);
        CheckIfAllFriendsHugged(true);
    }

    private void CheckIfAllFriendsHugged(bool justHugged)
    {
        int totalCount = 0;

        foreach (LandmarkGroup group in Globals.simulator.world.GetLandmarkGroups()) {
            foreach (Landmark landmark in group.landmarks)
            {
                // Only landmarks with the Hug behaviour count as friends. Each one is mapped to
                // the serialized island under its bounds, and the profile stores hugged friends by
                // that island's uid.
                if (landmark.interactionBehaviour == Landmark.InteractionBehaviour.Hug)
                {
                    SerializedIsland serializedIsland = Globals.simulator.levelLoader.serializedWorld.GetSerializedIslandIntersectingFlat(landmark.bounds);

                    if (serializedIsland != null)
                    {
                        // A hug landmark with no island under its bounds is skipped; it is neither
                        // counted nor required.
                        totalCount += 1;

                        if (!Globals.simulator.progress.profile.huggedFriends.Contains(serializedIsland.id.uid))
                        {
                            // The first friend not yet hugged ends the check without an unlock.
                            return;
                        }
                    }
                }
            }
        }

        // Guards against a world with no countable friends; without it, the trophy would unlock
        // with nothing hugged.
        if (totalCount == 0)
        {
            return;
        }

        AchievementTrophyManager.Instance.TriggerTrophyUnlock(AchievementTrophyManager.TrophyID.HUG_EVERY_FRIEND);
        // Reached only when every counted friend is in huggedFriends. justHugged is true from
        // FriendHugged and false from Load.
        Globals.simulator.player.EnablePartyMode(justHugged);
    }

    private void CaptionShown()
    {
        CheckIfAllCaptionsViewed();
    }

    private void CheckIfAllCaptionsViewed()
    {
        int totalCount = 0;

        foreach (LandmarkGroup group in Globals.simulator.world.GetLandmarkGroups())
        {
            bool isCaption = false;

            // A group counts as a caption if any one of its landmarks has the ViewCaption
            // behaviour; the loop stops at the first match.
            foreach (Landmark landmark in group.landmarks)
            {
                if (landmark.interactionBehaviour == Landmark.InteractionBehaviour.ViewCaption)
                {
                    isCaption = true;

                    break;
                }
            }

            if (isCaption)
            {
                Localization.ExhibitDescription exhibitDescription = exhibitDescriptions.GetExhibitDescriptionForLandmarkGroup(group);

                // A caption group with no exhibit description is skipped, neither counted nor
                // required. Viewed exhibits are matched by the description's intId.
                if (exhibitDescription != null)
                {
                    if (!Globals.simulator.progress.profile.exhibitsViewed.Contains(exhibitDescription.intId))
                    {
                        return;
                    }
                    else
                    {
                        totalCount += 1;
                    }
                }
            }
        }

        // Same guard as for friends: with no countable captions, the trophy is not triggered.
        if (totalCount == 0)
        {
            return;
        }

        AchievementTrophyManager.Instance.TriggerTrophyUnlock(AchievementTrophyManager.TrophyID.READ_EVERY_CAPTION);
    }

    private void PlayerSat()
    {
        // Only starts polling. LateUpdate reads player.timeSitting, so the timer itself lives on
        // the player.
        checkForSittingTime = true;
    }

    private void PlayerStood()
    {
        checkForSittingTime = false;
    }

    private void PlayerWarpedElsewhere()
    {
        AchievementTrophyManager.Instance.TriggerTrophyUnlock(AchievementTrophyManager.TrophyID.FAST_TRAVEL);
    }
}
