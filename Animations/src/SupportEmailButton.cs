/*
 * Builds a support request from the form fields and posts it as a multipart form to urlToSendTo,
 * then shows the server's reply in a HUD alert. The request also carries diagnostics: island id,
 * profile playtime, build version with commit text, and optional save, config, log and thumbnail
 * files. Enabling the component hides the activateTheseOnDone objects and turns off the HUD back
 * button; OnDisable and Cancel show those objects again. Update moves focus between fields with
 * Tab, Shift+Tab or joystick vertical input. The submitting flag blocks a second submit while a
 * request is in flight, and name and email are kept in PlayerPrefs between sessions.
 */
using System;
using System.Collections;
using Rewired;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using TMPro;
using Debug = UnityEngine.Debug;
using File = System.IO.File;

public class SupportEmailButton : MonoBehaviour
{
    /// <summary>
    /// Looked up on the same GameObject in Start; if there is no Button, nothing wires StartSubmit,
    /// and it can only be reached through its public method.
    /// </summary>
    private Button button;
    public GameObject startSelection;
    /// <summary>
    /// The server's text reply is treated either as an error or as a string key looked up in
    /// Globals.strings.
    /// </summary>
    public string urlToSendTo = "https://support-host.example/stuff/amesupport2.php";
    public TMP_InputField nameField;
    public TMP_InputField emailField;
    public TMP_InputField descriptionField;
    public Toggle attachSaveField;
    public Toggle attachLogField;
    public Toggle attachErrorField;
    public GameObject deactivateThisOnDone;
    public GameObject[] activateTheseOnDone;
    string errorLogs = "";
    public GameObject sendingOverlay;
    /// <summary>
    /// Set just before the form is built and cleared after the request finishes; there is no yield
    /// between the check in Submit and the assignment, so two clicks in one frame still send only
    /// once.
    /// </summary>
    bool submitting;

    void Start()
    {
        button = GetComponent<Button>();
        if (button)
        {
            button.onClick.AddListener(StartSubmit);
        }

        // Both log toggles share one handler, and it alerts only when a toggle is switched on, not
        // when it is switched off.
        attachLogField.onValueChanged.AddListener(ShowPrivacyWarning);
        attachErrorField.onValueChanged.AddListener(ShowPrivacyWarning);

        StartCoroutine(WaitABitAndSetTheTextBecauseTMPReasons());
    }

    IEnumerator WaitABitAndSetTheTextBecauseTMPReasons()
    {
        // Two frame yields delay the fill until the input fields have been through two frames.
        yield return null;
        yield return null;
        // Stored values are trimmed of CR/LF, and an empty string is used when nothing was saved;
        // SetTextWithoutNotify keeps field change listeners from firing.
        nameField.SetTextWithoutNotify(PlayerPrefs.GetString("userName", "").Trim(new char[] {'\r', '\n'}));
        emailField.SetTextWithoutNotify(PlayerPrefs.GetString("userEmail", "").Trim(new char[] { '\r', '\n' }));
    }

    void ShowPrivacyWarning(bool show)
    {
        if (show)
        {
            Globals.simulator.hud.ShowAlert("Player logs contain file paths and other system data.", null);
        }
    }
    private void OnDisable()
    {
        // Hides the form container only if it is still active, then restores everything OnEnable
        // hid.
        if (deactivateThisOnDone.activeSelf)
        {
            deactivateThisOnDone.SetActive(false);
        }

        for (int i = 0; i < activateTheseOnDone.Length; i++)
        {
            activateTheseOnDone[i].SetActive(true);
        }

        var hud = Globals.simulator.hud;
        if (hud.currentMenu == HUD.MenuType.Settings)
        {
            // The back button is turned back on only when the HUD is still on the Settings menu.
            hud.ForceBackButtonState(true);
        }
    }
    private void OnEnable()
    {
        // These objects stay hidden while the form is shown; OnDisable and Cancel reactivate them.
        for (int i = 0; i < activateTheseOnDone.Length; i++)
        {
            activateTheseOnDone[i].SetActive(false);
        }

        Globals.simulator.hud.ForceBackButtonState(false);
        // Only under key navigation does startSelection get focus, so pointer users start with
        // nothing selected.
        if (HUD.AllowKeyNavigation)
        {
            EventSystem.current.SetSelectedGameObject(startSelection);
            EventSystem.current.firstSelectedGameObject = startSelection;
        }
        // The overlay starts hidden each time the form opens.
        sendingOverlay.SetActive(false);
    }

