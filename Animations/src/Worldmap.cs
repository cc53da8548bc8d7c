/*
 * Shows a textured map mesh in place of the water during warp-mode camera transitions, when the
 * settings asset enables it. Static accessors find the single scene instance on first use.
 * Warp-mode events set transition flags that IsActive combines with the camera distance.
 * FixedUpdate sizes the mesh from the settings bounds. Only when IsActive changes does it hide or
 * show piece renderers and island baked meshes under the map.
 */
using UnityEngine;

public class Worldmap : MonoBehaviour
{
    private static Worldmap instance;

    [SerializeField]
    private WorldmapSettings settings;

    [SerializeField]
    private MeshRenderer meshRenderer;

    [SerializeField]
    private Renderer waterRenderer;

    [SerializeField]
    private bool forcefullyShow;

    private bool lastIsActive;

    private bool transitioningIntoLevel;

    private bool transitioningIntoWarpmode;

    private bool finishedTransitioningIntoWarpmode;

    /// <summary>
    /// Heading into a level, the map stays up while CameraDistanceT is above 0.6. Heading into warp
    /// mode, it shows above 0.4 or once the transition has finished. E.g. at 0.5 the map shows when
    /// entering warp mode but not when leaving it. Before any transition event both flags are
    /// false, so the result is false.
    /// </summary>
    public static bool IsActive
    {
        get
        {
            if (IsEnabled)
            {
                if (!instance)
                {
                    instance = Object.FindObjectOfType<Worldmap>();
                }
                float cameraDistanceT = WarpMode.CameraDistanceT;
                if (instance.transitioningIntoLevel)
                {
                    if (cameraDistanceT > 0.6f)
                    {
                        return true;
                    }
                }
                else if (instance.transitioningIntoWarpmode && (cameraDistanceT > 0.4f || instance.finishedTransitioningIntoWarpmode))
                {
                    return true;
                }
            }
            return false;
        }
    }

    public static bool AllowInEditor
    {
        get
        {
            return PlayerPrefs.GetInt("allowWorldmapInEditor", 0) == 1;
        }
        set
        {
            PlayerPrefs.SetInt("allowWorldmapInEditor", value ? 1 : 0);
        }
    }

    /// <summary>
    /// Looks up the instance on first use, so a Worldmap must exist in the scene; the map counts as
    /// enabled only when the settings force it.
    /// </summary>
    public static bool IsEnabled
    {
        get
        {
            if (!instance)
            {
                instance = Object.FindObjectOfType<Worldmap>();
            }
            if (instance.settings.forceIncludeInBuilds)
            {
                return true;
            }
            return false;
        }
    }

    public static bool PreventLevelSpawning
    {
        get
        {
            if (IsEnabled && WarpMode.currentWarpMode)
            {
                return true;
            }
            return false;
        }
    }

    public static bool IsBakedToImage(Piece piece)
    {
        if (!instance)
        {
            instance = Object.FindObjectOfType<Worldmap>();
        }
        return instance.settings.IsBakedToImage(piece);
    }

    private void OnEnable()
    {
        Events.warpModeStartedTransitioningIn += OnStartedTransitioningIn;
        Events.warpModeFinishedTransitioningIn += OnFinishedTransitioningIn;
        Events.warpModeStartedTransitioningOut += OnStartedTransitioningOut;
        Events.warpModeFinishedTransitioningOut += OnFinishedTransitioningOut;
    }

    private void OnDisable()
    {
        Events.warpModeStartedTransitioningIn -= OnStartedTransitioningIn;
        Events.warpModeFinishedTransitioningIn -= OnFinishedTransitioningIn;
        Events.warpModeStartedTransitioningOut -= OnStartedTransitioningOut;
        Events.warpModeFinishedTransitioningOut -= OnFinishedTransitioningOut;
    }

    private void OnStartedTransitioningOut()
    {
        // finishedTransitioningIntoWarpmode is cleared only when the exit finishes, but IsActive
        // ignores it once transitioningIntoWarpmode is false.
        transitioningIntoLevel = true;
        transitioningIntoWarpmode = false;
    }

    private void OnStartedTransitioningIn()
    {
        transitioningIntoLevel = false;
        transitioningIntoWarpmode = true;
    }

    private void OnFinishedTransitioningOut()
    {
        finishedTransitioningIntoWarpmode = false;
    }

    private void OnFinishedTransitioningIn()
    {
        finishedTransitioningIntoWarpmode = true;
    }

    private void FixedUpdate()
    {
        bool showMap = IsActive || forcefullyShow;
        // The map and the water are shown alternately on every physics step. forcefullyShow shows
        // the map but does not hide pieces, which follow IsActive alone.
        meshRenderer.enabled = showMap;
        meshRenderer.sharedMaterial.mainTexture = settings.texture;
        waterRenderer.enabled = !showMap;
        Vector3 centre = Vector3.Lerp(settings.bounds.min, settings.bounds.max, 0.5f);
        Bounds bounds = new Bounds(centre + settings.adjustment.center, (Vector3)settings.bounds.size + settings.adjustment.size);
        Vector3 position = new Vector3(Mathf.Lerp(bounds.min.x, bounds.max.x, 0.5f), Mathf.Lerp(bounds.min.y, bounds.max.y, 0.5f), Mathf.Lerp(bounds.min.z, bounds.max.z, 0.5f));
        // Width comes from the x extent and height from the z extent, then the scale is doubled.
        // An adjusted size of 100 by 60 in x and z gives (200, 120, 2).
        Vector3 localScale = new Vector3(bounds.max.x - bounds.min.x, bounds.max.z - bounds.min.z, 1f);
        base.transform.position = position;
        base.transform.localScale = localScale * 2f;
        if (lastIsActive == IsActive)
        {
            return;
        }
        // Reached only when IsActive has changed, so flipping the flag stores the new value and
        // the piece pass runs once per change.
        lastIsActive = !lastIsActive;
        for (int i = 0; i < Piece.all.Count; i++)
        {
            Piece piece = Piece.all[i];
            if (piece.hidden)
            {
                continue;
            }
            bool hideUnderMap = piece.isBakedToWorldmap;
            // These piece types go under the map whether or not they are baked; pieces already
            // hidden are left alone.
            if (piece is Obstacle || piece is Log || piece is TreeLog || piece is TreeStump || piece is Raft)
            {
                hideUnderMap = true;
            }
            if (!hideUnderMap)
            {
                continue;
            }
            for (int j = 0; j < piece.renderers.Count; j++)
            {
                Renderer renderer = piece.renderers[j];
                if (renderer)
                {
                    renderer.gameObject.SetActive(!lastIsActive);
                }
            }
        }
        // Each island's baked mesh is hidden as well while the map shows.
        foreach (Island island in Globals.simulator.world.GetIslands())
        {
            island.meshBaker.meshRenderer.enabled = !lastIsActive;
        }
    }
}
