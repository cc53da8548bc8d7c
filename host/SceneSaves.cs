using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The load menu's backup list as the scene held it: a pool of equally spaced backup rows (each a toggle
/// with its texts) in a scroll view whose viewport shows three rows.
/// </summary>
static class SceneSaves
{
    const int Rows = 4;
    const float RowHeight = 100f;

    public static void Build(GameObject hud)
    {
        BackupSavesMenu backups = hud.GetComponentInChildren<BackupSavesMenu>(true);
        ScrollRect scroll = Wire.Child(backups.gameObject, "myScrollRect", typeof(ScrollRect)).GetComponent<ScrollRect>();
        backups.myScrollRect = scroll;
        scroll.viewport = (RectTransform)Wire.Child(scroll.gameObject, "Viewport").transform;
        scroll.viewport.sizeDelta = new Vector2(600f, RowHeight * 3);
        scroll.content = (RectTransform)Wire.Child(scroll.viewport.gameObject, "Content").transform;
        Scrollbar bar = Wire.Child(scroll.gameObject, "myScrollbar", typeof(Scrollbar)).GetComponent<Scrollbar>();
        scroll.verticalScrollbar = bar;
        bar.handleRect = (RectTransform)Wire.Child(bar.gameObject, "Handle", typeof(Image)).transform;
        bar.targetGraphic = bar.handleRect.GetComponent<Image>();
        backups.minimumHeightDragbar = Wire.Child(bar.gameObject, "minimumHeightDragbar", typeof(Image));
        backups.buttonContainerTransform = (RectTransform)Wire.Child(scroll.content.gameObject, "buttonContainer").transform;
        backups.saveButtons = new BackupSaveButton[Rows];
        for (int i = 0; i < Rows; i++)
        {
            GameObject row = Wire.Child(backups.buttonContainerTransform.gameObject, "backupSave" + i, typeof(CanvasGroup), typeof(Toggle));
            row.transform.localPosition = new Vector3(0f, -RowHeight * i, 0f);
            BackupSaveButton button = row.AddComponent<BackupSaveButton>();
            button.myToggle = row.GetComponent<Toggle>();
            button.canvasGroup = row.GetComponent<CanvasGroup>();
            backups.saveButtons[i] = button;
        }
    }
}
