/*
 * Fills the text fields of a save-slot summary from a ProfileData. It covers the last-played date,
 * time played, islands visited, exhibits discovered, friends made and up to two device names. With
 * useLabels, each value follows a localized label and ": ", and the value goes through the
 * right-to-left string fix. Without labels, the raw values are written and the last argument to
 * SetTextWrapped is true.
 */
using UnityEngine;
using System;
using Metrics;
using TMPro;
using Persistence;

public class SaveSlotDetails : MonoBehaviour
{
    public bool useLabels = true;
    public TextMeshProUGUI TMPLastPlayer;
    public TextMeshProUGUI TMPLastPlayed;
    public TextMeshProUGUI TMPTimePlayed;
    public TextMeshProUGUI TMPIslandsVisited;
    public TextMeshProUGUI TMPExhibitsDiscovered;
    public TextMeshProUGUI TMPFriendsMet;
    public TextMeshProUGUI TMPDeviceName;
    public TextMeshProUGUI TMPDeviceName2;

    void Start()
    {
    }

    void Update()
    {
    }

    public void FillWithSaveData(ProfileData profileData, bool showLastPlayedLabel = true, string deviceName = "")
    {
        // The object is hidden while the texts change and shown again at the end. When the
        // hierarchy is active, OnDisable and OnEnable on this object and its children therefore
        // run once, after every text is set.
        gameObject.SetActive(false);

        //show the label "Last Played" plus date if showLastPlayedLabel
        if (showLastPlayedLabel && useLabels)
        {
            TMPLastPlayed.SetTextWrapped(Localization.StyleType.Label, Globals.strings.Get(@"loadmenu_lastplayed", Config.language) + ": " + ArabicSupport.ArabicFixer.ReverseStringIfRTL(LoadMenu.GetFormattedDateString(profileData.date)), false);
        }
        else
        {
            TMPLastPlayed.SetTextWrapped(Localization.StyleType.Label, ArabicSupport.ArabicFixer.ReverseStringIfRTL(LoadMenu.GetFormattedDateString(profileData.date)), false);
        }

        //then time played
        TimeSpan ts = TimeSpan.FromSeconds(profileData.playtime);
        if (useLabels)
        {
            TMPTimePlayed.SetTextWrapped(Localization.StyleType.Label, Globals.strings.Get(@"loadmenu_timeplayed", Config.language) + ": " + ArabicSupport.ArabicFixer.ReverseStringIfRTL(ts.ToString((@"d\.hh\:mm\:ss"), Config.cultureInfo)), false);
            TMPIslandsVisited.SetTextWrapped(Localization.StyleType.Label,
                Globals.strings.Get(@"loadmenu_islandsvisited", Config.language) + ": " + ArabicSupport.ArabicFixer.ReverseStringIfRTL(Mathf.Max(1, profileData.islandsVisited).ToString()), false);
            TMPExhibitsDiscovered.SetTextWrapped(Localization.StyleType.Label,
                Globals.strings.Get(@"loadmenu_exhibitsdiscovered", Config.language) + ": " + ArabicSupport.ArabicFixer.ReverseStringIfRTL(profileData.exhibitsSeen.ToString()), false);
            TMPFriendsMet.SetTextWrapped(Localization.StyleType.Label, Globals.strings.Get(@"loadmenu_friendsmade", Config.language) + ": " + ArabicSupport.ArabicFixer.ReverseStringIfRTL(profileData.friendsMade.ToString()), false);
        }
        else
        {
            TMPTimePlayed.SetTextWrapped(Localization.StyleType.Label, ts.ToString((@"d\.hh\:mm\:ss"), Config.cultureInfo), true);
            TMPIslandsVisited.SetTextWrapped(Localization.StyleType.Label, Mathf.Max(1, profileData.islandsVisited).ToString(), true);
            TMPExhibitsDiscovered.SetTextWrapped(Localization.StyleType.Label, profileData.exhibitsSeen.ToString(),  true);
            TMPFriendsMet.SetTextWrapped(Localization.StyleType.Label, profileData.friendsMade.ToString(),  true);
        }

        // The friends line is hidden when friendsMade is zero or less, whichever text branch
        // filled it.
        if (profileData.friendsMade > 0)
        {
            TMPFriendsMet.gameObject.SetActive(true);
        }
        else
        {
            TMPFriendsMet.gameObject.SetActive(false);
        }

        if (TMPDeviceName != null)
        {
            // An empty or null deviceName hides the first device line, and the same rule applies
            // to the second line with lastUpdatedDevice.
            if (string.IsNullOrEmpty(deviceName))
            {
                //hide device name text
                TMPDeviceName.gameObject.SetActive(false);
            }
            else
            {
                TMPDeviceName.SetTextWrapped(Localization.StyleType.Label, deviceName, false);
                TMPDeviceName.gameObject.SetActive(true);
            }

            // The second device line is handled only when TMPDeviceName is assigned.
            if (TMPDeviceName2 != null)
            {
                if (string.IsNullOrEmpty(profileData.lastUpdatedDevice))
                {
                    //hide device name text
                    TMPDeviceName2.gameObject.SetActive(false);
                }
                else
                {
                    TMPDeviceName2.SetTextWrapped(Localization.StyleType.Label, profileData.lastUpdatedDevice, false);
                    TMPDeviceName2.gameObject.SetActive(true);
                }
            }
        }

        gameObject.SetActive(true);
    }
}
