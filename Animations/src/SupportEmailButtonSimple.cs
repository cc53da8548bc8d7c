/*
 * Instead of uploading anything, opens the user's mail client with a prefilled support message.
 * The body holds the island id, the playtime (or a note that no profile is active), the build
 * version with commit text, and the folders where save and log files can be found. The user zips
 * and attaches those files by hand.
 */
using System;
using Rewired;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using TMPro;
using Debug = UnityEngine.Debug;
using File = System.IO.File;
using TimeSpan = System.TimeSpan;

public class SupportEmailButtonSimple : MonoBehaviour
{
    private Button button;
    public string toEmail = "support@game-support.example";

    void Start()
    {
        button = GetComponent<Button>();
        if (button)
        {
            button.onClick.AddListener(StartSubmit);
        }
    }
    
    public void StartSubmit()
    {
        // Header values are joined with " - " on one line; line breaks come only after the
        // version.
        string appendErrorsToSting = $"Current island uid = {Globals.simulator.island.id.uid} - ";
        if (Globals.simulator.progress.IsAnActiveProfileSet())
        {
            // Playtime is read as seconds. Example: 93784 seconds formats as "1d.02h:03m:04s".
            TimeSpan t = TimeSpan.FromSeconds(Globals.simulator.progress.profile.playtime);
            appendErrorsToSting += $"Current playtime in active profile = {t.ToString(@"d\d\.hh\h\:mm\m\:ss\s")} - ";
        }
        else
        {
            appendErrorsToSting += "No active profile is set" + " - ";

        }

        // A failure loading CommitDetails is swallowed, and the version line is then left out.
        try
        {
            TextAsset commitMessageObj = Resources.Load<TextAsset>("CommitDetails");
            string commitMessageString = "";
            if (commitMessageObj != null)
            {
                commitMessageString = commitMessageObj.text;
            }
            appendErrorsToSting += "Application version = " + Application.version + " - " + commitMessageString + " \n";
        }
        catch (Exception)
        {
        }

        appendErrorsToSting += $"Please zip and attach relevant files from the folders below \n";

        appendErrorsToSting += "Save files can be found here :\n" + Persistence.PersistenceMapper.SaveDirectory() + "\n";

        // The log path is listed only where the platform writes a player log.
        if (!String.IsNullOrEmpty(Application.consoleLogPath))
        {
            appendErrorsToSting +=  $"Player logs can be found here:\n{Application.consoleLogPath} & Player-prev.log \n";
        }

        appendErrorsToSting += "\n";
        appendErrorsToSting += "----- Add your message below -------";

        // The body is URL-escaped so line breaks and symbols survive inside the mailto link; the
        // subject is written with "+" in place of spaces.
        Application.OpenURL("mailto:" + toEmail + "?subject=A+Monsters+Expedition+support&body=" + UnityWebRequest.EscapeURL(appendErrorsToSting));
    }
}
