/*
 * Builds the UI hierarchy for the LoadMenu and BackupSavesMenu found under the HUD, including
 * inactive ones, and fills their fields. The save slots share one row builder: the template prefab
 * and the two conflict slots each get a SaveSlotUI with load, backup and delete buttons. The
 * backup list has Rows toggle rows, each placed RowHeight further down, inside a scroll view with
 * its own scrollbar.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The load menu as the scene held it: the slot rows and the new-game row in the scroll view's content,
/// each button two levels below its row; the row template a prefab; the two conflict rows in the conflict
/// view. Its backup list: a pool of equally spaced backup rows (each a toggle with its texts) in a scroll
/// view whose viewport shows three rows.
/// </summary>
static class SceneSaves
{
    /// <summary>
    /// With 4 rows and a viewport three rows tall, the last row starts at -300, just below the
    /// visible area, and is reached by scrolling.
    /// </summary>
    const int Rows = 4;
    const float RowHeight = 100f;

    public static void Build(GameObject hud)
    {
        LoadMenu load = hud.GetComponentInChildren<LoadMenu>(true);
        load.scrollWindow = Wire.Child(load.gameObject, "scrollWindow", typeof(ScrollRect)).GetComponent<ScrollRect>();
        load.scrollWindow.viewport = (RectTransform)Wire.Child(load.scrollWindow.gameObject, "Viewport").transform;
        // One Content transform is both the scroll view's content and the parent that save slots
        // are added under.
        load.scrollWindow.content = load.saveSlotParentTransform = (RectTransform)Wire.Child(load.scrollWindow.viewport.gameObject, "Content").transform;
        // The new-game button sits under newGameRow/buttons, two levels below its row.
        load.newGameButton = Wire.Child(Wire.Child(Wire.Child(load.saveSlotParentTransform.gameObject, "newGameRow"), "buttons"), "newGameButton", typeof(Button)).GetComponent<Button>();
        // The template is made as a prefab and given a RectTransform so it can sit in the UI
        // layout.
        load.saveSlotUIPrefab = SaveSlot(Engine.MakePrefab(new GameObject("saveSlotUI", typeof(RectTransform))));
        load.conflictResolutionMenu = Wire.Child(load.gameObject, "conflictResolutionMenu");
        load.conflictSlotA = SaveSlot(Wire.Child(load.conflictResolutionMenu, "conflictSlotA"));
        load.conflictSlotB = SaveSlot(Wire.Child(load.conflictResolutionMenu, "conflictSlotB"));
        // The conflict menu is deactivated only after its slots have been built.
        load.conflictResolutionMenu.SetActive(false);

        BackupSavesMenu backups = hud.GetComponentInChildren<BackupSavesMenu>(true);
        ScrollRect scroll = Wire.Child(backups.gameObject, "myScrollRect", typeof(ScrollRect)).GetComponent<ScrollRect>();
        backups.myScrollRect = scroll;
        scroll.viewport = (RectTransform)Wire.Child(scroll.gameObject, "Viewport").transform;
        // The viewport is 600 wide and 3 × 100 = 300 high.
        scroll.viewport.sizeDelta = new Vector2(600f, RowHeight * 3);
        scroll.content = (RectTransform)Wire.Child(scroll.viewport.gameObject, "Content").transform;
        Scrollbar bar = Wire.Child(scroll.gameObject, "myScrollbar", typeof(Scrollbar)).GetComponent<Scrollbar>();
        scroll.verticalScrollbar = bar;
        bar.handleRect = (RectTransform)Wire.Child(bar.gameObject, "Handle", typeof(Image)).transform;
        // The handle's Image is the graphic the scrollbar tints for its states.
        bar.targetGraphic = bar.handleRect.GetComponent<Image>();
        backups.minimumHeightDragbar = Wire.Child(bar.gameObject, "minimumHeightDragbar", typeof(Image));
        backups.buttonContainerTransform = (RectTransform)Wire.Child(scroll.content.gameObject, "buttonContainer").transform;
        backups.saveButtons = new BackupSaveButton[Rows];
        for (int i = 0; i < Rows; i++)
        {
            GameObject row = Wire.Child(backups.buttonContainerTransform.gameObject, "backupSave" + i, typeof(CanvasGroup), typeof(Toggle));
            // Rows go straight down from the top: i = 2 gives y = -200.
            row.transform.localPosition = new Vector3(0f, -RowHeight * i, 0f);
            BackupSaveButton button = row.AddComponent<BackupSaveButton>();
            button.myToggle = row.GetComponent<Toggle>();
            button.canvasGroup = row.GetComponent<CanvasGroup>();
            backups.saveButtons[i] = button;
        }
    }

    /// <summary>
    /// Adds a SaveSlotUI to the given row and returns it, with its three buttons under a "buttons"
    /// child.
    /// </summary>
    static SaveSlotUI SaveSlot(GameObject row)
    {
        SaveSlotUI slot = row.AddComponent<SaveSlotUI>();
        GameObject buttons = Wire.Child(row, "buttons");
        slot.loadButton = Wire.Child(buttons, "loadButton", typeof(Button)).GetComponent<Button>();
        slot.backupButton = Wire.Child(buttons, "backupButton", typeof(Button)).GetComponent<Button>();
        slot.deleteButton = Wire.Child(buttons, "deleteButton", typeof(Button)).GetComponent<Button>();
        Wire.Fill(slot, 0);
        return slot;
    }
}
