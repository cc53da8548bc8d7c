/*
 * Holds the active biome as a scene-wide singleton and blends shader color and float values toward
 * that biome's land and fog materials. Setting Current records the previous biome and raises
 * Events.biomeChanged. It then either copies the new values at once or starts a coroutine that
 * lerps toward them, raising Events.biomeColorsChanged each frame. Three ColorProperties instances
 * are built from the same name lists, so their entries line up by index: the live values, a start
 * snapshot and a target. The static accessors read instance, which OnEnable assigns.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Serialization;

[ExecuteInEditMode]
public class Biomes : MonoBehaviour {
  [FormerlySerializedAs("biomeColorTransitionDuration")]
  [SerializeField] float biomePropertyTransitionDuration = 5f;
  
  /// <summary>
  /// OnEnable sets this field, so when several components are enabled, the last one enabled serves
  /// the static accessors.
  /// </summary>
  static Biomes instance;

  [SerializeField] Biome defaultBiome;
  [SerializeField] string[] biomeColorTransitionProperties;
  [SerializeField] string[] biomeFloatTransitionProperties;

  Biome currentBiome;
  Biome previousBiome;
  ColorProperties properties;
  ColorProperties initialProperties;
  ColorProperties finalProperties;
  Coroutine biomePropertyTransition;

  public static Biome Current {
    get => instance.currentBiome;
    set => instance.SetBiome(value);
  }

  public static Biome Previous => instance.previousBiome;
  public static Biome Default => instance.defaultBiome;
  public static ColorProperties Properties => instance.properties;
  /// <summary>
  /// This is 1 after an instant switch and starts at 0 for a blend. During a blend it is elapsed
  /// divided by duration, and it can pass 1 on the last frame.
  /// </summary>
  public static float transitionPercentage { get; private set; }

  void Awake() {
    properties = new ColorProperties(biomeColorTransitionProperties, biomeFloatTransitionProperties);
  }

  void OnEnable() {
    instance = this;

    // Entries start as black and 0. The fetches below go through Properties, so instance must
    // already be set. Fog is fetched after land, so it wins for names that both materials have.
    properties = new ColorProperties(biomeColorTransitionProperties, biomeFloatTransitionProperties);
    initialProperties = new ColorProperties(biomeColorTransitionProperties, biomeFloatTransitionProperties);
    finalProperties = new ColorProperties(biomeColorTransitionProperties, biomeFloatTransitionProperties);

    Properties.FetchValuesFrom(Default.landMaterial);
    Properties.FetchValuesFrom(Default.fogMaterial);
  }

  void SetBiome(Biome biome) {
    // Assigning the same biome again returns early, so no events fire.
    if (currentBiome == biome) {
      return;
    }

    previousBiome = currentBiome;
    currentBiome = biome;

    // The first biome, or any change while the world map is active, skips the blend.
    bool setImmediately = previousBiome == null || Worldmap.IsActive;
    transitionPercentage = setImmediately ? 1f : 0f;

    // Listeners see the new Current before any color has changed.
    Events.biomeChanged?.Invoke();

    if (setImmediately) {
      if (biomePropertyTransition != null) {
        StopCoroutine(biomePropertyTransition);
        biomePropertyTransition = null;
      }

      properties.FetchValuesFrom(currentBiome.landMaterial);
      properties.FetchValuesFrom(currentBiome.fogMaterial);

      Events.biomeColorsChanged?.Invoke();
      return;
    }

    // A change in the middle of a blend restarts the coroutine, which snapshots the partly blended
    // live values.
    if (biomePropertyTransition != null) {
      StopCoroutine(biomePropertyTransition);
    }

    float duration = biomePropertyTransitionDuration;
    Player.GridMovement player = Globals.simulator.player;
    if (player.ridingRaftGroup) {
      // On a raft the blend lasts at least 0.3 s per unit of Manhattan distance moved. A 30-unit
      // move gives max(5, 9) = 9 s with the default duration.
      duration = Mathf.Max(duration, Vector3i.ManhattanDistance(player.position, player.previousPosition) * .3f);
    }
    
    biomePropertyTransition = StartCoroutine(TransitionBiomeColors(duration));
  }

  IEnumerator TransitionBiomeColors(float duration) {
    // The blend starts from the live values rather than the previous biome, so an interrupted
    // blend continues without a jump.
    initialProperties.CopyFrom(Properties);

    // Copying first means names that neither material has keep their current values in the target.
    finalProperties.CopyFrom(Properties);
    finalProperties.FetchValuesFrom(Current.landMaterial);
    finalProperties.FetchValuesFrom(Current.fogMaterial);

    float elapsed = 0;
    while (elapsed < duration) {
      // Scaled deltaTime, so this blend follows Time.timeScale.
      elapsed += Time.deltaTime;
      transitionPercentage = elapsed / duration;

      // Color.Lerp and Mathf.Lerp clamp t to [0, 1], so an overshoot on the final frame lands
      // exactly on the target.
      Properties.LerpBetween(initialProperties, finalProperties, transitionPercentage);
      Events.biomeColorsChanged?.Invoke();

      yield return null;
    }

    biomePropertyTransition = null;
  }

  /// <summary>
  /// Named shader values held in tuple arrays. CopyFrom and LerpBetween pair entries by index only,
  /// so every operand must come from the same name lists.
  /// </summary>
  public class ColorProperties {
    readonly (string name, Color value)[] colorProperties;
    readonly (string name, float value)[] floatProperties;

    public ColorProperties(string[] colorNames, string[] floatNames) {
      colorProperties = new(string name, Color value)[colorNames.Length];
      for (int i = 0; i < colorProperties.Length; i++) {
        colorProperties[i] = (colorNames[i], Color.black);
      }

      floatProperties = new(string name, float value)[floatNames.Length];
      for (int i = 0; i < floatProperties.Length; i++) {
        floatProperties[i] = (floatNames[i], 0);
      }
    }

    /// <summary>
    /// Stores the given arrays themselves, so the caller and this instance share the same entries.
    /// </summary>
    public ColorProperties((string name, Color value)[] colorProperties, (string name, float value)[] floatProperties) {
      this.colorProperties = colorProperties;
      this.floatProperties = floatProperties;
    }

    /// <summary>
    /// Logs each mismatch. If a count differs, it returns before comparing names, because the name
    /// loops index both arrays with the first one's length.
    /// </summary>
    static void AssertSameStructure(ColorProperties A, ColorProperties B) {
      if (A.colorProperties.Length != B.colorProperties.Length) {
        Debug.LogError($"Different number of color properties found: {A.colorProperties.Length} vs {B.colorProperties.Length}");
        return;
      }

      if (A.floatProperties.Length != B.floatProperties.Length) {
        Debug.LogError($"Different number of float properties found: {A.floatProperties.Length} vs {B.floatProperties.Length}");
        return;
      }

      for (int i = 0; i < A.colorProperties.Length; i++) {
        if (A.colorProperties[i].name != B.colorProperties[i].name) {
          Debug.LogError("Different color property names found: " + A.colorProperties[i].name + " vs " + B.colorProperties[i].name);
        }
      }

      for (int i = 0; i < A.floatProperties.Length; i++) {
        if (A.floatProperties[i].name != B.floatProperties[i].name) {
          Debug.LogError("Different float property names found: " + A.floatProperties[i].name + " vs " + B.floatProperties[i].name);
        }
      }
    }

    public void CopyFrom(ColorProperties other) {
      for (int i = 0; i < colorProperties.Length; i++) {
        // Tuples are value types, so copying elements keeps the two instances independent.
        colorProperties[i] = other.colorProperties[i];
      }

      for (int i = 0; i < floatProperties.Length; i++) {
        floatProperties[i] = other.floatProperties[i];
      }
    }

    public void LerpBetween(ColorProperties a, ColorProperties b, float t) {
      for (int i = 0; i < colorProperties.Length; i++) {
        colorProperties[i].value = Color.Lerp(a.colorProperties[i].value, b.colorProperties[i].value, t);
      }

      for (int i = 0; i < floatProperties.Length; i++) {
        floatProperties[i].value = Mathf.Lerp(a.floatProperties[i].value, b.floatProperties[i].value, t);
      }
    }

    public void FetchValuesFrom(Material material) {
      for (int i = 0; i < colorProperties.Length; i++) {
        string name = colorProperties[i].name;
        // A name the material lacks keeps its previous value instead of being reset.
        if (material.HasProperty(name)) {
          Color value = material.GetColor(name);
          colorProperties[i] = (name, value);
        }
      }

      for (int i = 0; i < floatProperties.Length; i++) {
        string name = floatProperties[i].name;
        if (material.HasProperty(name)) {
          float value = material.GetFloat(name);
          floatProperties[i] = (name, value);
        }
      }
    }

    /// <summary>
    /// Writes every entry, including ones no material supplied, which still hold their start
    /// values.
    /// </summary>
    public void SyncPropertiesTo(MaterialPropertyBlock propertyBlock) {
      foreach ((string name, Color value) in colorProperties) {
        propertyBlock.SetColor(name, value);
      }

      foreach ((string name, float value) in floatProperties) {
        propertyBlock.SetFloat(name, value);
      }
    }

    public override string ToString() {
      // Each piece is inserted just before the closing parenthesis, so a color _A and a float _B
      // give "(_A: RGBA(...), _B: 0.5)".
      string result = "()";
      int i = 0;
      foreach ((string name, Color value) in colorProperties) {
        if (i != 0) {
          result = result.Insert(result.Length - 1, ", ");
        }

        result = result.Insert(result.Length - 1, $"{name}: {value}");
        i++;
      }
      foreach ((string name, float value) in floatProperties) {
        if (i != 0) {
          result = result.Insert(result.Length - 1, ", ");
        }

        result = result.Insert(result.Length - 1, $"{name}: {value}");
        i++;
      }

      return result;
    }
  }
}
