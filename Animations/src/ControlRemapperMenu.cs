/*
 * Rows are rebuilt from remapData on every Open, and each row is tied to the Default-category map
 * of one controller, held in controllerMap. A click either swaps two rows' bindings at once or
 * starts Rewired's InputMapper for the row. StartListening snapshots the row's binding, and
 * OnInputMapped later uses that snapshot to undo a refused key or to hand it to the action that
 * lost its key. Open must run first, since clicks are ignored until controllerMap is set, and
 * listeningItem blocks a second row from listening while one already is.
 */
using System.Collections.Generic;
using Rewired;
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// The screen where the player rebinds keys or gamepad buttons. It shows one row per entry of the
/// remap data, with the icons of what each action is bound to now. Clicking a row listens for the
/// next key or button and binds it to the row's first action; a key that is not allowed for the row
/// is refused and listening goes on. A key taken from another row's action swaps with the old
/// one, so no action is left unbound. Back stops listening, or closes the screen.
/// </summary>
public class ControlRemapperMenu : MonoBehaviour, HUDSubMenuInterface
{
    /// <summary>
    /// hud.currentSubMenu points at this menu from Open until Close.
    /// </summary>
    public HUD hud;
    /// <summary>
    /// Entries with an empty or missing action list get no row, so rows after one are shifted down
    /// by one in items.
    /// </summary>
    public ControlRemappingSO remapData;
    public ControlRemapperItem itemPrefab;
    public Transform itemContainer;

    /// <summary>
    /// Rows in build order; swapWithThisIndexOnClick is an index into this list, not into
    /// remapData.
    /// </summary>
    private readonly List<ControlRemapperItem> items = new List<ControlRemapperItem>();
    private ControlType controlType;
    /// <summary>
    /// Stays null until Open finds a controller; while it is null, OnItemClicked ignores every
    /// click.
    /// </summary>
    private ControllerMap controllerMap;
    /// <summary>
    /// Set from StartListening until the mapper stops; while set, other clicks are ignored and Back
    /// cancels instead of closing.
    /// </summary>
    private ControlRemapperItem listeningItem;
    /// <summary>
    /// The row's binding as it was before listening began, used to put it back on a refused key or
    /// to give it to the action whose key was taken.
    /// </summary>
    private ElementAssignment previousAssignment;
    /// <summary>
    /// False when the row had no binding; then a refused key is deleted and a displaced action is
    /// left with no binding instead of a swap.
    /// </summary>
    private bool hadPreviousAssignment;
    private GameObject returnSelection;

    /// <summary>
    /// Keyboard uses the keyboard; otherwise the last active joystick, or the first joystick when
    /// none has been active. With no controller at all, the menu stays closed and nothing changes.
    /// </summary>
    public void Open(ControlType type)
    {
        controlType = type;
        Controller controller = type == ControlType.Keyboard
            ? (Controller)Globals.rewired.controllers.Keyboard
            : Globals.rewired.controllers.GetLastActiveController(ControllerType.Joystick) ?? FirstJoystick();
        if (controller == null)
        {
            return;
        }
        controllerMap = Globals.rewired.controllers.maps.GetMap(controller, RewiredConsts.Category.Default, 0);

        // Read before this menu is shown, so Close can return focus to whatever opened it.
        returnSelection = EventSystem.current != null ? EventSystem.current.currentSelectedGameObject : null;
        gameObject.SetActive(true);
        hud.currentSubMenu = this;
        BuildItems(controller);

        // Selecting the first row puts gamepad and keyboard navigation inside the new list.
        if (items.Count > 0 && EventSystem.current != null)
        {
            EventSystem.current.SetSelectedGameObject(items[0].button.gameObject);
        }
    }

    /// <summary>
    /// The first Back press only ends listening; a second one closes.
    /// </summary>
    public void OnBackPressed()
    {
        if (listeningItem != null)
        {
            StopListening();
            return;
        }
        Close();
    }

    private void Close()
    {
        ClearItems();
        hud.currentSubMenu = null;
        gameObject.SetActive(false);
        if (returnSelection != null && EventSystem.current != null)
        {
            EventSystem.current.SetSelectedGameObject(returnSelection);
        }
    }

    /// <summary>
    /// Stops the mapper if the menu is hidden while listening, so keys pressed later are not bound
    /// to a row that is gone.
    /// </summary>
    private void OnDisable()
    {
        if (listeningItem != null)
        {
            StopListening();
        }
    }

