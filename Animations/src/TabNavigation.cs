/*
 * Runs a set of tabbed pages, each pairing a tab button with a panel. OnEnable hides prerelease
 * tabs, links each tab left and right to its active neighbours, hooks clicks to SetPageIndex and
 * opens the default page. The Rewired "Tab" action then steps along those links. SetPageIndex
 * shows only the chosen panel, swaps tab animation triggers, and points tab down navigation and
 * the HUD back button into the panel. OnDisable strips listeners and hides panels, so each enable
 * rebuilds from scratch.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System.Linq;

public class TabNavigation : MonoBehaviour
{
    [System.Serializable]
    public class Page
    {
        public Button tab;
        public GameObject panel;
        public bool requirementWindowsOnly;
        /// <summary>
        /// Prerelease tabs are deactivated on every enable, unconditionally.
        /// </summary>
        public bool requirementPrerelease;
        /// <summary>
        /// When false, opening this page leaves the HUD back button's navigation unchanged.
        /// </summary>
        public bool updateBackButton = true;

    }

    [SerializeField]
    List<Page> pages;

    [SerializeField]
    int defaultPageIndex;

    [SerializeField]
    Selectable backButtonSelectable;

    [Header("Selected Tab Anims")]
    [SerializeField]
    AnimationTriggers selectedTabAnims;

    [Header("Normal Tab Anims")]
    [SerializeField]
    AnimationTriggers normalTabAnims;

    /// <summary>
    /// Holds the open page, or -1 for none; it is reset on disable so the same-index check in
    /// SetPageIndex cannot skip reopening the default page.
    /// </summary>
    int previousPageIndex = -1;

    public HUD hud;

    void OnEnable()
    {
        Button previous = null;

        Button last = null;
        TabNavigation.Page curr;

        for (int i = 0; i < pages.Count; i++)
        {
            curr = pages[i];
            // Hiding happens before linking, so hidden tabs fail the activeSelf checks below and
            // are skipped as neighbours.
            if(curr.requirementPrerelease && curr.tab != null)
            {
                curr.tab.gameObject.SetActive(false);
            }
        }

        for (int i = 0; i < pages.Count; i++)
        {
            curr = pages[i];
            if (curr.tab == null)
                continue;
            // Scans forward for the next enabled, active tab. last is not reset for each tab, so
            // when nothing later qualifies it ends as the final page's tab; the final tab itself
            // keeps the value from the previous pass and links right to itself.
            for (int j = (i + 1); j < pages.Count; j++)
            {
                last = pages[j].tab;
                if (last != null && last.enabled && last.gameObject.activeSelf)
                    break;
            }

            var pageIndex = i;
            // pageIndex is copied so each lambda captures its own index instead of the shared loop
            // variable.
            curr.tab.onClick.AddListener(() => { SetPageIndex(pageIndex); });
            var nav = curr.tab.navigation;
            nav.selectOnLeft = previous;
            nav.selectOnRight = last;
            curr.tab.navigation = nav;

            // previous advances only past tabs that are enabled and active, so left links skip
            // hidden tabs.
            if (curr.tab.enabled && curr.tab.gameObject.activeSelf)
                previous = curr.tab;
        }

        if (HUD.AllowKeyNavigation)
        { 
            if (EventSystem.current != null)
            {
                // The default page's tab is used without a null check.
                EventSystem.current.SetSelectedGameObject(pages[defaultPageIndex].tab.gameObject);
            }
        }
        SetPageIndex(defaultPageIndex, false);
    }

    void Update()
    {
        // The negative direction of "Tab" steps back and the positive direction steps forward.
        if (Globals.rewired.GetNegativeButtonDown("Tab"))
        {
            PrevTab();
        }
        else if (Globals.rewired.GetButtonDown("Tab"))
        {
            NextTab();
        }
    }

    public Selectable GetTabSelectableById(int id)
    {
        if (id < 0 || id >= pages.Count)
            return null;
        return pages[id].tab;
    }

    void NextTab()
    {
        // Relies on previousPageIndex pointing at a valid page, and follows the links built in
        // OnEnable.
        OpenTabFromTabSelectable(pages[previousPageIndex].tab.navigation.selectOnRight);
    }

    void PrevTab()
    {
        OpenTabFromTabSelectable(pages[previousPageIndex].tab.navigation.selectOnLeft);
    }

    void OpenTabFromTabSelectable(Selectable tabGO)
    {
        // Missing or inactive targets are ignored, so stepping past the ends does nothing.
        if (tabGO == null || !tabGO.gameObject.activeSelf)
            return;
        for (int i = 0; i < pages.Count; i++)
        {
            if (pages[i].tab.gameObject == tabGO.gameObject)
            {
                SetPageIndex(i, true);
            }
        }
    }

    void OnDisable()
    {
        previousPageIndex = -1;
        foreach (var page in pages)
        {
            if (page.tab != null)
            {
                page.tab.onClick.RemoveAllListeners();
            }
            // RemoveAllListeners drops every runtime listener, so the next OnEnable does not stack
            // duplicate click handlers.
            page.panel.SetActive(false);
        }
    }

    /// <summary>
    /// Overrides the down link of every tab; the next SetPageIndex overwrites it with the panel's
    /// first selectable.
    /// </summary>
    public void SetTopSelected(Selectable top)
    {
        for (int i = 0; i < pages.Count; i++)
        {
            TabNavigation.Page page = (TabNavigation.Page)pages[i];
            if (page.tab != null)
            {
                Navigation nav = page.tab.navigation;
                nav.selectOnDown = top;
                page.tab.navigation = nav;
            }
        }
    }

    public void SetPageIndex(int pageIndex, bool autoSelectTab = false)
    {
        // Reopening the current page is a no-op, with no sound and no reselection.
        if (previousPageIndex == pageIndex)
            return;
        previousPageIndex = pageIndex;
        var page = pages[pageIndex];
        page.panel.SetActive(true);

        // Both ends start at the back button, so a panel with no active children links to it.
        // Example: for active A, inactive B and active C, top is A's first selectable and bottom
        // is C's. A null top is replaced by the next active child, but bottom can end null if the
        // last active child has no Selectable.
        Selectable topSelectable = backButtonSelectable;
        Selectable bottomSelectable = backButtonSelectable;
        for (int i = 0; i < page.panel.transform.childCount; i++)
        {
            var child = page.panel.transform.GetChild(i);
            if (child.gameObject.activeSelf)
            {
                Selectable curr = child.GetComponentInChildren<Selectable>();
                if (topSelectable == backButtonSelectable || topSelectable == null)
                {
                    topSelectable = curr;
                }
                bottomSelectable = curr;
            }
        }

        if (page.updateBackButton)
        {
            // Both navigation targets are set to the panel's bottom selectable.
            hud.SetBackButtonNavigation(bottomSelectable, bottomSelectable);
        }

        for (int i = 0; i < pages.Count; i++)
        {
            var curr = pages[i];
            if (curr.tab != null)
            {
                // Only the chosen tab gets the selected animation triggers; every other tab gets
                // the normal ones.
                curr.tab.animationTriggers = (i != pageIndex) ? normalTabAnims : selectedTabAnims;
                var nav = curr.tab.navigation;
                nav.selectOnDown = topSelectable;
                curr.tab.navigation = nav;
            }
            curr.panel.SetActive((i == pageIndex));
        }

        // Plays on each real page change, including the default page opened in OnEnable.
        Globals.sounds.forwardSelect.Play();
        if (autoSelectTab && EventSystem.current != null && page.tab != null)
        {
            EventSystem.current.SetSelectedGameObject(page.tab.gameObject);
            page.tab.animator.SetTrigger("DisabledHightlight");
        }
    }
}