    public void Update()
    {
        bool rewiredDown = false, rewiredUp = false;
        bool didSomethingSelectedExist = EventSystem.current.currentSelectedGameObject != null;
        // Joystick vertical input is read here only when the last active controller is a joystick
        // and the focused object has a TMP_InputField.
        if (ReInput.controllers.GetLastActiveControllerType() == ControllerType.Joystick &&
            didSomethingSelectedExist && 
            EventSystem.current.currentSelectedGameObject.GetComponent<TMP_InputField>() != null)
        {
            // The positive direction of Move_Vertical counts as a backward step, the same as
            // Shift+Tab, and the negative direction as a forward step, the same as Tab.
            rewiredDown = Globals.rewired.GetButtonDown(RewiredConsts.Action.Move_Vertical);
            rewiredUp = Globals.rewired.GetNegativeButtonDown(RewiredConsts.Action.Move_Vertical);
        }
        if (((rewiredUp || rewiredDown || Input.GetKeyDown(KeyCode.Tab))) && didSomethingSelectedExist)
        {
            var currentSelectedGO = EventSystem.current.currentSelectedGameObject.GetComponent<Selectable>();

            Selectable newSelectedGO = null;
            // Backward step: the explicit left neighbour is tried first. Up is used instead when
            // there is no left neighbour or when it lies outside this object's great-grandparent
            // (transform.parent.parent.parent), which keeps focus inside that subtree.
            if (Input.GetKey(KeyCode.LeftShift) || rewiredDown)
            {
                newSelectedGO = currentSelectedGO.FindSelectableOnLeft();
                if (newSelectedGO == null || !newSelectedGO.transform.IsChildOf(transform.parent.parent.parent))
                {
                    newSelectedGO = currentSelectedGO.FindSelectableOnUp();
                }
            }
            else
            {
                // Forward step: the right neighbour is used unless it is missing or inactive in
                // the hierarchy; in that case the down neighbour is used.
                newSelectedGO = currentSelectedGO.FindSelectableOnRight();
                if (newSelectedGO == null || !newSelectedGO.gameObject.activeInHierarchy)
                {
                    newSelectedGO = currentSelectedGO.FindSelectableOnDown();
                }
            }
            // If the fallback neighbour is also missing or inactive, focus stays where it is.
            if (newSelectedGO != null && newSelectedGO.gameObject.activeInHierarchy)
            {

                //unity should really handle this
                var inputField = newSelectedGO.GetComponent<InputField>();
                if (inputField != null)
                {
                    // A synthetic pointer click with no event system puts a legacy UI InputField
                    // into edit mode before it is selected; TMP_InputField targets are only
                    // selected.
                    inputField.OnPointerClick(new PointerEventData(null));
                }
                EventSystem.current.SetSelectedGameObject(newSelectedGO.gameObject);
            }
        }
    }
    
    public void StartSubmit()
    {
        StartCoroutine(Submit());
    }

    /// <summary>
    /// Passed as the callback of the success alert, so dismissing that alert leaves the form.
    /// </summary>
    public void Cancel()
    {
        for (int i = 0; i < activateTheseOnDone.Length; i++)
        {
            activateTheseOnDone[i].SetActive(true);
        }

        deactivateThisOnDone.SetActive(false);
    }

