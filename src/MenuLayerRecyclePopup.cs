/*
 * Lets the player pick a quantity of one inventory resource and remove it from the Economy.
 * SetInventoryResource must name the resource before the popup is entered, and EnterPage asserts
 * this. ExitPage clears the name again, so every opening needs a new call. Plus and minus keep the
 * quantity between 1 and the amount held, and the title and count text are rebuilt after each
 * change. Recycle deducts the quantity, saves the profile, refreshes the storehouse HUD and closes
 * the popup.
 */
using UnityEngine;
using System;
using System.Linq;
using System.Xml.Xsl;
using Jet;
using Jet.SVG;
using Jet.Menus;

public class MenuLayerRecyclePopup : MenuLayerMessageBox
{
    //-----------------------------------------------------------------------------------------
    // Data:
    //-----------------------------------------------------------------------------------------

    int m_AmountToRecycle = 1;
    /// <summary>
    /// The resource id set through SetInventoryResource. It must be non-empty by EnterPage and is
    /// cleared by ExitPage.
    /// </summary>
    string m_ResourceId = string.Empty;

    SVGText m_Title;
    SVGText m_Quantity;

    private enum MenuAction : int
    {
        eNone = 0,
        eExit = 10000,
        ePlus = 10001,
        eMinus = 10002,
        eRecycle = 10003,
    }

    //---------------------------------------------------------------------------------
    //
    //---------------------------------------------------------------------------------
    public MenuLayerRecyclePopup()
    {
    }

    //-----------------------------------------------------------------------------------------
    // 
    //-----------------------------------------------------------------------------------------
    public override bool Instance()
    {
        bool bRes = base.Instance();

        m_Title = GetSVGResource().FindText("RecycleItem");
        m_Quantity = GetSVGResource().FindText("ItemCount");

        return bRes;
    }

    //-----------------------------------------------------------------------------------------
    // 
    //-----------------------------------------------------------------------------------------
    public override void EnterPage()
    {
        base.EnterPage();

        Jet.Debug.Assert(!string.IsNullOrEmpty(m_ResourceId), "MenuLayerRecyclePopup Inventory.Resource not set!");
        // The quantity starts at 1 on every opening, whatever was chosen last time.
        m_AmountToRecycle = 1;
        UpdateText();
    }

    //-----------------------------------------------------------------------------------------
    // 
    //-----------------------------------------------------------------------------------------
    public override bool ExitPage(eMenuAction action = eMenuAction.eAction_Select)
    {
        if (!base.ExitPage(action))
        {
            return false;
        }

        // The id is cleared only after the base exit succeeds. The next opening then asserts
        // unless SetInventoryResource is called again.
        m_ResourceId = string.Empty;

        return true;
    }

    //-----------------------------------------------------------------------------------------
    // 
    //-----------------------------------------------------------------------------------------
    public override bool Animate()
    {
        bool bRes = base.Animate();
        return bRes;
    }

    //-----------------------------------------------------------------------------------------
    // 
    //-----------------------------------------------------------------------------------------
    public override void Process()
    {
        base.Process();
        if (!HasFocus())
        {
            return;
        }
        CameraController.GetInstance().SetMenusHasTouch();

        int menuEvent = MenuRoot.Instance().GetMenuVars().MenuEvent;
        // Each handled case resets MenuEvent to eNone. Ids not in the switch are left pending.
        if (menuEvent != (int)MenuAction.eNone)
        {
            MenuAction action = (MenuAction)menuEvent;
            switch (action)
            {
                case MenuAction.eExit:
                    // Exit closes the popup without recycling anything.
                    MenuRoot.Instance().RemovePopup("MenuLayerRecyclePopup");
                    MenuRoot.Instance().GetMenuVars().MenuEvent = (int)MenuAction.eNone;
                    break;
                case MenuAction.ePlus:
                    // Plus is capped at the amount held. For example, holding 3 at a quantity of 3
                    // stays at 3. If the Economy reports less than the current quantity, the value
                    // drops to that amount.
                    m_AmountToRecycle = Math.Min(m_AmountToRecycle + 1, Singleton<Economy>.Instance().GetResourceAmount(m_ResourceId));
                    UpdateText();
                    MenuRoot.Instance().GetMenuVars().MenuEvent = (int)MenuAction.eNone;
                    break;
                case MenuAction.eMinus:
                    // Minus never goes below 1, so Recycle always removes at least one unit.
                    m_AmountToRecycle = Math.Max(m_AmountToRecycle - 1, 1);
                    UpdateText();
                    MenuRoot.Instance().GetMenuVars().MenuEvent = (int)MenuAction.eNone;
                    break;
                case MenuAction.eRecycle:
                    // Recycling is a negative change of the chosen quantity on the resource.
                    Singleton<Economy>.Instance().ModifyResourceAmount(m_ResourceId, -m_AmountToRecycle, false);
                    PlayerProfile.Instance().Save();
                    // The storehouse HUD is refreshed after the deduction and save, so it shows
                    // the new count.
                    MenuLayerHUDStoreHouse.ForceRefresh();
                    MenuRoot.Instance().RemovePopup("MenuLayerRecyclePopup");
                    MenuRoot.Instance().GetMenuVars().MenuEvent = (int)MenuAction.eNone;
                    break;
            }
        }
    }

    //-----------------------------------------------------------------------------------------
    // 
    //-----------------------------------------------------------------------------------------
    public void SetInventoryResource(string resourceId)
    {
        m_ResourceId = resourceId;
    }

    //-----------------------------------------------------------------------------------------
    // 
    //-----------------------------------------------------------------------------------------
    private void UpdateText()
    {
        // Shows the quantity as "chosen / held", for example "2 / 5", with the held amount read
        // again from the Economy each time.
        string quantityDispText = string.Format("{0} / {1}", m_AmountToRecycle, Singleton<Economy>.Instance().GetResourceAmount(m_ResourceId));
        m_Quantity.SetText(quantityDispText);

        // The localised "RecycleItem" phrase is used as a format string, with the resource id
        // placed in {0}.
        string titleDispText = string.Format(DictionaryManager.Instance().GetDictionary().GetPhrase("RecycleItem"), m_ResourceId);
        m_Title.SetText(titleDispText);
    }

    //-----------------------------------------------------------------------------------------
    // 
    //-----------------------------------------------------------------------------------------
    public override void Render(float Delta)
    {
        base.Render(Delta);
    }
}
