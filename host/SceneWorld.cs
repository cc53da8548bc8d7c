using UnityEngine;

/// <summary>
/// The world's scene parts: the shader colours that Biomes blends between the biomes' land and fog
/// materials (with each biome's values), and the grid overlay that ToggleGrid shows and hides.
/// </summary>
static class SceneWorld
{
    static readonly (string biome, Color land, Color fog)[] colours =
    {
        ("Meadow", new Color(0.45f, 0.7f, 0.35f), new Color(0.85f, 0.9f, 0.95f)),
        ("Reef", new Color(0.9f, 0.85f, 0.6f), new Color(0.7f, 0.85f, 0.95f)),
        ("Glade", new Color(0.3f, 0.55f, 0.3f), new Color(0.6f, 0.65f, 0.7f)),
    };

    public static void Build(Biomes biomes)
    {
        Wire.Set(biomes, "biomeColorTransitionProperties", new[] { "_LandColor", "_FogColor" });
        Wire.Set(biomes, "biomeFloatTransitionProperties", new string[0]);
        foreach (var (name, land, fog) in colours)
        {
            Prefabs.Biome(name).landMaterial.SetColor("_LandColor", land);
            Prefabs.Biome(name).fogMaterial.SetColor("_FogColor", fog);
        }
        // The default is the same Meadow asset that the levels name (Prefabs.Create starts the biomes afresh).
        Wire.Set(biomes, "defaultBiome", Prefabs.Biome("Meadow"));
        new GameObject("Grid", typeof(MeshRenderer), typeof(ToggleGrid));
    }
}
