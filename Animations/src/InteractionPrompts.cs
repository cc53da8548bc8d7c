/*
 * Shows a pooled prompt at each landmark the player stands orthogonally next to, and hides it once
 * the player moves away. Each player move checks every landmark in every landmark group and calls
 * Show or Hide for it. Live prompts are kept in a dictionary keyed by landmark, so repeated Show
 * calls reuse the existing prompt and Hide can find it and return it to the pool. Leaving gameplay
 * hides and disposes every prompt, and entering gameplay runs the check straight away.
 */
using System.Collections.Generic;
using UnityEngine;

public class InteractionPrompts : MonoBehaviour
{
   
    [SerializeField] private Localization.ExhibitDescriptions exhibitDescriptions;
    [SerializeField] private InteractionPromptPool promptPool;
    [SerializeField] private Transform promptContainer;
    /// <summary>
    /// One pool instance per landmark that is showing a prompt; a landmark is a key exactly while
    /// its prompt is shown.
    /// </summary>
    private Dictionary<Landmark, GameObjectPool<InteractionPrompt>.Instance> promptsByLandmark;

    private void OnEnable()
    {
        promptsByLandmark = new Dictionary<Landmark, GameObjectPool<InteractionPrompt>.Instance>();

        Events.gameStateChanged += OnGameStateChanged;
        Events.playerMoved += AutoShowHidePrompts;
    }

    private void OnDisable()
    {
        promptPool.Clear();

        Events.gameStateChanged -= OnGameStateChanged;
        Events.playerMoved -= AutoShowHidePrompts;
    }

    private void OnGameStateChanged()
    {
        // The dictionary is cleared only after the loop, because removing entries while
        // enumerating its Values would throw.
        if (GameState.Was(GameState.Gameplay))
        {
            foreach (GameObjectPool<InteractionPrompt>.Instance promptInstance in promptsByLandmark.Values)
            {
                promptInstance.value.Hide();
                promptInstance.Dispose();
            }
            
            promptsByLandmark.Clear();
        }
            
        // Entering gameplay shows prompts at once instead of waiting for the player's next move.
        if (GameState.Is(GameState.Gameplay))
            AutoShowHidePrompts();
    }

    private void AutoShowHidePrompts()
    {
        foreach (LandmarkGroup landmarkGroup in Globals.simulator.world.GetLandmarkGroups())
        {
            foreach (Landmark landmark in landmarkGroup.landmarks)
            {
                // Each landmark is tested on its own, so the player can see several prompts at
                // once when touching several landmarks.
                if (landmark.bounds.IsOrthogonallyAdjacentTo(Globals.simulator.player.position))
                    Show(landmark);
                else
                    Hide(landmark);
            }
        }
    }

    public void Show(Landmark landmark)
    {
        // Show runs on every move while the player stays adjacent, so an existing prompt only has
        // its delay reset and is not created again.
        if (promptsByLandmark.ContainsKey(landmark))
        {
            ResetPromptDelay(landmark);
        }
        else
        {
            GameObjectPool<InteractionPrompt>.Instance promptInstance = promptPool.Auto();
            promptsByLandmark[landmark] = promptInstance;
        
            promptInstance.value.transform.SetParent(promptContainer);

            Boundsi bounds = landmark.bounds;
            // Cell bounds are widened by half a cell to reach world-space edges. For example, min
            // (2,0,3) and max (4,1,3) become (1.5,-0.5,2.5) and (4.5,1.5,3.5), which places the
            // prompt at (3,1.5,3.5).
            Vector3 max = bounds.max.ToVector3() + Vector3.one * 0.5f;
            Vector3 min = bounds.min.ToVector3() - Vector3.one * 0.5f;
            Vector3 cameraFacingEdgePosition = new Vector3((max.x + min.x) / 2f, max.y, max.z);

            // Fallback text, shown when no exhibit description exists for the landmark's group.
            string exhibitDescriptionText = "[Missing Exhibit]";
            Localization.ExhibitDescription exhibitDescription = exhibitDescriptions.GetExhibitDescriptionForLandmarkGroup(landmark.group);
            if (exhibitDescription != null)
                exhibitDescriptionText = exhibitDescriptions.strings.Get(exhibitDescription.itemId);
            
            promptInstance.value.Show(exhibitDescriptionText, cameraFacingEdgePosition);
        }
    }

    public void Hide(Landmark landmark)
    {
        if (promptsByLandmark.ContainsKey(landmark))
        {
            GameObjectPool<InteractionPrompt>.Instance promptInstance = promptsByLandmark[landmark];
            promptInstance.value.Hide();
            promptInstance.Dispose();
            
            promptsByLandmark.Remove(landmark);
        }
    }

    private void ResetPromptDelay(Landmark landmark)
    {
        promptsByLandmark[landmark].value.ResetDelay();
    }
}
