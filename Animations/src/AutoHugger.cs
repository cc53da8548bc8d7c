/*
 * Pressing the period key during gameplay teleports the player one tile south of the next hug
 * landmark and queues a step north into it, cycling through all hug landmarks in the world.
 */
using UnityEngine;
using Boo.Lang;

public class AutoHugger : MonoBehaviour {

	int friendIndex = 0;
	List <Landmark> friends;

	void Update () {

		if (Input.GetKeyDown(KeyCode.Period)) {
			HugNextFriend();
		}
	}

	void HugNextFriend () {

		if (!GameState.Is(GameState.Gameplay)) {
			return;
		}

		// The list is built once, on first use, and never refreshed.
		if (friends == null) {
			GenerateFriendList();
		}

		Landmark friend = friends[friendIndex];

		// Levels overlapping the landmark's bounds are spawned before the teleport and the queued
		// move.
		Globals.simulator.levelLoader.SpawnLevelsIntersectingFlat(friend.bounds, 0);

		Globals.simulator.TeleportPlayerTo(friend.position + Vector3i.south);

		Globals.simulator.player.SetQueuedMove(Vector3i.north, true, true, true, false, false);

		friendIndex += 1;
		Debug.Log(string.Format("Hugged {0}/{1} friends", friendIndex, friends.Count));
		// The count is logged before wrapping, so the last friend of 5 logs "5/5" and the next
		// press starts at index 0 again.
		if (friendIndex >= friends.Count) {
			friendIndex = 0;
		}
	}

	void GenerateFriendList () {
		friends = new List<Landmark>();
		foreach (LandmarkGroup g in Globals.simulator.world.GetLandmarkGroups()) {
			foreach (Landmark l in g.landmarks) {
				if (l.interactionBehaviour == Landmark.InteractionBehaviour.Hug) {
					friends.Add(l);
				}
			}
		}
	}
}