    private static Joystick FirstJoystick()
    {
        return Globals.rewired.controllers.joystickCount > 0 ? Globals.rewired.controllers.Joysticks[0] : null;
    }

    /// <summary>
    /// Each row takes its action and axis range from the first entry of its list; later entries
    /// only add icons. If the list is longer than actionIcons, the extra entries get no icon, and
    /// unused icons are hidden.
    /// </summary>
    private void BuildItems(Controller controller)
    {
        ClearItems();
        ControllerType controllerType = controlType == ControlType.Keyboard ? ControllerType.Keyboard : ControllerType.Joystick;
        foreach (ControlRemappingSO.RemapItem remapItem in remapData.remapItemList)
        {
            if (remapItem.actionAndAxisList == null || remapItem.actionAndAxisList.Count == 0)
            {
                continue;
            }
            ControlRemappingSO.RemapItem.ActionAndAxis first = remapItem.actionAndAxisList[0];

            ControlRemapperItem item = Instantiate(itemPrefab, itemContainer);
            item.remapItem = remapItem;
            item.action = ReInput.mapping.GetAction((int)first.action);
            item.actionRange = first.actionAxis;
            item.listeningDisplay.SetActive(false);
            item.text.SetTextWrapped(Localization.StyleType.Label, Globals.strings.Get(remapItem.localizationNameKey));

            for (int i = 0; i < item.actionIcons.Length; i++)
            {
                ControlActionImage icon = item.actionIcons[i];
                bool used = i < remapItem.actionAndAxisList.Count;
                icon.gameObject.SetActive(used);
                if (!used)
                {
                    continue;
                }
                ControlRemappingSO.RemapItem.ActionAndAxis entry = remapItem.actionAndAxisList[i];
                icon.action = entry.action;
                // Axis entries tell the icon which pole to match, so the positive and negative
                // halves of one axis can show different keys.
                icon.matchPole = entry.actionType == InputActionType.Axis;
                icon.pole = entry.axisContribution;
                icon.forcedControllerType = controllerType;
                icon.forceDisplayOfControlType = true;
                // Every icon is tied to the controller the menu opened for, rather than whichever
                // device was used last.
                icon.SetForcedJoystickID(controller.id);
                icon.SetupDisplay();
            }

            SetupLockedIcon(item, controller);

            // The lambda captures this iteration's item, so each button reports its own row.
            item.button.onClick.AddListener(() => OnItemClicked(item));
            items.Add(item);
        }
    }

    /// <summary>
    /// Keys that go with the row but cannot be rebound (the arrows beside WASD, say) show as a
    /// fixed icon.
    /// </summary>
    private void SetupLockedIcon(ControlRemapperItem item, Controller controller)
    {
        // Rows whose prefab has no locked icon are left alone. Only the first locked key or
        // element is shown, and it is never refreshed later.
        ControlActionImage icon = item.lockedControlIcon;
        if (icon == null)
        {
            return;
        }
        ControlRemappingSO.RemapItem remapItem = item.remapItem;
        bool keyboard = controlType == ControlType.Keyboard;
        bool hasLocked = keyboard
            ? remapItem.relatedButLockedKeycode != null && remapItem.relatedButLockedKeycode.Count > 0
            : remapItem.relatedButLockedJoystickElement != null && remapItem.relatedButLockedJoystickElement.Count > 0;
        icon.gameObject.SetActive(hasLocked);
        if (!hasLocked)
        {
            return;
        }
        icon.action = remapItem.actionAndAxisList[0].action;
        icon.forcedControllerType = keyboard ? ControllerType.Keyboard : ControllerType.Joystick;
        icon.forceDisplayOfControlType = true;
        if (keyboard)
        {
            icon.SetForcedKeycode(remapItem.relatedButLockedKeycode[0]);
        }
        else
        {
            icon.SetForcedJoystickID(controller.id);
            icon.SetForcedButtonID((int)remapItem.relatedButLockedJoystickElement[0]);
        }
        icon.SetupDisplay();
    }

    /// <summary>
    /// Unity treats destroyed objects as null, so rows already destroyed elsewhere are skipped. The
    /// click listeners go away along with their buttons.
    /// </summary>
    private void ClearItems()
    {
        foreach (ControlRemapperItem item in items)
        {
            if (item != null)
            {
                Destroy(item.gameObject);
            }
        }
        items.Clear();
    }

