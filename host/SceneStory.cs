using System;
using System.Collections;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The story's scene parts as the scene held them: the title card (ShowTitleScreen and the title image the
/// camera frames), the finish-demo panel, the About menu's credits, and the outro ferry's landmark prefab
/// ("LM_Ferry" in the world data) with the credits prefab it rolls when it departs.
/// </summary>
static class SceneStory
{
    public static void Build(GameObject canvas, GameplayCamera gameplayCamera)
    {
        HUD hud = canvas.GetComponentInChildren<HUD>(true);

        GameObject titleScreen = Wire.Child(canvas, "Title Screen");
        ShowTitleScreen show = titleScreen.AddComponent<ShowTitleScreen>();
        show.animator = Animator(titleScreen, "TitleScreen");
        titleScreen.AddComponent<InvokeAnimationEvent>();
        GameObject title = Wire.Child(titleScreen, "title", typeof(Image));
        title.GetComponent<Image>().sprite = Sprite.Create(new Texture2D(1200, 400), new Rect(0, 0, 1200, 400), new Vector2(0.5f, 0.5f));
        ((RectTransform)title.transform).sizeDelta = new Vector2(1200, 400);
        gameplayCamera.title = title;

        GameObject demo = Wire.Child(canvas, "FinishDemo");
        FinishDemo finishDemo = demo.AddComponent<FinishDemo>();
        finishDemo.animator = Animator(demo, "FinishDemo");
        finishDemo.menuButton = Wire.Button(Wire.Child(demo, "Panel"), "finishDemo_menuButton", "menu_back");

        Credits(canvas.transform.Find("CreditsScroller").gameObject);
        Wire.Button(hud.transform.Find("About").gameObject, "about_creditsButton", "credits_title").onClick.AddListener(hud.ShowCredits);

        Prompts(UnityEngine.Object.FindObjectOfType<InteractionPrompts>(true));
    }

    /// <summary>The prompt shown beside a landmark (the pool's prefab): a panel that fades in after a delay, with the exhibit's text.</summary>
    static void Prompts(InteractionPrompts prompts)
    {
        FieldInfo field = typeof(InteractionPrompts).GetField("promptPool", BindingFlags.Instance | BindingFlags.NonPublic);
        InteractionPromptPool pool = (InteractionPromptPool)field.GetValue(prompts) ?? new InteractionPromptPool();
        field.SetValue(prompts, pool);
        if (pool.prefab != null)
            return;
        GameObject prompt = Engine.MakePrefab(new GameObject("InteractionPrompt", typeof(RectTransform)));
        InteractionPrompt component = prompt.AddComponent<InteractionPrompt>();
        Wire.Set(component, "group", prompt.AddComponent<CanvasGroup>());
        Wire.Set(component, "animator", Animator(prompt, "InteractionPrompt"));
        Wire.Set(component, "text", Wire.Child(prompt, "text").AddComponent<TMPro.TextMeshProUGUI>());
        pool.prefab = prompt;
    }

    /// <summary>Called by Prefabs.Create. The outro ferry: a one-cell boat in the water whose deck is level with the land; the player boards it from the cell south of it.</summary>
    public static void Ferry()
    {
        GameObject group = Engine.CreatePrefab("LM_Ferry");
        group.AddComponent<LandmarkGroup>();
        GameObject ferry = new GameObject("ferry");
        ferry.transform.SetParent(group.transform, false);
        Landmark landmark = ferry.AddComponent<Landmark>();
        landmark.dimensions = new Vector3i(1, 2, 1);
        landmark.interactionBehaviour = Landmark.InteractionBehaviour.FerryOutro;
        FerryOutro outro = ferry.AddComponent<FerryOutro>();
        outro.animator = Animator(ferry, "FerryOutro");
        outro.playerContainer = new GameObject("Player Container").transform;
        outro.playerContainer.SetParent(ferry.transform, false);
        outro.playerEntryOffset = new Vector3i(0, 2, -1);
        outro.playerDirection = Vector3i.north;

        // The camera tour: the starting shore, the title bay, the dock, and last the starting island (framed by its bounds).
        FieldInfo field = typeof(FerryOutro).GetField("cameraFocuses", BindingFlags.Instance | BindingFlags.NonPublic);
        IList focuses = (IList)field.GetValue(outro) ?? (IList)Activator.CreateInstance(field.FieldType);
        Type focusType = field.FieldType.GetGenericArguments()[0];
        foreach ((Vector3 position, string name) in new[] { (new Vector3(4, 2, 3), "Shore"), (new Vector3(32, 2, -5), "Title Bay"), (new Vector3(32, 2, 13), "Ferry Dock"), (new Vector3(4, 2, 3), "Home") })
        {
            object focus = Activator.CreateInstance(focusType, true);
            Wire.Set(focus, "position", position);
            Wire.Set(focus, "distance", 20f);
            Wire.Set(focus, "name", name);
            focuses.Add(focus);
        }
        field.SetValue(outro, focuses);

        GameObject credits = Engine.MakePrefab(new GameObject("Credits", typeof(RectTransform)));
        credits.AddComponent<Canvas>();
        outro.creditsResource = Credits(credits);
        Prefabs.ByName["LM_Ferry"] = group;
    }

    /// <summary>Fills a credits scroller: a fading background, a title card below the middle, the scrolling list and the end card.</summary>
    static CreditsScroller Credits(GameObject go)
    {
        CreditsScroller credits = go.GetComponent<CreditsScroller>() ?? go.AddComponent<CreditsScroller>();
        RectTransform rect = (RectTransform)go.transform;
        rect.anchorMin = Vector2.zero;
        rect.anchorMax = Vector2.one;
        rect.sizeDelta = Vector2.zero;
        credits.backgroundCanvasGroup = go.AddComponent<CanvasGroup>();
        credits.titleCardRectTransform = Card(go, "Title Card", 300f);
        credits.titleCardRectTransform.localPosition = new Vector3(0, -300, 0);
        Wire.Label(credits.titleCardRectTransform.gameObject, "title", "credits_title");
        credits.scrollingContentRectTransform = Card(go, "Content", 3000f);
        credits.endCardRectTransform = Card(go, "End Card", 300f);
        credits.titlePickupCurve = AnimationCurve.EaseInOut(0f, 0f, 1f, 1f);
        return credits;
    }

    static RectTransform Card(GameObject parent, string name, float height)
    {
        RectTransform rect = (RectTransform)Wire.Child(parent, name).transform;
        rect.sizeDelta = new Vector2(1600, height);
        return rect;
    }

    static Animator Animator(GameObject go, string controller)
    {
        Animator animator = go.AddComponent<Animator>();
        animator.runtimeAnimatorController = RuntimeAnimatorController.Load(controller);
        return animator;
    }
}
