using UnityEngine;

/// <summary>
/// Marks our persistent Apple-specific data.
/// </summary>
public class AppleGlobals : MonoBehaviour
{
   /// <summary>
   /// Empty until an AppleGlobals Awake runs. Every instance's Awake overwrites it.
   /// </summary>
   public static string deviceName = "";

   /// <summary>
   /// Awake.
   /// </summary>
   private void Awake()
   {
      // setup device name
      AppleGlobals.deviceName = AppleDeviceModel.GetModelNameFromModelId(SystemInfo.deviceModel);

      // Persists across scene loads. There is no duplicate check here.
      DontDestroyOnLoad(gameObject);
   }

   
}
