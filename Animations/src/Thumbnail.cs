/*
 * Renders a camera into a fixed 663×375 render texture, reads it back into a reusable RGB24
 * texture, and JPEG-encodes it with the LightBuzz encoder. Capture writes the result to a file;
 * CaptureBytes returns it. Capture is throttled on real time, skipped in warp mode, and raises
 * Events.capturingThumbnail first, with isCapturingRightNow set for the duration. The textures,
 * pixel buffer, encoder and camera list are static and shared by every call, so captures are not
 * reentrant.
 */
using System.IO;
using UnityEngine;
using UnityEngine.Rendering;
using Voltage;
using LightBuzz.Jpeg;
using System;
using Unity.Collections;

public class Thumbnail
{
    // Tracks whether a capture is currently in progress.
    public static bool isCapturingRightNow = false;

    private static LightBuzz.Jpeg.JpegEncoder jpegEncoder = new LightBuzz.Jpeg.JpegEncoder(); 
    public static readonly Vector2Int Size = new Vector2Int(663, 375);

    public static int JPGQuality = 75;

    public const Format EncodingFormat = Format.JPG;

    private static byte[] textureDataBuffer;

    private static Texture2D texture;
    private static RenderTexture thumbnailTexture;

    private static float nextAllowedCaptureTime;

    private static Camera[] allCameras = null;

    public enum Format
    {
        JPG,
        PNG,
        EXR,
        TGA
    }

    public static void Capture(Camera camera, string path)
    {
        // Calls inside the throttle window return silently and write no file.
        if (Time.realtimeSinceStartup < nextAllowedCaptureTime)
        {
            return;
        }

        if (Globals.simulator.warpMode.enabled)
        {
            return;
        }

        // Capture at most 14/s
        nextAllowedCaptureTime = Time.realtimeSinceStartup + (1f / 14f);

        // Exceptions from CaptureOld2 are caught and logged, so a failed capture still reaches the
        // reset of this flag.
        isCapturingRightNow = true;
        // Events.capturingThumbnail must be invoked before the capture process begins
        Events.capturingThumbnail?.Invoke();
        // Capture
        try
        {
            CaptureOld2(camera, path);

        }
        catch (Exception e)
        {
            Debug.Log($"An error occurred while trying to save the thumbnail to {path}\nException: {e}");
        }


        isCapturingRightNow = false;
    }

    private static void SetCameraStates(bool state, Camera except)
    {

        if (allCameras == null || allCameras.Length == 0)
        {
            // The camera search runs only while the cached array is null or empty; cameras created
            // after it are not included.
            allCameras = UnityEngine.Object.FindObjectsOfType<Camera>();
        }

        foreach (Camera c in allCameras)
        {
            if (c != except)
                c.enabled = state;
        }
    }

    private static void EnsureTexturesExist()
    {
        // Both targets are rebuilt only when missing or the wrong size; since Size is fixed, later
        // calls reuse them.
        if (texture == null || texture.width != Size.x || texture.height != Size.y)
        {
            texture = new Texture2D(Size.x, Size.y, TextureFormat.RGB24, false);
        }

        if (thumbnailTexture == null || thumbnailTexture.width != Size.x || thumbnailTexture.height != Size.y)
        {
            // 24-bit depth buffer so the camera renders with depth testing.
            thumbnailTexture = new RenderTexture(Size.x, Size.y, 24);
        }
    }

    private static void CaptureOld2(Camera camera, string path)
    {
        EnsureTexturesExist();

        // The active render texture and camera target are saved so the finally block restores them
        // even when rendering, encoding or writing throws.
        RenderTexture previousActive = RenderTexture.active;
        RenderTexture previousTargetTexture = camera.targetTexture;

        // The finally block reverses these switches, which leaves the capture camera disabled
        // afterwards whatever its earlier state.
        GameplayCamera.MainCamera.enabled = false;
        camera.enabled = true;
        camera.targetTexture = thumbnailTexture;
        RenderTexture.active = thumbnailTexture;

        try
        {
            camera.Render();
            // ReadPixels copies from RenderTexture.active, which is why the thumbnail texture is
            // made active above.
            texture.ReadPixels(new Rect(0, 0, Size.x, Size.y), 0, 0);
            texture.Apply();

            // Writing the file inside the try means the camera state is restored only after the
            // bytes are on disk.
            SaveToFile(Encode(texture), path);
        }
        finally
        {
            GameplayCamera.MainCamera.enabled = true;
            camera.enabled = false;

            camera.targetTexture = previousTargetTexture;
            RenderTexture.active = previousActive;
        }
    }

    private static void CaptureNew(Camera camera, string path)
    {
        RenderTexture previousTargetTexture = camera.targetTexture;
        camera.targetTexture = null;

        SetCameraStates(false, camera);
        camera.gameObject.SetActive(true);

        camera.Render();
        // CaptureScreenshot saves the screen at its own resolution rather than at Size.
        ScreenCapture.CaptureScreenshot(path);

        SetCameraStates(true, camera);
        camera.gameObject.SetActive(false);
        camera.targetTexture = previousTargetTexture;
    }