    /// <summary>
    /// A valid swap index swaps at once without listening. Any index out of range, such as -1,
    /// starts listening instead.
    /// </summary>
    private void OnItemClicked(ControlRemapperItem item)
    {
        if (listeningItem != null || controllerMap == null)
        {
            return;
        }
        Globals.sounds.forwardSelect.Play();

        int swapIndex = item.remapItem.swapWithThisIndexOnClick;
        if (swapIndex >= 0 && swapIndex < items.Count)
        {
            SwapBindings(item, items[swapIndex]);
            RefreshIcons();
            return;
        }

        StartListening(item);
    }

    /// <summary>
    /// Returns the first binding of the row's action; for axis rows it must also have the first
    /// entry's axis contribution. For example, a row for the negative half of Move_Horizontal skips
    /// the key bound to the positive half. Returns null when the action has no binding.
    /// </summary>
    private ActionElementMap GetElementMap(ControlRemapperItem item)
    {
        ControlRemappingSO.RemapItem.ActionAndAxis first = item.remapItem.actionAndAxisList[0];
        foreach (ActionElementMap map in controllerMap.ElementMapsWithAction(item.action.id))
        {
            if (first.actionType != InputActionType.Axis || map.axisContribution == first.axisContribution)
            {
                return map;
            }
        }
        return null;
    }

    /// <summary>
    /// Handlers are removed before being added, so restarting after a refused key never attaches
    /// them twice. Passing current as the map to replace makes the new key take the place of the
    /// old binding.
    /// </summary>
    private void StartListening(ControlRemapperItem item)
    {
        listeningItem = item;
        item.listeningDisplay.SetActive(true);

        ActionElementMap current = GetElementMap(item);
        hadPreviousAssignment = current != null;
        if (hadPreviousAssignment)
        {
            previousAssignment = ToAssignment(current);
        }

        InputMapper mapper = InputMapper.Default;
        mapper.InputMappedEvent -= OnInputMapped;
        mapper.InputMappedEvent += OnInputMapped;
        mapper.StoppedEvent -= OnMapperStopped;
        mapper.StoppedEvent += OnMapperStopped;
        mapper.Start(new InputMapper.Context
        {
            actionId = item.action.id,
            actionRange = item.actionRange,
            controllerMap = controllerMap,
            actionElementMapToReplace = current,
        });
    }

    private void StopListening()
    {
        InputMapper.Default.Stop();
    }

    /// <summary>
    /// Runs both after a cancel and after a key has been mapped; it clears the listening state that
    /// OnInputMapped reads.
    /// </summary>
    private void OnMapperStopped(StoppedEventData data)
    {
        InputMapper.Default.InputMappedEvent -= OnInputMapped;
        InputMapper.Default.StoppedEvent -= OnMapperStopped;
        if (listeningItem != null)
        {
            listeningItem.listeningDisplay.SetActive(false);
            listeningItem = null;
        }
    }

    /// <summary>
    /// mapped is the new binding, already written into controllerMap by the mapper.
    /// </summary>
    private void OnInputMapped(InputMappedEventData data)
    {
        ControlRemapperItem item = listeningItem;
        ActionElementMap mapped = data.actionElementMap;

        if (!IsAllowed(item.remapItem, mapped))
        {
            // Put the old binding back and listen again once the mapper has stopped, within this
            // frame, so a Back press on this key (Escape) still finds the row listening.
            Restore(mapped);
            // listeningItem is cleared when the mapper stops, so the row is passed along to listen
            // again.
            StartCoroutine(ListenAgainAtEndOfFrame(item));
            return;
        }

        // Another action already on this key gets this action's old key.
        foreach (ActionElementMap other in new List<ActionElementMap>(controllerMap.AllMaps))
        {
            // Skips the new binding itself, bindings on other elements, and bindings of this same
            // action, so the other pole of one axis may share the key.
            if (other == mapped || other.elementIdentifierId != mapped.elementIdentifierId || other.actionId == mapped.actionId)
            {
                continue;
            }
            if (hadPreviousAssignment)
            {
                // For example, Undo was on Z and the player presses X, which Redo had: Redo's
                // binding is rewritten to Z under Redo's own map id and contribution.
                ElementAssignment swapped = previousAssignment;
                swapped.actionId = other.actionId;
                swapped.axisContribution = other.axisContribution;
                swapped.elementMapId = other.id;
                controllerMap.ReplaceOrCreateElementMap(swapped);
            }
            else
            {
                controllerMap.DeleteElementMap(other.id);
            }
        }

        Globals.sounds.forwardSelect.Play();
        RefreshIcons();
    }

