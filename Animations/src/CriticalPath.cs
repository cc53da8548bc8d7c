/*
 * Stores a serialized list of paths, each with a destination, an optional merge island and an
 * ordered island list, and uses a profile's visited islands to decide which islands to report.
 * GetIslands makes two passes using scratch lists that OnEnable allocates and OnDisable drops, so
 * it needs the asset enabled. The first pass reports the furthest visited island of each started,
 * unfinished path and sorts merge destinations into candidates or rejects. The second pass adds
 * the merge islands of surviving candidates.
 */
using Malee;
using System.Collections.Generic;
using UnityEngine;

public class CriticalPath : ScriptableObject
{
    [System.Serializable]
    public class Path
    {
        public int destination;
        public int merge;
        public List<int> islands;
    }

    [System.Serializable]
    public class PathList : ReorderableArray<Path>
    {
    }

    [SerializeField]
    private string filePath = "";
    [SerializeField, Reorderable]
    private PathList paths;

    [System.NonSerialized]
    private List<int> potentialMergeDestinations;
    [System.NonSerialized]
    private List<int> invalidatedMergeDestinations;

    private void OnEnable()
    {
        potentialMergeDestinations = new List<int>(paths.Count);
        invalidatedMergeDestinations = new List<int>(paths.Count);
    }

    private void OnDisable()
    {
        potentialMergeDestinations = null;
        invalidatedMergeDestinations = null;
    }

    /// <summary>
    /// Rejects a destination of 0 or an empty island list, and stores a copy of islands so later
    /// changes by the caller don't reach the saved path.
    /// </summary>
    private void AddPath(int destination, int merge, List<int> islands)
    {
        if (destination == 0)
        {
            return;
        }

        if (islands.Count == 0)
        {
            return;
        }

        paths.Add(new Path
        {
            destination = destination,
            merge = merge,
            islands = new List<int>(islands)
        });
    }

    /// <summary>
    /// Appends to the caller's list when one is given, without clearing it, and returns that same
    /// list.
    /// </summary>
    public List<int> GetIslands(Profiles.Profile profile, List<int> islands = null)
    {
        if (islands == null)
        {
            islands = new List<int>();
        }

        potentialMergeDestinations.Clear();
        invalidatedMergeDestinations.Clear();

        foreach (var path in paths)
        {
            int islandsCount = path.islands.Count;
            if (islandsCount == 0)
            {
                continue;
            }

            if (profile.HasVisitedIsland(path.destination))
            {
                continue;
            }
            
            if (!profile.HasVisitedIsland(path.islands[0]))
            {
                continue;
            }

            // A destination stays a merge candidate only if every merge path to it that reaches
            // here has its last island visited; one unvisited last island removes it and blocks
            // re-adding, whatever the path order.
            if (path.merge != 0)
            {
                bool hasVisitedMergeDestination = profile.HasVisitedIsland(path.islands[islandsCount - 1]);

                if (!invalidatedMergeDestinations.Contains(path.destination))
                {
                    if (hasVisitedMergeDestination)
                    {
                        potentialMergeDestinations.AddOnce(path.destination);
                    }
                    else
                    {
                        potentialMergeDestinations.Remove(path.destination);
                        invalidatedMergeDestinations.Add(path.destination);
                    }
                }

                if (hasVisitedMergeDestination)
                {
                    continue;
                }
            }

            // Example: islands [3, 5, 7] with 3 and 5 visited passes 5, the furthest visited
            // island, to AddOnce.
            for (int i = islandsCount - 1; i >= 0; i--)
            {
                int island = path.islands[i];
                if (profile.HasVisitedIsland(island))
                {
                    islands.AddOnce(island);
                    break;
                }
            }
        }

        foreach (var path in paths)
        {
            if (path.merge == 0)
            {
                continue;
            }

            if (!potentialMergeDestinations.Contains(path.destination))
            {
                continue;
            }

            islands.AddOnce(path.merge);
        }

        return islands;
    }
}
