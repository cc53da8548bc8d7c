/*
 * Opens the configured url with the platform's default handler whenever OpenUrl is called.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using TMPro;

public class UrlOpenButton : MonoBehaviour
{
    public string url = "https://www.";
    void Start()
    {
    }
    void Update()
    {
    }

    public void OpenUrl()
    {
        Application.OpenURL(url);
    }
}