    /// <summary>
    /// Listening does not restart if the row was destroyed or the menu was hidden before the end of
    /// the frame.
    /// </summary>
    private System.Collections.IEnumerator ListenAgainAtEndOfFrame(ControlRemapperItem item)
    {
        yield return new WaitForEndOfFrame();
        if (item != null && gameObject.activeInHierarchy)
        {
            StartListening(item);
        }
    }

    /// <summary>
    /// A non-empty allow list must contain the key, and the deny list must not; a null or empty
    /// allow list allows everything. Joystick elements are compared by identifier id, cast to the
    /// layout's element enum.
    /// </summary>
    private bool IsAllowed(ControlRemappingSO.RemapItem remapItem, ActionElementMap mapped)
    {
        if (controlType == ControlType.Keyboard)
        {
            KeyCode key = mapped.keyCode;
            if (remapItem.WhiteListOfKeyboardElements != null && remapItem.WhiteListOfKeyboardElements.Count > 0
                && !remapItem.WhiteListOfKeyboardElements.Contains(key))
            {
                return false;
            }
            return remapItem.BlackListOfKeyboardElements == null || !remapItem.BlackListOfKeyboardElements.Contains(key);
        }

        var element = (RewiredConsts.Layout.Joystick.DefaultJoystickElements)mapped.elementIdentifierId;
        if (remapItem.WhiteListOfJoysticElements != null && remapItem.WhiteListOfJoysticElements.Count > 0
            && !remapItem.WhiteListOfJoysticElements.Contains(element))
        {
            return false;
        }
        return remapItem.BlackListOfJoysticElements == null || !remapItem.BlackListOfJoysticElements.Contains(element);
    }

    /// <summary>
    /// Writes the old element into the map id the mapper produced; with no old binding, that map is
    /// deleted so the row goes back to being unbound.
    /// </summary>
    private void Restore(ActionElementMap mapped)
    {
        if (hadPreviousAssignment)
        {
            ElementAssignment restore = previousAssignment;
            restore.elementMapId = mapped.id;
            controllerMap.ReplaceOrCreateElementMap(restore);
        }
        else
        {
            controllerMap.DeleteElementMap(mapped.id);
        }
    }

    /// <summary>
    /// Each row's binding takes the other's element but keeps its own action, contribution and map
    /// id: A on Z and B on X become A on X and B on Z. Both assignments are built before either is
    /// applied. If either row is unbound, nothing changes.
    /// </summary>
    private void SwapBindings(ControlRemapperItem a, ControlRemapperItem b)
    {
        ActionElementMap mapA = GetElementMap(a);
        ActionElementMap mapB = GetElementMap(b);
        if (mapA == null || mapB == null)
        {
            return;
        }
        ElementAssignment toA = ToAssignment(mapB);
        toA.actionId = mapA.actionId;
        toA.axisContribution = mapA.axisContribution;
        toA.elementMapId = mapA.id;
        ElementAssignment toB = ToAssignment(mapA);
        toB.actionId = mapB.actionId;
        toB.axisContribution = mapB.axisContribution;
        toB.elementMapId = mapB.id;
        controllerMap.ReplaceOrCreateElementMap(toA);
        controllerMap.ReplaceOrCreateElementMap(toB);
    }

    /// <summary>
    /// Keyboard bindings are rebuilt from the key code; joystick bindings from the element id, axis
    /// range and invert flag.
    /// </summary>
    private ElementAssignment ToAssignment(ActionElementMap map)
    {
        if (controlType == ControlType.Keyboard)
        {
            return new ElementAssignment(map.keyCode, map.actionId, map.axisContribution, map.id);
        }
        return new ElementAssignment(map.elementIdentifierId, map.axisRange, map.actionId, map.axisContribution, map.invert, map.id);
    }

    /// <summary>
    /// Hidden icons and the locked icon are skipped, because their bindings are unused or fixed.
    /// </summary>
    private void RefreshIcons()
    {
        foreach (ControlRemapperItem item in items)
        {
            foreach (ControlActionImage icon in item.actionIcons)
            {
                if (icon.gameObject.activeSelf)
                {
                    icon.SetupDisplay();
                }
            }
        }
    }
}
