/*
 * Builds each scene's objects in code inside an Engine.Build callback, with Build picking the
 * scene by name. Play creates the camera rig, the game systems, the player and the HUD canvas,
 * then the prefabs and world data, then calls Wire.Scene, then runs the builders that find
 * components by type, and sets Globals last. The order carries dependencies: later builders look
 * up objects by name or type that earlier lines made, and some read Prefabs or Globals. Splash is
 * a single canvas with its loading panel and platform parts.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Builds in code the objects of the game's two scenes, the splash and "Play", as the scene files held
/// them; art is a blank placeholder. Wire fills the references that each script reads.
/// </summary>
static class Scenes
{
    /// <summary>
    /// Any other name, null included, builds the splash scene.
    /// </summary>
    public static void Build(string name)
    {
        if (name == "Play")
            Play();
        else
            Splash();
    }

    /// <summary>
    /// The GraphicRaycaster lets UI under this canvas receive pointer raycasts, not only render.
    /// </summary>
    static GameObject Canvas(string name)
    {
        GameObject canvas = new GameObject(name, typeof(RectTransform), typeof(Canvas), typeof(UnityEngine.UI.GraphicRaycaster));
        return canvas;
    }

    /// <summary>
    /// A null parent makes a new root object; otherwise Wire.Child makes it under the parent. It
    /// returns the added component so callers can set fields in the same expression.
    /// </summary>
    static T Part<T>(GameObject parent, string name) where T : Component
    {
        GameObject go = parent == null ? new GameObject(name) : Wire.Child(parent, name);
        return go.AddComponent<T>();
    }

    /// <summary>The ferry that brings a new game's player to the starting island's shore (south of its spawn point).</summary>
    static void Ferry(GameObject player)
    {
        GameObject ferry = new GameObject("Ferry");
        Landmark landmark = ferry.AddComponent<Landmark>();
        // The landmark sits at (1, 0, -1) facing north.
        landmark.pieceState = new Piece.PieceState { position = new Vector3i(1, 0, -1), direction = Vector3i.north };
        FerryIntro intro = ferry.AddComponent<FerryIntro>();
        intro.animator = ferry.AddComponent<Animator>();
        intro.animator.runtimeAnimatorController = RuntimeAnimatorController.Load("Ferry");
        // The player container is a child of the ferry, so whatever is parented under it moves
        // with the ferry's animation.
        intro.playerContainer = Wire.Child(ferry, "Player Container").transform;
        intro.playerDestinationOffset = new Vector3i(0, 2, 1);
        intro.playerDirection = Vector3i.north;
    }

    public static void Splash()
    {
        Engine.Build(() =>
        {
            GameObject canvas = Canvas("Splash");
            canvas.AddComponent<SplashToMenu>();
            canvas.AddComponent<AppleSplashScreenManager>();
            Part<LoadingPanel>(canvas, "LoadingPanel").gameObject.AddComponent<CanvasGroup>();
            // UI input needs an EventSystem in the scene to route clicks and selection.
            new GameObject("EventSystem", typeof(EventSystem));
            ScenePlatform.Build(canvas);
            // Wire.Scene runs after every object of the splash exists.
            Wire.Scene(canvas);
        });
    }

    public static void Play()
    {
        Engine.Build(() =>
        {
            GameObject cameraRig = new GameObject("Camera Rig");
            GameplayCamera gameplayCamera = cameraRig.AddComponent<GameplayCamera>();
            Camera camera = Part<Camera>(cameraRig, "Main Camera");
            // Unity's Camera.main finds the camera by this tag.
            camera.gameObject.tag = "MainCamera";
            OffsetCamera offsetCamera = SceneCamera.Rig(cameraRig, gameplayCamera, camera);
            // The listener sits just above the camera's ground point; warp mode raises it while it runs.
            Wire.Child(offsetCamera.gameObject, "Listener", typeof(FMODUnity.StudioListener)).transform.localPosition = Vector3.up * 0.25f;
            gameplayCamera.camera = camera;
            // The thumbnail camera is a child of the main camera and is handed to Progress below.
            Camera thumbCam = Part<Camera>(camera.gameObject, "Thumbnail Camera");

            GameObject game = new GameObject("Game");
            Simulator simulator = Part<Simulator>(game, "Simulator");
            simulator.maximumStepIterations = 200;
            Part<Board>(game, "Board");
            // Held undo/redo repeats after 0.4 s, then quicker down to every 0.1 s after 2 s.
            Part<History>(game, "History").repeatTimeStepCurve = new AnimationCurve(new Keyframe(0f, 0.4f), new Keyframe(2f, 0.1f));
            Part<Solver>(game, "Solver");
            ScenePieceAnimations.Build(Part<PieceAnimator>(game, "PieceAnimator"));
            Progress progress = Part<Progress>(game, "Progress");
            progress.thumbCam = thumbCam;
            LoadLevels levelLoader = Part<LoadLevels>(game, "LoadLevels");
            levelLoader.despawnLevelsFrequency = 1f;
            SceneCamera.Streaming(levelLoader);
            Part<World>(game, "World");
            Part<Resetter>(game, "Resetter");
            Part<GameState>(game, "GameState");
            // The Sounds component gets its sequences from Assets.SoundSequences.
            Wire.Set(Part<Sounds.Sounds>(game, "Sounds"), "sequences", Assets.SoundSequences);
            Part<Conductor>(game, "Conductor");
            Biomes biomes = Part<Biomes>(game, "Biomes");
            Part<Worldmap>(game, "Worldmap");
            FogMeshGenerator fog = Part<FogMeshGenerator>(game, "Fog");
            fog.outTex = new Texture2D(64, 64);
            // WarpMode starts disabled; SceneWarp.Append prints warp mode only while it is
            // enabled.
            Part<WarpMode>(game, "WarpMode").enabled = false;
            // The CaptionViewer is a child of the Plaque object, and its Animator uses the
            // "Caption" controller.
            Part<CaptionViewer>(Part<PlaqueTransformer>(game, "Plaque").gameObject, "CaptionViewer").gameObject.AddComponent<Animator>().runtimeAnimatorController = RuntimeAnimatorController.Load("Caption");
            Part<TutorialPrompts>(game, "TutorialPrompts");
            Part<InteractionPrompts>(game, "InteractionPrompts");
            Part<CoffeeHutManager>(game, "CoffeeHutManager");
            Part<PopcornHutManager>(game, "PopcornHutManager");
            Part<Decorator>(game, "Decorator");
            Part<ScreenInput>(game, "ScreenInput");
            Part<AchievementTrophyManager>(game, "AchievementTrophyManager");
            Part<AchievementUnlocker>(game, "AchievementUnlocker");
            Part<UpdateEventInvoker>(game, "UpdateEventInvoker");
            SceneDevTools.Build(game);

            GameObject player = new GameObject("Player");
            Player.GridMovement gridMovement = player.AddComponent<Player.GridMovement>();
            gridMovement.maxWalkSpeed = 4f;
            Wire.Set(gridMovement, "transformTweenCurve", AnimationCurve.EaseInOut(0f, 0f, 0.1f, 1f));
            player.AddComponent<Player.GridKeyboardInput>();
            // Serialized disabled: InputMode turns it on when touch controls are on.
            player.AddComponent<PathFinding.PathFindingInput>().enabled = false;
            player.AddComponent<Animator>().runtimeAnimatorController = RuntimeAnimatorController.Load("Player");
            player.AddComponent<InvokeAnimationEvent>();

            GameObject hud = Canvas("HUD");
            Part<HUD>(hud, "HUD");
            Part<LoadMenu>(hud, "LoadMenu");
            Part<BackupSavesMenu>(hud, "BackupSavesMenu");
            // SceneSound.VolumeSliders adds the Music, Ambience and Sounds sliders to the settings
            // menu object.
            SceneSound.VolumeSliders(Part<SettingsMenu>(hud, "SettingsMenu").gameObject);
            Part<ConfirmationBox>(hud, "ConfirmationBox");
            // The overlay is made inactive.
            Part<SaveOnCloseOverlay>(hud, "SaveOnCloseOverlay").gameObject.SetActive(false);
            // SceneStory.Build finds this object by the name "CreditsScroller" under the canvas
            // and fills it, so the name must stay.
            Part<CreditsScroller>(hud, "CreditsScroller");
            Part<LoadMenuSpinner>(hud, "LoadMenuSpinner");
            SceneHud.Build(hud);
            // The achievements button is for Game Center only.
            hud.GetComponentInChildren<HUD>(true).mainMenu_achievementsButton.gameObject.AddComponent<AppleGameCenterOnly>();
            SceneSaves.Build(hud);
            SceneControls.Build(hud);
            SceneLandmarks.Build(hud);
            new GameObject("EventSystem", typeof(EventSystem));

            // The prefabs must exist before WorldLoader.Load, which takes them, and before
            // SceneWorld and SceneWarp, which read Prefabs.
            PiecePrefabs prefabs = Prefabs.Create();
            Wire.Asset(prefabs);
            // SceneStory.Build looks up the HUD's "About" child and the InteractionPrompts made
            // above, so it must run after them.
            SceneStory.Build(hud, gameplayCamera);
            // The world data is read from Resources/World.json in the executable's base directory.
            levelLoader.serializedWorld = WorldLoader.Load(System.IO.Path.Combine(AppContext.BaseDirectory, "Resources", "World.json"), prefabs);
            SceneWorld.Build(biomes);
            // SceneWarp.Build finds the disabled WarpMode by type and reads
            // Prefabs.Get("postbox").
            SceneWarp.Build();
            Wire.Scene(cameraRig, game, player, hud);
            // These builders run after Wire.Scene, and each finds its component by type, inactive
            // ones included.
            ScenePrompts.Build(UnityEngine.Object.FindObjectOfType<TutorialPrompts>(true));
            SceneMenus.Plaque(UnityEngine.Object.FindObjectOfType<PlaqueTransformer>(true));
            SceneMenus.FontSizes(UnityEngine.Object.FindObjectOfType<SettingsMenu>(true));
            SceneInteract.Build(hud, simulator);
            SceneArt.Apply();
            Ferry(player);

            // Globals are set only after the whole scene is built; until then Show prints the
            // state as "-".
            Globals.simulator = simulator;
            Globals.rewired = Rewired.ReInput.players.GetPlayer(0);
            Globals.sounds = simulator.sounds;
            // The localisation assets come from Wire.GetAsset by type.
            Globals.strings = (Localization.Strings)Wire.GetAsset(typeof(Localization.Strings));
            Globals.languages = (Localization.Languages)Wire.GetAsset(typeof(Localization.Languages));
            Globals.sprites = (Localization.Sprites)Wire.GetAsset(typeof(Localization.Sprites));
            // This is the StudioListener added under the offset camera above.
            Globals.listener = offsetCamera.GetComponentInChildren<FMODUnity.StudioListener>();
            Globals.decorator = UnityEngine.Object.FindObjectOfType<Decorator>(true);
            SceneGraphics.Build(hud);
            // SceneSupport.Build copies ServerUrl into the form only if it is non-null here, so
            // StartServer must run before Play for the form to post to it.
            SceneSupport.Build(hud);
        });
    }
}
