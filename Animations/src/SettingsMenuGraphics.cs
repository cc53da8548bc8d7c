/*
 * Drives the graphics settings panel: display mode, fullscreen resolution, window size,
 * anti-aliasing, shadows and vsync. OnEnable reads the current Screen and QualitySettings state
 * into the widgets with SetValueWithoutNotify, so no handler fires, and then attaches listeners;
 * each handler applies its choice to the engine and, for the quality options, stores it in Config.
 * Only one of the resolution and window-size dropdowns is shown, matching the fullscreen state.
 * The toggle handler switches mode in a coroutine that waits for the switch to land before
 * applying the dropdown's size. FillResolutionDropdown builds both lists from Screen.resolutions
 * on Start and after each switch to windowed mode.
 */
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

public class SettingsMenuGraphics : MonoBehaviour
{
    public Toggle windowModeToggle;
    public TMPDropDownWithLabelHighlight resolutionDropDown;
    public TMPDropDownWithLabelHighlight windowSizeDropDown;
    public TMPDropDownWithLabelHighlight antiAliasDropDown;
    public TMPDropDownWithLabelHighlight shadowDropDown;
    public TMPDropDownWithLabelHighlight vSyncDropDown;
    /// <summary>
    /// Parallel to the resolution dropdown's options; a dropdown index is an index into this list,
    /// and the next list does the same for window sizes.
    /// </summary>
    private List<Resolution> availableResolutions = new List<Resolution>();
    private List<Resolution> availableWindowSizes = new List<Resolution>();
    /// <summary>
    /// Scratch buffer for trimming resolution text, reused across calls.
    /// </summary>
    private StringBuilder resStringBuilder = new StringBuilder(20);
    /// <summary>
    /// Only these two shadow settings are offered: dropdown index 0 is Disable and 1 is All.
    /// </summary>
    private ShadowQuality[] availableShadowQualities = { ShadowQuality.Disable, ShadowQuality.All };

    private void Start()
    {
        FillResolutionDropdown();
    }

    private void Update()
    {
    }

    private void OnEnable()
    {
        resolutionDropDown.onValueChanged.AddListener(OnResolutionDropDownChange);
        windowSizeDropDown.onValueChanged.AddListener(OnWindowSizeDropDownChange);
        // The toggle means windowed, so it holds the inverse of Screen.fullScreen; it is set
        // before its listener is attached.
        windowModeToggle.isOn = !Screen.fullScreen;
        windowModeToggle.onValueChanged.AddListener(OnWindowModeChanged);
        UpdateButtonNavigationBasedOnFullscreen(Screen.fullScreen);
        antiAliasDropDown.SetValueWithoutNotify(AntiAliasToIndex());
        antiAliasDropDown.onValueChanged.AddListener(OnAntiAliasChanged);
        // IndexOf gives -1 for a shadow setting outside the list, such as hard shadows only, and
        // the clamp turns that into index 0.
        shadowDropDown.SetValueWithoutNotify(Mathf.Clamp(System.Array.IndexOf(availableShadowQualities, QualitySettings.shadows),
            0, availableShadowQualities.Length - 1));
        shadowDropDown.onValueChanged.AddListener(OnShadowChanged);
        // The dropdown index is the vsync count itself, so option N stands for vSyncCount N.
        vSyncDropDown.SetValueWithoutNotify(QualitySettings.vSyncCount);
        vSyncDropDown.onValueChanged.AddListener(OnVSyncChanged);
    }

    private void OnDisable()
    {
        resolutionDropDown.onValueChanged.RemoveListener(OnResolutionDropDownChange);
        windowSizeDropDown.onValueChanged.RemoveListener(OnWindowSizeDropDownChange);
        windowModeToggle.onValueChanged.RemoveListener(OnWindowModeChanged);
        antiAliasDropDown.onValueChanged.RemoveListener(OnAntiAliasChanged);
        shadowDropDown.onValueChanged.RemoveListener(OnShadowChanged);
        vSyncDropDown.onValueChanged.RemoveListener(OnVSyncChanged);
    }

    private void OnVSyncChanged(int vSyncCount)
    {
        QualitySettings.vSyncCount = vSyncCount;
        Config.graphicQVSync = vSyncCount;
    }

