using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Newtonsoft.Json.Linq;
using UnityEngine;

/// <summary>
/// The game's ScriptableObject assets, each made once from its data under Resources/ (or from a few
/// values here) as the engine would load the asset files. The strings, plaques and conversation lines
/// are read by the game's own importers from the sheets they were written for; art is a blank sprite.
/// </summary>
public static class Assets
{
    static readonly Dictionary<Type, ScriptableObject> made = new Dictionary<Type, ScriptableObject>();

    public static string Data(string file) { return File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Resources", file)); }

    /// <summary>The asset of type T: created, overwritten from the JSON file if one is named, then filled.</summary>
    static T Get<T>(string json, Action<T> fill = null) where T : ScriptableObject
    {
        if (made.TryGetValue(typeof(T), out ScriptableObject existing))
            return (T)existing;
        T asset = ScriptableObject.CreateInstance<T>();
        asset.name = typeof(T).Name;
        made[typeof(T)] = asset;
        if (json != null)
            Overwrite(JObject.Parse(Data(json)), asset);
        fill?.Invoke(asset);
        return asset;
    }

    /// <summary>
    /// JsonUtility.FromJsonOverwrite, except that a list of a class derived from List&lt;T&gt; (Malee's
    /// ReorderableArray), which the JsonUtility stand-in does not read, is filled item by item.
    /// </summary>
    static void Overwrite(JObject data, object target)
    {
        foreach (JProperty p in new List<JProperty>(data.Properties()))
        {
            FieldInfo f = target.GetType().GetField(p.Name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            if (f == null || f.FieldType.IsGenericType || !typeof(IList).IsAssignableFrom(f.FieldType))
                continue;
            Type list = f.FieldType;
            while (!list.IsGenericType)
                list = list.BaseType;
            foreach (JToken item in p.Value)
                ((IList)f.GetValue(target)).Add(JsonUtility.FromJson(item.ToString(), list.GetGenericArguments()[0]));
            p.Remove();
        }
        JsonUtility.FromJsonOverwrite(data.ToString(), target);
    }

    public static Sprite Blank(string name)
    {
        Texture2D texture = new Texture2D(4, 4) { name = name };
        Sprite sprite = Sprite.Create(texture, new Rect(0, 0, 4, 4), new Vector2(0.5f, 0.5f));
        sprite.name = name;
        return sprite;
    }

    /// <summary>Gives every empty Sprite field of the object a blank sprite named prefix + field name.</summary>
    static void BlankSprites(object owner, string prefix)
    {
        foreach (FieldInfo f in owner.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
            if (f.FieldType == typeof(Sprite) && f.GetValue(owner) == null)
                f.SetValue(owner, Blank(prefix + f.Name));
    }

    static IList List(object owner, string field)
    {
        return (IList)owner.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).GetValue(owner);
    }

    static AnimationCurve Curve(params float[] timesAndValues)
    {
        Keyframe[] keys = new Keyframe[timesAndValues.Length / 2];
        for (int i = 0; i < keys.Length; i++)
            keys[i] = new Keyframe(timesAndValues[2 * i], timesAndValues[2 * i + 1]);
        return new AnimationCurve(keys);
    }

    // Localisation: Globals.languages, Globals.strings, Globals.sprites; SettingsMenu.languages/strings,
    // ConversationMode.strings; ExhibitDescriptions on CaptionViewer, InteractionPrompts, WarpMode,
    // AchievementUnlocker, LoadLevels, LocalisationTestCanvas; Conversations on Simulator.

    public static Localization.Languages Languages => Get<Localization.Languages>("Languages.json");

    public static Localization.Strings Strings => Get<Localization.Strings>(null, strings =>
    {
        Wire.Set(strings, "languages", Languages);
        strings.Import(Data("Strings.tsv"));
        // The plaques and the conversation lines are imported into these same strings.
        ExhibitDescriptions.strings = strings;
        Conversations.strings = strings;
    });

    public static Localization.ExhibitDescriptions ExhibitDescriptions => Get<Localization.ExhibitDescriptions>(null, exhibits =>
    {
        exhibits.strings = Strings;
        exhibits.Import(Data("Exhibits.tsv"));
    });

    public static Localization.Conversations Conversations => Get<Localization.Conversations>(null, conversations =>
    {
        conversations.strings = Strings;
        conversations.Import(Data("Conversations.tsv"));
    });

    public static Localization.Sprites Sprites => Get<Localization.Sprites>("Sprites.json", sprites =>
    {
        foreach (object entry in List(sprites, "sprites"))
            entry.GetType().GetField("sprite").SetValue(entry, Blank((string)entry.GetType().GetField("id").GetValue(entry)));
    });

    // Sound: Globals.sounds and the `sounds` field of Simulator, Conductor, PieceAnimator, PieceAnimation,
    // GridMovement, AutoReset, ConversationMode, PieceAnimations; Sounds.Sounds.library.

    /// <summary>Every sound field, of the field's kind, named after the field, with its events from Sounds.json.</summary>
    public static SoundLibrary SoundLibrary => Get<SoundLibrary>(null, library =>
    {
        JObject data = JObject.Parse(Data("Sounds.json"));
        foreach (FieldInfo f in typeof(SoundLibrary).GetFields())
        {
            if (!typeof(Sounds.Sound).IsAssignableFrom(f.FieldType) || data[f.Name] == null)
                continue;
            Sounds.Sound sound = (Sounds.Sound)ScriptableObject.CreateInstance(f.FieldType);
            sound.name = f.Name;
            Overwrite((JObject)data[f.Name], sound);
            f.SetValue(library, sound);
        }
    });

    /// <summary>The Sounds component's `sequences`: one per FMOD sequence parameter, A to D.</summary>
    public static List<Sounds.Sounds.Sequence> SoundSequences
    {
        get
        {
            var sequences = new List<Sounds.Sounds.Sequence>();
            foreach (Sounds.Sounds.SequenceType type in Enum.GetValues(typeof(Sounds.Sounds.SequenceType)))
                sequences.Add(new Sounds.Sounds.Sequence { parameter = type.ToString(), type = type });
            return sequences;
        }
    }

    // Piece animations: Simulator.pieceAnimations, Conductor.pieceAnimations. Only the values that
    // PieceAnimations reads are set; the clip fields stay empty, as nothing reads them.

    public static PieceAnimations PieceAnimations => Get<PieceAnimations>(null, animations =>
    {
        Wire.Set(animations, "misc", Get<MiscAnimations>(null));
        Wire.Set(animations, "knockingOverLog", Get<KnockingOverLogAnimations>(null));
        Wire.Set(animations, "raftMovement", Get<RaftMovementAnimations>(null));
        Wire.Set(animations, "rollingLog", Get<RollingLogAnimations>(null, rolling =>
        {
            rolling.logRollAlongWaterDuration = 0.4f;
            rolling.logRollAlongWaterXZCurve = Curve(0, 0, 1, 1);
            rolling.rollLogAndBounceInWaterDuration = 0.4f;
            rolling.rollLogAndBounceInWaterBounceTimeMultiplier = 2f;
            rolling.rollLogAndBounceInWaterYCurve = Curve(0, 0, 0.5f, -0.1f, 1, 0);
        }));
        Wire.Set(animations, "standingUpLog", Get<StandingUpLogAnimations>(null, standing =>
        {
            standing.slideLogInWaterPerpendicularDuration = 0.25f;
            standing.slideLogInWaterPerpendicularXZCurve = Curve(0, 0, 1, 1);
            standing.slideLogInWaterPerpendicularYCurve = Curve(0, 1, 1, 0);
            standing.slideLogInWaterDipDuration = 0.5f;
            standing.slideLogInWaterDipXZCurve = Curve(0, 0, 1, 1);
            standing.slideLogInWaterDipYCurve = Curve(0, 1, 1, 0);
            standing.slideLogInWaterDipTiltCurve = Curve(0, 0, 1, 1);
            standing.dipParallelLogDuration = 0.5f;
            standing.dipParallelLogYDisplacementAmount = 0.5f;
            standing.dipParallelLogYCurve = Curve(0, 0, 0.5f, -1, 1, 0);
            standing.dipParallelLogTiltCurve = Curve(0, 0, 1, 1);
        }));
        Wire.Set(animations, "sounds", SoundLibrary);
    });

    // World map and postboxes: Worldmap.settings, WarpMode.criticalPath.

    /// <summary>The overlay map is left out of the build (forceIncludeInBuilds false); nothing is baked to it.</summary>
    public static WorldmapSettings WorldmapSettings => Get<WorldmapSettings>(null, settings =>
    {
        settings.texture = new Texture2D(4, 4) { name = "worldmap" };
    });

    public static CriticalPath CriticalPath => Get<CriticalPath>("CriticalPath.json");

    // Input prompts and remapping: ControlActionImage.promptSO, ControlRemapperMenu.remapData.

    public static KeyboardAndControllerPromptsSO KeyboardAndControllerPromptsSO => Get<KeyboardAndControllerPromptsSO>("ControllerPrompts.json", prompts =>
    {
        BlankSprites(prompts, "");
        foreach (KeyboardAndControllerPromptsSO.ControllerToSprite controller in (IList)List(prompts, "controllerToSpriteLists"))
            BlankSprites(controller, controller.nameContains + " ");
    });

    public static ControlRemappingSO ControlRemappingSO => Get<ControlRemappingSO>("ControlRemapping.json");

    // Solver.references: the overlay quad (a prefab with a mesh) and its two blank materials.

    public static LevelEditorReferences LevelEditorReferences => Get<LevelEditorReferences>(null, references =>
    {
        references.quad = Engine.CreatePrefab("overlay quad");
        references.quad.AddComponent<MeshFilter>();
        references.quad.AddComponent<MeshRenderer>();
        references.shouldBeWaterMaterial = new Material((Shader)null) { name = "should be water" };
        references.shouldBeLandMaterial = new Material((Shader)null) { name = "should be land" };
    });

    // PuzzleScript.Importer.bindings: the level legend of World.json, each character to its piece prefabs.

    public static PuzzleScript.Bindings Bindings => Get<PuzzleScript.Bindings>(null, bindings =>
    {
        PiecePrefabs prefabs = (PiecePrefabs)Wire.GetAsset(typeof(PiecePrefabs));
        var legend = new (string character, PieceType type)[]
        {
            ("#", PieceType.Land), ("T", PieceType.Tree), ("r", PieceType.Rock), ("x", PieceType.Obstacle),
            ("~", PieceType.ShallowWater), ("p", PieceType.PassiveSpawnPoint), ("a", PieceType.ActiveSpawnPoint), ("P", PieceType.WarpPoint),
        };
        var entries = new List<PuzzleScript.CharacterToPrefabs> { new PuzzleScript.CharacterToPrefabs { character = ".", prefabsWithMessages = new PuzzleScript.PrefabWithMessage[0] } };
        foreach (var (character, type) in legend)
        {
            var placed = new List<PuzzleScript.PrefabWithMessage>();
            foreach (Piece prefab in prefabs.GetPrefabsForType(type))
                placed.Add(new PuzzleScript.PrefabWithMessage { prefab = prefab.gameObject });
            entries.Add(new PuzzleScript.CharacterToPrefabs { character = character, prefabsWithMessages = placed.ToArray() });
        }
        bindings.charactersToPrefabs = entries.ToArray();
    });
}
