using UnityEngine;

/// <summary>The caption plaque's size values as the scene held them: a 2 x 1 plaque mesh, fitted to a share of the view.</summary>
static class SceneMenus
{
    public static void Plaque(PlaqueTransformer plaque)
    {
        plaque.meshFilter.sharedMesh.bounds = new Bounds(Vector3.zero, new Vector3(2f, 1f, 0f));
        plaque.distanceFromPlane = 1f;
        plaque.maxScreenWidthPercentage = 0.6f;
        plaque.maxScreenHeightPercentage = 0.3f;
        plaque.maxScreenWidthPercentageBigger = 0.9f;
        plaque.maxScreenHeightPercentageBigger = 0.5f;
        plaque.screenBottomDistancePercentage = 0.05f;
    }
}
