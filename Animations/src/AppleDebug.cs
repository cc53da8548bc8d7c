/*
 * Keeps one debug overlay alive across scene loads. LogText appends to the on-screen text at once,
 * while LogCloudData only buffers and Update copies that buffer to the same text at most once per
 * second; ShowError fills and shows a separate error panel.
 */
using UnityEngine;
using UnityEngine.UI;

public class AppleDebug : MonoBehaviour
{
   bool hasNewLogText;
   string debugLogText;
   private float coolDownTimer = 1f;

   public Text debugText;
   public static AppleDebug instance;
   public GameObject debugStuff;
   public GameObject errorPanel;
   public Text errorMessageText;
   public Text saveText;

   private void Awake()
   {
      // A later copy destroys its own GameObject, so the first instance stays the static instance.
      if (instance != null)
      {
         Debug.Log("Second AppleDebug Instance?");
         Destroy(gameObject);
      }
      else
      {
         debugStuff.SetActive(false);
         errorPanel.SetActive(false);

         instance = this;
         DontDestroyOnLoad(gameObject);
         debugLogText = "";
      }
   }

   /// <summary>
   /// Shows the buffered cloud log, at most once a second.
   /// </summary>
   private void Update()
   {
      // Unscaled time keeps the cooldown running when Time.timeScale is 0. The timer keeps falling
      // while idle, so after a quiet second the next buffered log shows on the following frame.
      coolDownTimer -= Time.unscaledDeltaTime;
      if (hasNewLogText && coolDownTimer <= 0f)
      {
         debugText.text = debugLogText;
         hasNewLogText = false;
         coolDownTimer = 1f;
      }
   }

   public void LogText( string log )
   {
      // Appends directly, but a later flush in Update replaces the whole text with the buffer, so
      // lines added here stay only until then.
      debugText.text = debugText.text + log + "\n";
   }

   public void DeleteiCloudData()
   {
   }

   public void ShowError( string message )
   {
      errorMessageText.text = message;
      errorPanel.SetActive( true );
   }

   /// <summary>
   /// Buffers into debugLogText, which Update shows. hasNewLogText marks that the buffer changed.
   /// </summary>
   public void LogCloudData( string log )
   {
      debugLogText = debugLogText + log + "\n";
      hasNewLogText = true;
   }
}