    private static void CaptureNewWithSmallerSize(Camera camera, string path)
    {
        RenderTexture previousTargetTexture = camera.targetTexture;
        camera.targetTexture = null;

        SetCameraStates(false, camera);
        camera.gameObject.SetActive(true);

        camera.Render();
        Texture2D texture = ScreenCapture.CaptureScreenshotAsTexture();
        // The screenshot texture is resized to Size because Encode always passes Size as the image
        // dimensions.
        texture.Resize(Size.x, Size.y);
        SaveToFile(Encode(texture), path);

        SetCameraStates(true, camera);
        camera.gameObject.SetActive(false);
        camera.targetTexture = previousTargetTexture;
    }

    private static void CaptureOld(Camera camera, string path)
    {
        camera.Render();

        RenderTexture.active = camera.targetTexture;
        texture.ReadPixels(new Rect(0, 0, Size.x, Size.y), 0, 0);
        texture.Apply();

        SaveToFile(Encode(texture), path);
    }

    private static byte[] GetRawTextureData(Texture2D texture)
    {
        NativeArray<byte> data = texture.GetRawTextureData<byte>();

        // The buffer is reallocated only when the length changes; an RGB24 663×375 texture gives
        // 663 × 375 × 3 = 745,875 bytes. The returned array is shared and overwritten by the next
        // call.
        if (textureDataBuffer?.Length != data.Length)
        {
            textureDataBuffer = new byte[data.Length];
        }

        data.CopyTo(textureDataBuffer);
        return textureDataBuffer;
    }

    private static byte[] Encode(Texture2D texture)
    {
        // Recreation of the jpegEncoder seems to fix the "Jpeg encoding failed because quant table size is zero." problem
        jpegEncoder.Dispose();
        jpegEncoder = new LightBuzz.Jpeg.JpegEncoder();

        byte[] bytes;

        // Encode the raw texture data using the LightBuzz library.
        byte[] data = GetRawTextureData(texture);
        // BOTTOMUP matches Unity's bottom-first row order; chroma is subsampled 4:2:0 at the
        // current JPGQuality.
        bytes = jpegEncoder.Encode(data, Size.x, Size.y, JPGQuality, LightBuzz.Jpeg.PixelFormat.RGB, Flag.BOTTOMUP, Subsampling.Samp420);

        return bytes;
    }

    public static byte[] CaptureBytes(Camera camera)
    {
        // If the capture throws, this one-element array is returned instead of image data.
        byte[] bytes = new byte[] { 32 };

        try
        {
            bytes = CaptureOldBytes2(camera);
        }
        catch (Exception)
        {
            Debug.LogError($"Thumbnail CaptureBytes Error");
        }

        return bytes;
    }

    private static void SaveToFile(byte[] data, string path)
    {
        // Null or empty data is logged and no file is created or overwritten.
        if (data == null || data.Length == 0)
        {
            Debug.LogError($"Array named 'data' passed to Thumbnail.SaveToFile is empty or null! This is incorrect.");
            return;
        }

        try
        {
            File.WriteAllBytes(path, data);
            GC.SuppressFinalize(data);
        }
        catch (Exception e)
        {
            Debug.LogError($"Exception occured when trying to write thumbnail data to file.\n{e}");
        }
    }

    private static byte[] CaptureOldBytes(Camera camera)
    {
        camera.Render();
        Texture2D tex = new Texture2D(Size.x, Size.y);

        RenderTexture.active = camera.targetTexture;
        tex.ReadPixels(new Rect(0, 0, Size.x, Size.y), 0, 0);
        tex.Apply();

        return Encode(tex);
    }

    private static byte[] CaptureOldBytes2(Camera camera)
    {
        // Same render and readback sequence as CaptureOld2, but it returns the encoded bytes and
        // applies no throttle, event or capture flag.
        EnsureTexturesExist();

        RenderTexture previousActive = RenderTexture.active;
        RenderTexture previousTargetTexture = camera.targetTexture;

        GameplayCamera.MainCamera.enabled = false;
        camera.enabled = true;
        camera.targetTexture = thumbnailTexture;
        RenderTexture.active = thumbnailTexture;

        byte[] Encoded;
        try
        {
            camera.Render();
            texture.ReadPixels(new Rect(0, 0, Size.x, Size.y), 0, 0);
            texture.Apply();

            Encoded = Encode(texture);
        }
        finally
        {
            GameplayCamera.MainCamera.enabled = true;
            camera.enabled = false;

            camera.targetTexture = previousTargetTexture;
            RenderTexture.active = previousActive;
        }

        return Encoded;
    }
}
