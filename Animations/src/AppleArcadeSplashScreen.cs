/*
 * Once, at Awake, picks the configured sprite whose width-to-height ratio is closest to the
 * screen's and shows it in the Image. It also gives the AspectRatioFitter that sprite's ratio, so
 * the image keeps the sprite's shape; a null array leaves both untouched.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Handles the various Apple Arcade splash screen assets that may need to be used for small and large screens, widescreen and ultrawide screens, etc.
/// </summary>
public class AppleArcadeSplashScreen : MonoBehaviour
{
   [Serializable]
   private struct AspectRatioSprite
   {
      public float width;
      public float height;
      public Sprite sprite;
   }

   [SerializeField]
   private Image image;

   [SerializeField]
   private AspectRatioFitter aspectRatioFitter;

   [SerializeField]
   private AspectRatioSprite[] aspectRatioSprites;

   /// <summary>
   /// Unity Awake
   /// </summary>
   private void Awake()
   {
      // Find closest sprite based on aspect ratio. 
      float aspectRatio = ((float)Screen.width) / ((float)Screen.height);

      if(aspectRatioSprites != null)
      {
         AppleSplashScreenManager.SplashLog("Apple Arcade Splash Screen: Screen ratio: {0}x{1} ({2})", Screen.width, Screen.height, aspectRatio);

         Sprite bestSprite = null;
         float bestAspectRatio = 0.0f;
         float bestDelta = 0.0f;
         // Keeps the smallest absolute ratio difference, and because the test is strict a tie
         // keeps the earlier entry. Example: a 2388x1668 screen (1.43) against 4x3 (1.33, delta
         // 0.10) and 16x9 (1.78, delta 0.35) picks 4x3.
         for(int index = 0; index < aspectRatioSprites.Length; ++index)
         {
            AspectRatioSprite aspectRatioSprite = aspectRatioSprites[index];
            // A zero height divides by 0.01 instead, so an entry like 16x0 gives 1600 and almost
            // never wins.
            float aspectRatioSpriteAspectRatio = aspectRatioSprite.width / (aspectRatioSprite.height != 0f ? aspectRatioSprite.height : 0.01f);
            float aspectRatioDelta = Mathf.Abs(aspectRatioSpriteAspectRatio - aspectRatio);
            if(null == bestSprite || aspectRatioDelta < bestDelta)
            {
               AppleSplashScreenManager.SplashLog("Apple Arcade Splash Screen: Found Best fit ratio: {0}x{1} ({2})", aspectRatioSprite.width, aspectRatioSprite.height, aspectRatioSpriteAspectRatio);
               bestSprite = aspectRatioSprite.sprite;
               bestAspectRatio = aspectRatioSpriteAspectRatio;
               bestDelta = aspectRatioDelta;
            }
         }

         // With an empty array nothing is chosen, so the Image gets a null sprite and the fitter a
         // ratio of 0.
         image.sprite = bestSprite;
         aspectRatioFitter.aspectRatio = bestAspectRatio;
      }
   }
}
