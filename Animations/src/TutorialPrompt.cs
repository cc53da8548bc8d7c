/*
 * Shows or hides a tutorial prompt through its animator's Visible flag and enables the control
 * icon alongside it.
 */
using UnityEngine;
using UnityEngine.UI;

public class TutorialPrompt : MonoBehaviour
{
    [SerializeField]
    private Animator animator;

    [SerializeField] 
    private ControlActionImage controlActionImage;
    
    private bool _visible;

    public bool visible
    {
        get
        {
            return _visible;
        }
        set
        {
            // Assigning the current value again does nothing, so the animator is not retriggered.
            if (value == _visible)
                return;

            _visible = value;

            if (value)
            {
                // The object is activated only when showing; hiding leaves it active and only
                // clears the animator flag.
                gameObject.SetActive(true);
            }

            animator.SetBool(AKEY.Visible, value);
            
            if (controlActionImage != null)
                controlActionImage.enabled = value;
        }
    }
}
