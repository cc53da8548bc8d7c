using UnityEngine;
using DotNetUtils;

/// <summary>
/// The codependent half of the on-screen plaque interface that displays captions for the player.
/// The other half is a TextMeshPro canvas itself.
/// </summary>
public class CaptionViewer : MonoBehaviour
{
    /// <summary>
    /// Where we retrieve localized strings from. This allows us to split out plaques into separate files.
    /// </summary>
    public Localization.ExhibitDescriptions exhibitDescriptions;

    /// <summary>
    /// The currently-displayed landmark.
    /// </summary>
    public LandmarkGroup landmarkGroup;

    /// <summary>
    /// The id of the default exhibit description. If no exhibit is up, but a caption plaque needs
    /// to be displayed for another reason (i.e. Captions), this id is used as the landmark group to display.
    /// </summary>
    public string defaultExhibitDescriptionId;

    public Animator animator;

    // Title, date, location, and description
    public TMPro.TextMeshPro item;
    public TMPro.TextMeshPro date;
    public TMPro.TextMeshPro location;
    public TMPro.TextMeshPro description;

    /// <summary>
    /// Set to time the screen was last shown. This allows us to bail on changes if nothing has changed.
    /// </summary>
    float timeLastShown;

    public PlaqueTransformer plaqueTransformer;

    /// <summary>
    /// Every player action, undo, redo and reset closes an open plaque.
    /// </summary>
    private void OnEnable()
    {
        Events.playerActed += Hide;
        Events.undo += Hide;
        Events.redo += Hide;
        Events.reset += Hide;

        Events.gameStateChanged += OnGameStateChanged;

        // A PlaqueTransformer must exist on a parent, or the next line throws.
        plaqueTransformer = GetComponentInParent<PlaqueTransformer>();

        plaqueTransformer.enabled = false;
    }

    private void OnDisable()
    {
        Events.playerActed -= Hide;
        Events.undo -= Hide;
        Events.redo -= Hide;
        Events.reset -= Hide;

        Events.gameStateChanged -= OnGameStateChanged;
    }


    /// <summary>
    /// Activates this plaque if not active already, using the given landmark group to fill
    /// its contents with the correct data.
    /// </summary>
    public Localization.ExhibitDescription Show(LandmarkGroup landmarkGroup)
    {
        // If the caption is already up, a repeated show request hides it instead.

        if (GameState.Is(GameState.ViewingCaption))
        {
            // A second request within one second is ignored. This stops the same tap from
            // reopening the plaque right after Update closed it.
            if (Time.realtimeSinceStartup - timeLastShown > 1f)
            {
                // Weird way of handling "mobile tap causes activation/deactivation."
                // Basically this, alongside the update code, fixes the issue
                // where on mobile, the plaques would instantly disappear/reappear when you
                // tapped it once.

                Hide();
            }

            // Null means nothing new was shown; callers get the description only on an actual
            // show.
            return null;
        }

        plaqueTransformer.enabled = true;

        var exhibitDescription = exhibitDescriptions.GetExhibitDescriptionForLandmarkGroup(landmarkGroup);

        if (exhibitDescription == null)
        {
            // Landmarks with no description leave the plaque and the game state untouched.
            return null;//i.e. if we're seeing a Cottage exhibit, there's no description for it (but there's an env kit) - don't want to change the plaque, or view the plaque.
        }

        // The exhibit is marked as viewed before the text is filled in, whenever a description
        // exists.
        Globals.simulator.progress.ExhibitViewed(exhibitDescription.intId);

        this.landmarkGroup = landmarkGroup;

        // We don't necessairly use the landmark groups given by the exhibit solution; we use the prefab references from the project file to
        // make sure all exhibits start unabstracted. Normally this is fine unless you're using your own env kit, so we can convert it back
        // here to its environment name for the description read-outs.

        if (landmarkGroup.prefab.name != exhibitDescription.id)
        {
            // Try and convert our landmark group to its environment-based sibling,
            // if we used our own env kit (as mentioned above).

            LandmarkGroup sofaSetExhibit = Globals.simulator.world.GetLandmarkGroup(exhibitDescription.id);

            // If no world group matches the description id, the passed group is kept.
            if (sofaSetExhibit != null)
            {
                this.landmarkGroup = sofaSetExhibit;
            }
        }

        // The RTL flag must be set before the text so the layout uses the right direction.
        item.isRightToLeftText = Config.languageData.styleSheet.rtl;
        item.text = Config.languageData.styleSheet.WrapText(Localization.StyleType.PlaqueTitle, exhibitDescriptions.strings.Get(exhibitDescription.itemId));
        description.isRightToLeftText = Config.languageData.styleSheet.rtl;
        description.text = Config.languageData.styleSheet.WrapText(Localization.StyleType.Plaque, exhibitDescriptions.strings.Get(exhibitDescription.descriptionId));

        animator.SetBool("Visible", true);

        timeLastShown = Time.realtimeSinceStartup;

        // Entering ViewingCaption makes Update start polling input and makes Hide work.
        GameState.Set(GameState.ViewingCaption);

        Events.captionShown?.Invoke();

        return exhibitDescription;
    }

    /// <summary>
    /// This overload skips the viewing progress, the landmark group, the RTL flags and
    /// plaqueTransformer enabling.
    /// </summary>
    public void Show(Localization.ExhibitDescription exhibitDescription)
    {
        // If the caption is already up, a repeated show request hides it instead.

        if (GameState.Is(GameState.ViewingCaption))
        {
            if (Time.realtimeSinceStartup - timeLastShown > 1f)
            {
                // Weird way of handling "mobile tap causes activation/deactivation."
                // Basically this, alongside the update code, fixes the issue
                // where on mobile, the plaques would instantly disappear/reappear when you
                // tapped it once.

                Hide();
            }

            return;
        }

        // The null check comes after the toggle, so a null description can still hide an open
        // plaque.
        if (exhibitDescription == null)
        {
            return;
        }

        item.text = Config.languageData.styleSheet.WrapText(Localization.StyleType.PlaqueTitle, exhibitDescriptions.strings.Get(exhibitDescription.itemId));
        description.text = Config.languageData.styleSheet.WrapText(Localization.StyleType.Plaque, exhibitDescriptions.strings.Get(exhibitDescription.descriptionId));

        animator.SetBool("Visible", true);

        timeLastShown = Time.realtimeSinceStartup;

        GameState.Set(GameState.ViewingCaption);

        Events.captionShown?.Invoke();
    }

    /// <summary>
    /// Deactivates this plaque if active.
    /// </summary>
    public void Hide()
    {
        if (!GameState.Is(GameState.ViewingCaption))
        {
            return;
        }

        // Hide only changes state; the animator and events are handled in OnGameStateChanged, so
        // any route out of ViewingCaption closes the plaque visually.
        plaqueTransformer.enabled = false;

        GameState.Set(GameState.Gameplay);
    }

    private void OnGameStateChanged()
    {
        // This runs when the state leaves ViewingCaption, whoever changed it.
        if (GameState.Was(GameState.ViewingCaption))
        {
            animator.SetBool("Visible", false);

            Events.captionHidden?.Invoke();

            landmarkGroup = null;
        }
    }

    private void Update()
    {
        if (!GameState.Is(GameState.ViewingCaption))
        {
            return;
        }

        if (Globals.rewired.GetButton("Cancel") || Globals.rewired.GetButton("Submit") || Globals.rewired.GetButton("Menu"))
        {
            Hide();
        }

        // Bare input required for mobile.
        if (Input.GetMouseButtonUp(0))
        {
            Hide();
        }
    }
}