    private int AntiAliasToIndex()
    {
        // Buckets the sample count: below 2 is index 0, 2 to 3 is 1, 4 to 7 is 2, 8 or more is 3;
        // IndexToAntiAlias maps 1, 2 and 3 back to 2, 4 and 8 and anything else to 0.
        if (QualitySettings.antiAliasing < 2) return 0;
        if (QualitySettings.antiAliasing < 4) return 1;
        if (QualitySettings.antiAliasing < 8) return 2;
        return 3;
    }

    private int IndexToAntiAlias(int index)
    {
        switch (index)
        {
            case 1:
                return 2;
            case 2:
                return 4;
            case 3:
                return 8;
        }
        return 0;
    }

    private void OnShadowChanged(int index)
    {
        QualitySettings.shadows = availableShadowQualities[index];
        Config.graphicQShadow = (int)availableShadowQualities[index];
    }

    private void OnAntiAliasChanged(int index)
    {
        int correctedAA = IndexToAntiAlias(index);
        QualitySettings.antiAliasing = correctedAA;
        Config.graphicQAA = correctedAA;
    }

    private void OnWindowModeChanged(bool windowed)
    {
        Globals.sounds.forwardSelect.Play();
        if (windowed)
        {
            StartCoroutine(SwapToWindowedAndChangeSize());
        }
        else
        {
            StartCoroutine(SwapToFullScreenAndChangeResolution());
        }
    }

    private void OnResolutionDropDownChange(int dropIndex)
    {
        // Fullscreen sizes apply only in fullscreen; a choice made while windowed is applied when
        // SwapToFullScreenAndChangeResolution finishes.
        if (Screen.fullScreen)
        {
            Resolution resolution = availableResolutions[dropIndex];
            Debug.Log("Setting resolution to " + resolution);
            Screen.SetResolution(resolution.width, resolution.height, true, resolution.refreshRate);
            Config.userChangedRes = true;
        }
    }

    private void OnWindowSizeDropDownChange(int dropIndex)
    {
        // Likewise applies only in windowed mode.
        if (!Screen.fullScreen)
        {
            Resolution resolution = availableWindowSizes[dropIndex];
            Screen.SetResolution(resolution.width, resolution.height, false);
        }
    }

    private IEnumerator SwapToFullScreenAndChangeResolution()
    {
        // The flag is raised again after every yielded frame while the mode changes.
        ScreenInput.ignoreNextMouseMove = true;
        Screen.fullScreen = true;
        UpdateButtonNavigationBasedOnFullscreen(true);
        yield return null;
        ScreenInput.ignoreNextMouseMove = true;
        // Screen.fullScreen can keep its old value for some frames, so this waits until it reads
        // true, then one more frame before applying the chosen resolution.
        while (!Screen.fullScreen)
        {
            yield return null;
            ScreenInput.ignoreNextMouseMove = true;
        }

        yield return null;
        ScreenInput.ignoreNextMouseMove = true;
        OnResolutionDropDownChange(resolutionDropDown.value);
    }

    private IEnumerator SwapToWindowedAndChangeSize()
    {
        ScreenInput.ignoreNextMouseMove = true;
        Screen.fullScreen = false;
        UpdateButtonNavigationBasedOnFullscreen(false);
        yield return null;
        ScreenInput.ignoreNextMouseMove = true;
        while (Screen.fullScreen)
        {
            yield return null;
            ScreenInput.ignoreNextMouseMove = true;
        }

        yield return null;
        ScreenInput.ignoreNextMouseMove = true;
        // Refilled before applying the size, because the selected window size is found by
        // comparing against Screen.width and Screen.height, which the switch changes.
        FillResolutionDropdown();
        OnWindowSizeDropDownChange(windowSizeDropDown.value);
    }

    private void UpdateButtonNavigationBasedOnFullscreen(bool fullscreen)
    {
        // Both dropdowns sit in the same slot, and resolutionDropDown's own up/down links name the
        // neighbours, which are repointed at whichever dropdown is now visible. Navigation is a
        // struct, so copies are edited and assigned back.
        Navigation a = resolutionDropDown.navigation;
        Navigation selectOnUp = a.selectOnUp.navigation;
        Navigation selectOnDown = a.selectOnDown.navigation;
        if (fullscreen)
        {
            resolutionDropDown.transform.parent.gameObject.SetActive(true);
            windowSizeDropDown.transform.parent.gameObject.SetActive(false);
            selectOnUp.selectOnDown = resolutionDropDown;
            selectOnDown.selectOnUp = resolutionDropDown;
        }
        else
        {
            resolutionDropDown.transform.parent.gameObject.SetActive(false);
            windowSizeDropDown.transform.parent.gameObject.SetActive(true);
            selectOnUp.selectOnDown = windowSizeDropDown;
            selectOnDown.selectOnUp = windowSizeDropDown;
        }
        a.selectOnUp.navigation = selectOnUp;
        a.selectOnDown.navigation = selectOnDown;
    }

