/*
 * Holds short and tall tree part prefabs and their particle-system prefabs in name-filtered lists.
 * The part getters wrap any integer index into the list, so a variant number lands on some prefab
 * whenever the list is non-empty. The particle getters take a spawned canopy and choose the short
 * or tall list from its spawn type. They then look for the prefab named like the canopy instance,
 * with _canopy swapped for the matching particle suffix.
 */
using System.Text.RegularExpressions;
using UnityEngine;

[System.Serializable]
public class TreePrefabs : FolderWatchFilteredPrefabLists
{
    /// <summary>
    /// The lookahead keeps canopy names followed by an underscore, such as the particle prefabs,
    /// out of the canopy list.
    /// </summary>
    public FilteredPrefabList shortCanopies = new FilteredPrefabList(new Regex(@"treesmall_canopy(?!_)"));
    public FilteredPrefabList shortStumps = new FilteredPrefabList(new Regex(@"treesmall_stump"));
    public FilteredPrefabList shortTrunks = new FilteredPrefabList(new Regex(@"treesmall_trunk"));
    public FilteredPrefabList shortCanopyParticleSystems = new FilteredPrefabList(new Regex(@"treesmall_canopy_particles"));
    public FilteredPrefabList shortChopParticleSystems = new FilteredPrefabList(new Regex(@"treesmall_chop_particles"));
    public FilteredPrefabList shortHitParticleSystems = new FilteredPrefabList(new Regex(@"treesmall_hit_particles"));

    public FilteredPrefabList tallCanopies = new FilteredPrefabList(new Regex(@"treebig_canopy(?!_)"));
    public FilteredPrefabList tallStumps = new FilteredPrefabList(new Regex(@"treebig_stump"));
    /// <summary>
    /// (?!half) keeps the split trunk halves out of the whole-trunk list; they match
    /// tallSplitTrunkAs and tallSplitTrunkBs instead.
    /// </summary>
    public FilteredPrefabList tallTrunks = new FilteredPrefabList(new Regex(@"treebig_trunk(?!half)"));
    public FilteredPrefabList tallSplitTrunkAs = new FilteredPrefabList(new Regex(@"treebig_trunkhalf1"));
    public FilteredPrefabList tallSplitTrunkBs = new FilteredPrefabList(new Regex(@"treebig_trunkhalf2"));
    public FilteredPrefabList tallCanopyParticleSystems = new FilteredPrefabList(new Regex(@"treebig_canopy_particles"));
    public FilteredPrefabList tallChopParticleSystems = new FilteredPrefabList(new Regex(@"treebig_chop_particles"));
    public FilteredPrefabList tallHitParticleSystems = new FilteredPrefabList(new Regex(@"treebig_hit_particles"));
    
    private static GameObject GetPrefabAtModulusIndex(FilteredPrefabList filteredPrefabList, int index)
    {
        if (filteredPrefabList.prefabs.Count == 0)
        {
            return null;
        }

        // The double modulo also wraps negatives: with 3 prefabs, index -1 gives (-1 + 3) % 3 = 2,
        // and index 7 gives (1 + 3) % 3 = 1.
        return filteredPrefabList.prefabs[(index % filteredPrefabList.prefabs.Count + filteredPrefabList.prefabs.Count) % filteredPrefabList.prefabs.Count];
    }

    private static GameObject GetParticleSystemPrefabMatchingPrefab(GameObject instance, FilteredPrefabList particleSystemFilteredPrefabList, string match, string replacement)
    {
        // A null instance or an empty list returns null before searching, and no match also ends
        // in null.
        if (instance == null)
        {
            return null;
        }

        if (particleSystemFilteredPrefabList.prefabs.Count == 0)
        {
            return null;
        }

        for (int i = 0, l = particleSystemFilteredPrefabList.prefabs.Count; i < l; i++)
        {
            var prefab = particleSystemFilteredPrefabList.prefabs[i];
            // Exact comparison after String.Replace, which swaps every occurrence: treebig_canopy2
            // with _canopy to _hit_particles looks for treebig_hit_particles2, and the first match
            // wins.
            if (prefab.name == instance.name.Replace(match, replacement))
            {
                return prefab;
            }
        }

        return null;
    }

    /// <summary>
    /// Each part getter forwards to GetPrefabAtModulusIndex, so an empty list yields null.
    /// </summary>
    public GameObject GetShortCanopyPrefab(int index)
    {
        return GetPrefabAtModulusIndex(shortCanopies, index);
    }
    public GameObject GetShortStumpPrefab(int index)
    {
        return GetPrefabAtModulusIndex(shortStumps, index);
    }
    public GameObject GetShortTrunkPrefab(int index)
    {
        return GetPrefabAtModulusIndex(shortTrunks, index);
    }
    public GameObject GetTallCanopyPrefab(int index)
    {
        return GetPrefabAtModulusIndex(tallCanopies, index);
    }
    public GameObject GetTallStumpPrefab(int index)
    {
        return GetPrefabAtModulusIndex(tallStumps, index);
    }
    public GameObject GetTallTrunkPrefab(int index)
    {
        return GetPrefabAtModulusIndex(tallTrunks, index);
    }
    public GameObject GetTallSplitTrunkAPrefab(int index)
    {
        return GetPrefabAtModulusIndex(tallSplitTrunkAs, index);
    }
    public GameObject GetTallSplitTrunkBPrefab(int index)
    {
        return GetPrefabAtModulusIndex(tallSplitTrunkBs, index);
    }

    public GameObject GetCanopyParticleSystemPrefab(SpawnCanopyPrefab canopy)
    {
        // Spawn types other than Short and Tall fall through to null; the chop and hit getters
        // below follow the same shape with their own suffixes.
        switch (canopy.spawnType)
        {
            case SpawnCanopyPrefab.SpawnType.Short:
                return GetParticleSystemPrefabMatchingPrefab(canopy.instance, shortCanopyParticleSystems, "_canopy", "_canopy_particles");
            case SpawnCanopyPrefab.SpawnType.Tall:
                return GetParticleSystemPrefabMatchingPrefab(canopy.instance, tallCanopyParticleSystems, "_canopy", "_canopy_particles");
        }

        return null;
    }

    public GameObject GetChopParticleSystemPrefab(SpawnCanopyPrefab canopy)
    {
        switch (canopy.spawnType)
        {
            case SpawnCanopyPrefab.SpawnType.Short:
                return GetParticleSystemPrefabMatchingPrefab(canopy.instance, shortChopParticleSystems, "_canopy", "_chop_particles");
            case SpawnCanopyPrefab.SpawnType.Tall:
                return GetParticleSystemPrefabMatchingPrefab(canopy.instance, tallChopParticleSystems, "_canopy", "_chop_particles");
        }

        return null;
    }

    public GameObject GetHitParticleSystemPrefab(SpawnCanopyPrefab canopy)
    {
        switch (canopy.spawnType)
        {
            case SpawnCanopyPrefab.SpawnType.Short:
                return GetParticleSystemPrefabMatchingPrefab(canopy.instance, shortHitParticleSystems, "_canopy", "_hit_particles");
            case SpawnCanopyPrefab.SpawnType.Tall:
                return GetParticleSystemPrefabMatchingPrefab(canopy.instance, tallHitParticleSystems, "_canopy", "_hit_particles");
        }

        return null;
    }
}
