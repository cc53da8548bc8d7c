/*
 * Shows a save screenshot as an Image sprite. It can load from a local JPEG file, or from byte
 * arrays handed to the cloud callbacks. File loads go through LoadImageFromPath, which skips a
 * path that is already shown and replaces the sprite and texture it created before. The cloud
 * callbacks only store the bytes and set flags, and Update applies them on its next frame and then
 * hides the spinner. If neither source has data, the sprite returns to the one set at Start.
 */
using LightBuzz.Jpeg;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using static UnityEngine.UI.CanvasScaler;

public class ScreenshotThumbImage : Image
{
    string currentImagePath = "N";
    Sprite blurredPlaceholder;
    UnityWebRequest uwr;
    Sprite loadingSprite;
    Sprite loadedFileSprite;
    public RectTransform loadingSpinner;
    float loadSpinnerSpeed = 90f;
    protected override void OnDisable()
    {
        base.OnDisable();
        uwr = null;
    }
    protected override void OnDestroy()
    {
        base.OnDestroy();
        if (loadedFileSprite != null)
        {
            // Only the sprite and texture made by LoadFromFileCoroutine are freed here.
            Destroy(loadedFileSprite.texture);
            Destroy(loadedFileSprite);
        }
    }
    protected override void Start()
    {
        base.Start();
        blurredPlaceholder = sprite;
    }

    void Update()
    {
        if (loadingSpinner != null && loadingSpinner.gameObject.activeSelf)
        {
            // The spinner turns 90 degrees per second of unscaled time, so it keeps turning when
            // Time.timeScale is 0.
            loadingSpinner.localEulerAngles = loadingSpinner.localEulerAngles + Vector3.forward * loadSpinnerSpeed * Time.unscaledDeltaTime;
        }
        if (gotThreadData)
        {
            ProcessThreadData(threadCloudData, threadLocalData);
            gotThreadData = false;
            loadingSpinner?.gameObject.SetActive(false);
        }
    }

    public void LoadImageFromPath(string imagePath, bool forceReload = false)
    {
        if (imagePath == currentImagePath && !forceReload)
        {
            return;
        }
        currentImagePath = imagePath;
        // The sprite shown on the first load request is kept as the one used again for an empty
        // path.
        if (loadingSprite == null)
        {
            loadingSprite = sprite;
        }
        if (string.IsNullOrEmpty(imagePath))
        {
            sprite = loadingSprite;
            return;
        }
        StartCoroutine(LoadFromFileCoroutine(imagePath));
    }

    public void LoadImageBySlotId(uint slotId, int archiveIndex, bool forceReload = false, bool forceLocal = false)
    {
        // A slot ID of 0 leaves the image unchanged.
        if (slotId == 0)
        {
            return;
        }
        loadingSpinner?.gameObject.SetActive(false);
        string path = "";
        if (archiveIndex != -1)
        {
            // The path is the save directory, then the slot ID, then save.jpg, or save_N.jpg for
            // archive N. For example, slot 7 with archive 2 gives <save dir>7/save_2.jpg.
            path = Persistence.PersistenceMapper.SaveDirectory() + slotId + "/save_" + archiveIndex + ".jpg";
        }
        else
        {
            path = Persistence.PersistenceMapper.SaveDirectory() + slotId + "/save.jpg";
        }

        // When the file does not exist, the current sprite stays as it is.
        if (System.IO.File.Exists(path))
        {
            UnityEngine.Debug.Log("LOAD FROM " + path);
            LoadImageFromPath(path, forceReload);
        }
    }

    void LoadFromCloudRoutine(string key, bool forceLocal)
    {
        UnityEngine.Debug.Log("Thumbnail Cloud Load " + key + " forceLocal=" + forceLocal);
        cloudKey = key;
        // Start time in ticks, used by ProcessThreadData to measure how long the cloud load took.
        cloudStartTime = DateTime.UtcNow.Ticks;
    }

    string cloudKey;
    long cloudStartTime;

    public void CloudLoadCallbackForceLocal(byte[] cloudData, byte[] localData)
    {
        threadCloudData = cloudData;
        threadLocalData = localData;
        gotThreadLocal = true;
        gotThreadData = true;
    }

    public void CloudLoadCallbackNotForced(byte[] cloudData, byte[] localData)
    {
        threadCloudData = cloudData;
        threadLocalData = localData;
        gotThreadLocal = false;
        gotThreadData = true;
    }

    bool gotThreadData = false;
    bool gotThreadLocal = false;
    byte[] threadCloudData;
    byte[] threadLocalData;

    public void ProcessThreadData(byte[] cloudData, byte[] localData)
    {
        // Ticks are 100 ns units, so dividing by 10,000,000 gives seconds.
        float timeCloudLoad = (DateTime.UtcNow.Ticks - cloudStartTime) / 10000000f;
        Texture2D texture2D = new Texture2D(2, 2);
        // Local bytes are used when the forced-local callback supplied them, or when cloud bytes
        // are missing, and cloud bytes are used in all other cases. For example, a non-forced call
        // with both arrays uses the cloud image.
        if ((gotThreadLocal && localData != null) || cloudData == null)
        {
            ImageConversion.LoadImage(texture2D, localData);
        }
        else
        {
            ImageConversion.LoadImage(texture2D, cloudData);
        }

        if (localData == null && cloudData == null)
        {
            sprite = blurredPlaceholder;
        }
        else
        {
            // The sprite covers the whole decoded texture, with a centred pivot and 100 pixels per
            // unit.
            sprite = Sprite.Create(texture2D, new Rect(0, 0, texture2D.width, texture2D.height), new Vector2(0.5f, 0.5f), 100f);
        }
    }

    IEnumerator LoadFromFileCoroutine(string imagePath)
    {
        if (System.IO.File.Exists(imagePath))
        {
            // The file is read and decoded at once, before the coroutine yields. LoadImage resizes
            // the 2x2 placeholder texture to the image's real size.
            byte[] potentialJPG = System.IO.File.ReadAllBytes(imagePath);
            Texture2D texFromJPG = new Texture2D(2, 2);
            ImageConversion.LoadImage(texFromJPG, potentialJPG);

            // The previous file sprite and its texture are destroyed before the new one replaces
            // it, so repeated loads do not pile up.
            if (loadedFileSprite != null)
            {
                Destroy(loadedFileSprite.texture);
                Destroy(loadedFileSprite);
            }
            loadedFileSprite = Sprite.Create(texFromJPG, new Rect(0, 0, texFromJPG.width, texFromJPG.height), new Vector2(0.5f, 0.5f), 100f);
            sprite = loadedFileSprite;
        }
        yield return null;
    }
}