    IEnumerator Submit()
    {
        if (submitting)
        {
            yield break;
        }
        // Diagnostic lines are separated by "\n\r". The island id and playtime are read without
        // checking for an active profile.
        string appendErrorsToSting = $"Current island uid = {Globals.simulator.island.id.uid} \n\r";
        appendErrorsToSting += $"Current playtime in active profile = {Globals.simulator.progress.profile.playtime} \n\r";

        // Any exception while loading CommitDetails is swallowed, so the version line is dropped
        // and the submission carries on.
        try
        {
            TextAsset commitMessageObj = Resources.Load<TextAsset>("CommitDetails");
            string commitMessageString = "";
            if (commitMessageObj != null)
            {
                commitMessageString = commitMessageObj.text;
            }
            // No newline follows this line, so the user's description (appended last) runs
            // straight after the commit text unless that text ends with a line break.
            appendErrorsToSting += "Application version = " + Application.version + " - " + commitMessageString;
        }
        catch (Exception)
        {
        }

        // Name and email are saved before sending, so they are kept even if the request fails.
        PlayerPrefs.SetString("userName", nameField.text);
        PlayerPrefs.SetString("userEmail", emailField.text);
      
        submitting = true;
        WWWForm form = new WWWForm();

        string path;
        if (attachSaveField.isOn)
        {
            // With the save toggle on, three files are attached under separate form fields: the
            // active slot's save, and the shared metadata and config.
            path = Persistence.PersistenceMapper.SaveDirectory() + Globals.simulator.progress.profile.slotUniqueID + "/" + "save";
            AddFileToForm(ref form, path, "save.json", "savedata", ref appendErrorsToSting);
            path = Persistence.PersistenceMapper.SaveDirectory() + "metadata";
            AddFileToForm(ref form, path, "metadata.json", "archive", ref appendErrorsToSting);
            path = Persistence.PersistenceMapper.SaveDirectory() + "config";
            AddFileToForm(ref form, path, "config.json", "config", ref appendErrorsToSting);
        }

        // The thumbnail is always attempted, whatever the toggles say; if it is missing, only a
        // "File not found" note goes into the description.
        path = Persistence.PersistenceMapper.SaveDirectory() + Globals.simulator.progress.profile.slotUniqueID + "/" + "save.jpg";
        AddFileToForm(ref form, path, "save.jpg", "thumbnail", ref appendErrorsToSting);

        if (attachLogField.isOn)
        {
            // Application.consoleLogPath is empty on platforms that write no player log; in that
            // case a note replaces the attachment.
            if (string.IsNullOrEmpty(Application.consoleLogPath))
            {
                appendErrorsToSting += $"Platform doesn't support logfiles \n\r";
                
            } else
            {
                path = Application.consoleLogPath;
                AddFileToForm(ref form, path, "Player.log", "playerlog", ref appendErrorsToSting);
                // The previous log path is built by textual replacement, e.g. ".../Player.log"
                // becomes ".../Player-prev.log". It is attached only if it exists, so a missing
                // previous log adds no "not found" note.
                if (path.Contains(".log"))
                {
                    path = path.Replace(".log", "-prev.log");
                    if (File.Exists(path))
                    {
                        AddFileToForm(ref form, path, "Player-prev.log", "playerlogprev", ref appendErrorsToSting);
                    }
                }
            }


            // The fog error log goes with the log toggle even when the platform has no console
            // log.
            path = Persistence.PersistenceMapper.SaveDirectory() + "fogErrorLog";
            if (File.Exists(path))
            {
                AddFileToForm(ref form, path, "fogErrorLog.log", "fogErrorLog", ref appendErrorsToSting);
            }
        }
       
        // The user's text goes last, after all the notes that AddFileToForm appended.
        appendErrorsToSting += descriptionField.text;

        form.AddField("userName", nameField.text);
        form.AddField("userEmail", emailField.text);
        // The "description" field carries both the diagnostics and the user's message.
        form.AddField("description", appendErrorsToSting);
        sendingOverlay.SetActive(true);
        
        using (UnityWebRequest www = UnityWebRequest.Post(urlToSendTo, form))
        {
            // The coroutine suspends here until the request completes; the overlay stays visible
            // for that whole time.
            yield return www.SendWebRequest();
            if (www.isNetworkError || www.isHttpError)
            {
                // Network and HTTP failures show the raw Unity error text, not a localized string.
                Globals.simulator.hud.ShowAlert(www.error, null);
            }
            else
            {
                // Only the exact reply "support_send_success" closes the form when its alert is
                // dismissed; any other reply is shown through the string table and leaves the form
                // open.
                if (www.downloadHandler.text == "support_send_success")
                {
                    Globals.simulator.hud.ShowAlert(Globals.strings.Get(www.downloadHandler.text), Cancel);
                }
                else
                {
                    Globals.simulator.hud.ShowAlert(Globals.strings.Get(www.downloadHandler.text), null);
                }
            }
        }
        // Runs after either outcome, re-enabling submission.
        sendingOverlay.SetActive(false);
        submitting = false;
        yield break;
    }
    
    /// <summary>
    /// Returns false and appends a reason to the description when the file is missing, cannot be
    /// read, or throws; on success it adds the whole file as one binary part. Every call here uses
    /// the default application/json MIME type, including the jpg and log files.
    /// </summary>
    bool AddFileToForm(ref WWWForm form, string fullFilePath, string filename, string parameterName, ref string appendErrorsToSting, string mimeType= "application/json")
    {
        if (!File.Exists(fullFilePath))
        {
            appendErrorsToSting += $"File not found {fullFilePath}\n\r";
            return false;
        }
        try
        {
            // FileShare.ReadWrite lets the file be opened while another handle still has it open
            // for writing, such as a log the game is writing to.
            System.IO.FileStream fs = new System.IO.FileStream(fullFilePath, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.ReadWrite);
            if (fs.CanRead)
            {
                Int32 length = (Int32)fs.Length, readLength = 0;
                Byte[] fileData = new Byte[length];

                // Read file data from stream 
                while (length > 0)
                {
                    // Read can return fewer bytes than requested, so the loop keeps going until
                    // the full length is read. Example: a 10-byte file read as 6 and then 4 leaves
                    // readLength 10 and length 0.
                    Int32 actual = fs.Read(fileData, readLength, length);
                    if (actual == 0)
                    {
                        // A zero-byte read means end of file; if the file shrank after its length
                        // was taken, the rest of the buffer stays zero-filled.
                        break;
                    }
                    readLength += actual;
                    length -= actual;
                }
                fs.Close();

                form.AddBinaryData(parameterName, fileData, filename, mimeType);
            } else
            {
                fs.Close();
                appendErrorsToSting += $"The file was locked so I couldn't read it {fullFilePath}\n\r";
                return false;
            }
            
        }
        catch (Exception ex)
        {
            // The exception message is kept in the description so the failure still reaches
            // support.
            appendErrorsToSting += $"Exception was thrown reading the file {fullFilePath}\n\r{ex.Message}\n\r";
            return false;
        }
        return true;
    }
}
