using TMPro;
using UnityEngine;

/// <summary>
/// The landmarks beyond exhibits and friends (a villager to talk to, the trophy, bench and huts), the
/// conversation mode with its pool of speech bubbles and the trophy plaque, as the scene and prefabs held them.
/// </summary>
static class SceneLandmarks
{
    /// <summary>Adds "villager_crab" (the crab of the Beach, whose lines Conversations.tsv holds) to Prefabs.ByName.</summary>
    public static void Prefabs()
    {
        GameObject crab = Engine.CreatePrefab("villager_crab");
        Villager villager = crab.AddComponent<Villager>();
        villager.place = "Beach";
        villager.character = "Crab";
        Animator animator = crab.AddComponent<Animator>();
        animator.runtimeAnimatorController = RuntimeAnimatorController.Load("Villager");
        Wire.Set(villager, "animator", animator);
        global::Prefabs.ByName["villager_crab"] = crab;

        Landmark landmark = Group("LM_Trophy", Landmark.InteractionBehaviour.TrophyCollectible);
        GameObject piece = landmark.gameObject;
        TrophyCollectible collectible = piece.AddComponent<TrophyCollectible>();
        collectible.animator = landmark.animator = piece.AddComponent<Animator>();
        landmark.animator.runtimeAnimatorController = RuntimeAnimatorController.Load("TrophyCollectible");
        collectible.trophy = Wire.Child(piece, "trophy");
        collectible.plinth = Wire.Child(piece, "plinth");
        collectible.fireworkParticleSystems = new[] { Wire.Child(piece, "fireworks").AddComponent<ParticleSystem>() };

        Group("LM_Bench", Landmark.InteractionBehaviour.Bench);
        GameObject coffee = Group("LM_CoffeeHut", Landmark.InteractionBehaviour.CoffeeHut).gameObject;
        CoffeeHut coffeeHut = coffee.AddComponent<CoffeeHut>();
        coffeeHut.cup = Wire.Child(coffee, "cup");
        coffeeHut.cupParticle = Wire.Child(coffee, "cup particle").AddComponent<ParticleSystem>();
        GameObject popcorn = Group("LM_PopcornHut", Landmark.InteractionBehaviour.PopcornHut).gameObject;
        PopcornHut popcornHut = popcorn.AddComponent<PopcornHut>();
        popcornHut.bag = Wire.Child(popcorn, "bag");
        popcornHut.bagParticle = Wire.Child(popcorn, "bag particle").AddComponent<ParticleSystem>();
        global::Prefabs.Get("obstacle").GetComponent<Animator>().runtimeAnimatorController = RuntimeAnimatorController.Load("Obstacle");
    }

    /// <summary>A landmark group prefab of one 1x4x1 landmark with the given interaction.</summary>
    static Landmark Group(string name, Landmark.InteractionBehaviour behaviour)
    {
        GameObject group = Engine.CreatePrefab(name);
        group.AddComponent<LandmarkGroup>();
        Landmark landmark = Wire.Child(group, name + " piece").AddComponent<Landmark>();
        landmark.dimensions = new Vector3i(1, 4, 1);
        landmark.interactionBehaviour = behaviour;
        global::Prefabs.ByName[name] = group;
        return landmark;
    }

    /// <summary>The conversation mode under the HUD, its bubbles made from a typed-text prefab.</summary>
    public static void Build(GameObject hud)
    {
        ConversationMode mode = Wire.Child(hud, "ConversationMode").AddComponent<ConversationMode>();
        GameObject prefab = Engine.CreatePrefab("ConversationBubble");
        ConversationBubble bubble = prefab.AddComponent<ConversationBubble>();
        bubble.animator = prefab.AddComponent<Animator>();
        bubble.animator.runtimeAnimatorController = RuntimeAnimatorController.Load("ConversationBubble");
        bubble.text = Wire.Child(prefab, "text").AddComponent<TextMeshProUGUI>();
        bubble.sounds = (SoundLibrary)Wire.GetAsset(typeof(SoundLibrary));
        bubble.charactersPerSecond = 40f;
        Wire.Set(mode, "conversationBubblePool", new ConversationBubblePool { prefab = prefab });

        TrophyCollector collector = Wire.Child(hud, "TrophyCollector").AddComponent<TrophyCollector>();
        GameObject plaque = Wire.Child(collector.gameObject, "TrophyPlaque");
        collector.plaqueAnimator = plaque.AddComponent<Animator>();
        collector.plaqueAnimator.runtimeAnimatorController = RuntimeAnimatorController.Load("TrophyPlaque");
        Wire.Child(plaque, "canvas").SetActive(false);
    }

    /// <summary>For `show`: the trophy plaque while its canvas is up.</summary>
    public static string Line()
    {
        TrophyCollector collector = Object.FindObjectOfType<TrophyCollector>();
        return collector != null && collector.plaqueAnimator.transform.Find("canvas").gameObject.activeInHierarchy ? "trophy plaque shown\n" : "";
    }
}
