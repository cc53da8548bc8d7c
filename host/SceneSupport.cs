using System;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The support and about parts as the scene held them: the support form in the Settings menu (opened by its
/// "Contact support" button, posting to urlToSendTo), the open-save-folder button, and in About the version
/// text, the website button and the mail button. ServerUrl, when set, is the scene value of urlToSendTo.
/// </summary>
public static class SceneSupport
{
    /// <summary>The support server the form posts to (the setting); null keeps the form's own address.</summary>
    public static string ServerUrl;
    static SupportServer server;

    /// <summary>`--support-server PORT`: starts the stand-in server on 127.0.0.1 and points the form at it.</summary>
    public static void StartServer(int port)
    {
        server = new SupportServer(port);
        server.OnReceived += form => Console.WriteLine("support server received: " + string.Join(", ", form.fields.Where(f => f.Key != "description").Select(f => f.Key + "=" + f.Value))
            + "; files: " + string.Join(", ", form.files.Values.Select(f => f.fileName + " (" + f.data.Length + " bytes)")));
        ServerUrl = server.Url;
    }

    static int urlsShown, foldersShown;

    /// <summary>For `show`: the addresses and folders the game asked to open since the last show.</summary>
    public static string Opened()
    {
        urlsShown = Math.Min(urlsShown, Application.openedURLs.Count);
        foldersShown = Math.Min(foldersShown, OpenInFileBrowser.Opened.Count);
        string opened = string.Join(", ", Application.openedURLs.Skip(urlsShown).Concat(OpenInFileBrowser.Opened.Skip(foldersShown)));
        urlsShown = Application.openedURLs.Count;
        foldersShown = OpenInFileBrowser.Opened.Count;
        return opened.Length > 0 ? "opened: " + opened + "\n" : "";
    }

    public static void Build(GameObject canvas)
    {
        Transform settings = canvas.GetComponentInChildren<SettingsMenu>(true).transform;
        SettingsMenu menu = settings.GetComponent<SettingsMenu>();
        Wire.Button(settings.gameObject, "general_openSaveFolder", "settings_opensavefolder").gameObject.AddComponent<OpenFolderButton>().folderToOpen = OpenFolderButton.FolderToOpen.SaveFolder;
        Wire.Fill(menu, 0);
        // The tabs' pages are left to the tabs: hiding the tabs hides their pages, showing them opens the first page.
        GameObject[] settingsParts = Enumerable.Range(0, settings.childCount).Select(i => settings.GetChild(i).gameObject).Where(g => g.name != "Controls" && g.name != "Graphics").ToArray();

        GameObject form = Wire.Child(settings.gameObject, "SupportForm");
        Wire.Label(form, "title", "support_title");
        GameObject fields = Wire.Child(Wire.Child(form, "Window"), "Fields");
        TMP_InputField name = Field(fields, "support_nameField", "support_name");
        TMP_InputField email = Field(fields, "support_emailField", "support_email");
        TMP_InputField description = Field(fields, "support_descriptionField", "support_description");
        description.lineType = TMP_InputField.LineType.MultiLineNewline;
        Toggle save = Toggle(fields, "support_attachSave", "support_attachsave", true);
        Toggle log = Toggle(fields, "support_attachLog", "support_attachlog", false);
        Toggle errors = Toggle(fields, "support_attachErrors", "support_attacherrors", false);
        GameObject buttons = Wire.Child(form.transform.Find("Window").gameObject, "Buttons");
        Button send = Wire.Button(buttons, "support_sendButton", "support_send");
        Button cancel = Wire.Button(buttons, "support_cancelButton", "confirm_cancel");
        Chain(name, email, description, save, log, errors, send, cancel);

        SupportEmailButton support = send.gameObject.AddComponent<SupportEmailButton>();
        if (ServerUrl != null)
            support.urlToSendTo = ServerUrl;
        support.startSelection = name.gameObject;
        support.nameField = name;
        support.emailField = email;
        support.descriptionField = description;
        support.attachSaveField = save;
        support.attachLogField = log;
        support.attachErrorField = errors;
        support.deactivateThisOnDone = form;
        support.activateTheseOnDone = settingsParts;
        support.sendingOverlay = Wire.Child(form, "sendingOverlay");
        Wire.Label(support.sendingOverlay, "label", "support_sending");
        cancel.onClick.AddListener(support.Cancel);
        menu.general_emailsupport.onClick.AddListener(() => form.SetActive(true));
        form.SetActive(false);

        GameObject about = canvas.GetComponentInChildren<HUD>(true).transform.Find("About").gameObject;
        GameObject version = Wire.Child(about, "version");
        version.AddComponent<VersionNumberDisplay>().textfield = version.AddComponent<TextMeshProUGUI>();
        UrlOpenButton website = Wire.Button(about, "about_websiteButton", "about_website").gameObject.AddComponent<UrlOpenButton>();
        website.url = "https://game-support.example/";
        website.GetComponent<Button>().onClick.AddListener(website.OpenUrl);
        Wire.Button(about, "about_emailButton", "about_emailsupport").gameObject.AddComponent<SupportEmailButtonSimple>();
    }

    /// <summary>Down (and Tab) goes to the next part, up (and Shift-Tab) to the one before.</summary>
    static void Chain(params Selectable[] parts)
    {
        for (int i = 0; i < parts.Length; i++)
        {
            Navigation navigation = parts[i].navigation;
            navigation.mode = Navigation.Mode.Explicit;
            navigation.selectOnUp = i > 0 ? parts[i - 1] : null;
            navigation.selectOnDown = i + 1 < parts.Length ? parts[i + 1] : null;
            parts[i].navigation = navigation;
        }
    }

    static TMP_InputField Field(GameObject parent, string name, string id)
    {
        Wire.Label(parent, name + "Label", id);
        GameObject go = Wire.Child(parent, name);
        TMP_InputField field = go.AddComponent<TMP_InputField>();
        field.textComponent = Wire.Child(go, "Text").AddComponent<TextMeshProUGUI>();
        return field;
    }

    static Toggle Toggle(GameObject parent, string name, string id, bool on)
    {
        Toggle toggle = Wire.Child(parent, name, typeof(Toggle)).GetComponent<Toggle>();
        toggle.SetIsOnWithoutNotify(on);
        Wire.Label(toggle.gameObject, "label", id);
        return toggle;
    }
}