    private void FillResolutionDropdown()
    {
        resolutionDropDown.ClearOptions();
        windowSizeDropDown.ClearOptions();
        List<string> resolutionOptions = new List<string>();
        List<string> windowSizeOptions = new List<string>();
        int currentResIndex = 0;
        int currentWindowSizeIndex = 0;
        availableResolutions.Clear();
        availableWindowSizes.Clear();
        for (int i = 0; i < Screen.resolutions.Length; i++) {
            Resolution currentRes = Screen.resolutions[i];
            // Modes of 640 wide or 480 high or less are left out of both lists.
            if (currentRes.width > 640 && currentRes.height > 480)
            {
                // Selects the mode equal to the current display mode; if none matches, index 0
                // stays selected.
                if (currentRes.Equals(Screen.currentResolution))
                {
                    currentResIndex = availableResolutions.Count;
                    Debug.Log(currentRes + " is current " + currentResIndex);
                }
                availableResolutions.Add(currentRes);
                resolutionOptions.Add(currentRes.ToString());

                // Window sizes are limited to modes no larger than the current display resolution.
                if (currentRes.width <= Screen.currentResolution.width &&
                    currentRes.height <= Screen.currentResolution.height)
                {
                    resStringBuilder.Clear();
                    resStringBuilder.Append(currentRes.ToString());
                    // Resolution text reads width x height @ refresh rate; cutting at '@' drops
                    // the rate, so modes differing only in refresh rate give one window-size
                    // entry.
                    for (int j = 0; j < resStringBuilder.Length; j++)
                    {
                        if (resStringBuilder[j] == '@')
                        {
                            resStringBuilder.Length = j;
                            break;
                        }
                    }
                    if (!windowSizeOptions.Contains(resStringBuilder.ToString()))
                    {
                        // Compared with the current window size, not the display mode.
                        if (currentRes.width == Screen.width && currentRes.height == Screen.height)
                        {
                            currentWindowSizeIndex = availableWindowSizes.Count;
                        }
                        availableWindowSizes.Add(currentRes);
                        windowSizeOptions.Add(resStringBuilder.ToString());
                        // A mode within 60 px of the display height also gets a copy 50 px
                        // shorter, inserted just before it: on a 1920 x 1080 display, 1920 x 1080
                        // qualifies (1020 <= 1080) and adds 1920 x 1030 ahead of it. currentRes is
                        // a struct copy, so Screen.resolutions is unchanged.
                        if (Screen.currentResolution.height - 60 <= currentRes.height)
                        {
                            currentRes.height -= 50;
                            resStringBuilder.Clear();
                            resStringBuilder.Append(currentRes.ToString());
                            for (int j = 0; j < resStringBuilder.Length; j++)
                            {
                                if (resStringBuilder[j] == '@')
                                {
                                    resStringBuilder.Length = j;
                                    break;
                                }
                            }
                            // A window matching the shorter size selects it at Count - 1, its
                            // index after the insert; otherwise a selection on the full-size entry
                            // moves up one because the insert shifts it.
                            if (currentRes.width == Screen.width && currentRes.height == Screen.height)
                            {
                                currentWindowSizeIndex = availableWindowSizes.Count - 1;
                            }
                            else if (currentWindowSizeIndex == availableWindowSizes.Count - 1)
                            {
                                currentWindowSizeIndex++;
                            }
                            availableWindowSizes.Insert(availableWindowSizes.Count - 1, currentRes);
                            windowSizeOptions.Insert(windowSizeOptions.Count - 1, resStringBuilder.ToString());
                        }
                    }
                }
            }
        }
        resolutionDropDown.AddOptions(resolutionOptions);
        // Set without notify so filling the lists never applies a resolution.
        resolutionDropDown.SetValueWithoutNotify(currentResIndex);
        windowSizeDropDown.AddOptions(windowSizeOptions);
        windowSizeDropDown.SetValueWithoutNotify(currentWindowSizeIndex);
    }
}
