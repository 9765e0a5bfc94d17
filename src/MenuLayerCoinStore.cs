/*
 * A store screen that trades premium currency for coin packs. Instance collects SVG entries named
 * Pack0, Pack1 and so on until one is missing, and attaches a particle effect to each. EnterPage
 * fills them from the coin pack database and queues staggered scale-in animations. In Process a
 * pack button's event value, less the first pack's value, picks the pack; if premium covers its
 * cost the cost is taken and coins are awarded, otherwise a popup offers the premium store.
 */
using System.Collections.Generic;
using Jet.SVG;
using Jet.Menus;

public class MenuLayerCoinStore : MenuLayerYZMenu
{
    /// <summary>
    /// Pack buttons count up from 1110, so eIap0 to eIap5 are 1110 to 1115; exit is 1101.
    /// </summary>
    private enum MenuAction
    {
        eIap0 = 1110,
        eIap1,
        eIap2,
        eIap3,
        eIap4,
        eIap5,
        eExit = 1101,
    }

    /// <summary>
    /// SVG parts of one pack, plus cost and reward copied from the database by RefreshItems.
    /// </summary>
    private class PackItem
    {
        public SVGEntity m_Root;
        public SVGImage m_Icon;
        public SVGText m_Title;
        public SVGText m_Price;
        public SVGEntity m_Banner;
        public SVGText m_BannerText;
        public int m_PremiumCost;
        public int m_CoinReward;
        public SVGParticleSystem m_Particles;
    }

    System.Collections.Generic.List<PackItem> m_Items = new List<PackItem>();

    public override bool Instance()
    {
        bool res = base.Instance();

        // No end condition: the loop stops at the first missing PackN, so packs must be numbered
        // from 0 without gaps.
        for (int i = 0; ; i++)
        {
            SVGEntity root = GetSVGResource().Find("Pack" + i);
            if (root != null)
            {
                PackItem item = new PackItem();
                item.m_Root = root;
                item.m_Icon = root.Find(root, "Icon", typeof(SVGImage)) as SVGImage;
                item.m_Title = root.Find(root, "Title", typeof(SVGText)) as SVGText;
                item.m_Price = root.Find(root, "Price", typeof(SVGText)) as SVGText;
                item.m_Banner = root.Find(root, "OfferBanner", typeof(SVGEntity));
                item.m_BannerText = root.Find(root, "BannerText", typeof(SVGText)) as SVGText;

                m_Items.Add(item);

                if (item.m_Particles == null)
                {
                    // Each pack gets its own particle system, parented to its root at local origin
                    // and triggered once here.
                    item.m_Particles = new SVGParticleSystem();
                    item.m_Root.AddChild(item.m_Particles);

                    item.m_Particles.SetPosition(new UnityEngine.Vector4(0, 0));
                    item.m_Particles.LoadSystem("2DVFX/IAPStoreParticles");
                    item.m_Particles.Trigger();
                }
            }
            else
            {
                break;
            }
        }

        return res;
    }

    public override void EnterPage()
    {
        RefreshItems();

        ClearScalePopEntryQueue();

        for (int i = 0; i < m_Items.Count; i++)
        {
            // Delays grow by 0.05 per pack, 0.1, 0.15, 0.2 and so on; the fifth argument is true
            // only for the last pack.
            QueueScalePopEntry(m_Items[i].m_Root, new UnityEngine.Vector2(0, 0), m_Items[i].m_Root.GetScale(), 0.1f + i * 0.05f, i == m_Items.Count - 1, 0.3f);
        }

        base.EnterPage();
    }

    public override bool ExitPage(eMenuAction action = eMenuAction.eAction_Select)
    {
        if (!base.ExitPage(action))
        {
            return false;
        }
        // The page will not exit while the particle layer reports pending premium above zero.
        if (MenuLayerParticles.GetInstance() != null &&
            MenuLayerParticles.GetInstance().GetPendingPremium() > 0)
        {
            return false;
        }

        return true;
    }

    public override void Process()
    {
        base.Process();

        if (!HasFocus())
            return;

        int menuAction = MenuRoot.Instance().GetMenuVars().MenuEvent;
        if (menuAction != (int)eMenuAction.eAction_None)
        {
            switch ((MenuAction)menuAction)
            {
                case MenuAction.eIap0:
                case MenuAction.eIap1:
                case MenuAction.eIap2:
                case MenuAction.eIap3:
                case MenuAction.eIap4:
                case MenuAction.eIap5:
                    {
                        // For example event 1112 gives index 2, the third pack.
                        int index = menuAction - (int)MenuAction.eIap0;
                        // Equal premium is enough: a cost of 50 with 50 premium succeeds and
                        // leaves 0.
                        if (Economy.Instance().Premium >= m_Items[index].m_PremiumCost)
                        {
                            Economy.Instance().Premium -= m_Items[index].m_PremiumCost;

                            // With the particle layer present, coins go through AwardCoins from
                            // the pack's world position; without it they are added to Economy
                            // directly.
                            if (MenuLayerParticles.GetInstance() != null)
                            {
                                MenuLayerParticles.GetInstance().AwardCoins(m_Items[index].m_CoinReward, m_Items[index].m_Root.GetWorldPosition(), 75f);
                            }
                            else
                            {
                                Economy.Instance().Coins = Economy.Instance().Coins + m_Items[index].m_CoinReward;
                            }
                        }

                        else
                        {
                            GoToStorePopup();
                        }

                        // Cleared on both outcomes and returned, so each purchase event is handled
                        // once.
                        MenuRoot.Instance().GetMenuVars().MenuEvent = (int)eMenuAction.eAction_None;
                        return;
                    }

                case MenuAction.eExit:

                    MenuRoot.Instance().StartMenu("HUD", false);
                    MenuRoot.Instance().GetMenuVars().MenuEvent = (int)eMenuAction.eAction_None;
                    break;
            }
        }
    }

    public void GoToStorePopup()
    {
        MenuLayerGenericPopup.PopupData data = new MenuLayerGenericPopup.PopupData();
        data.m_Title = "NotEnoughPremium";
        data.m_Message = DictionaryManager.GetPhraseFromDefultDictionary("NotEnoughPremiumPopup");
        data.AddOption("No", null, "SVG/PNG/Lozenge_Button.png");
        // Only Yes carries a callback; No passes null.
        data.AddOption("Yes", GoToStore, "SVG/PNG/Lozenge_ButtonGreen.png");
        MenuLayerGenericPopup.QueuePopup(data);
    }

    public void GoToStore(object o = null)
    {
        MenuRoot.Instance().StartMenu("IAP", false);
    }

    private void RefreshItems()
    {
        // Database entries map to packs by index; entries beyond the pack count are not shown, and
        // packs with no entry are hidden.
        List<CoinPackData> items = CoinPackDatabase.Instance().GetProductData();
        string COINSTR = DictionaryManager.GetPhraseFromDefultDictionary("Coins");
        for (int i = 0; i < m_Items.Count; i++)
        {
            if (items.Count > i)
            {
                CoinPackData item = items[i];
                
                m_Items[i].m_Root.SetVisible(true);
                m_Items[i].m_Title.SetText(item.m_NumCoins + " " + COINSTR);
                m_Items[i].m_Price.SetText(item.m_PremiumCost.ToString());

                if (!string.IsNullOrEmpty(item.m_BonusTag))
                {
                    m_Items[i].m_Banner.SetVisible(true);
                    string bannerCopy = DictionaryManager.GetPhraseFromDefultDictionary(item.m_BonusTag);
                    // The banner phrase is a format string filled with the bonus percent.
                    m_Items[i].m_BannerText.SetText(string.Format(bannerCopy, item.m_BonusPercent));
                }
                else
                {
                    m_Items[i].m_Banner.SetVisible(false);
                }

                // Cached so Process charges and awards the values shown on screen.
                m_Items[i].m_PremiumCost = item.m_PremiumCost;
                m_Items[i].m_CoinReward = item.m_NumCoins;
            }
            else
            {
                m_Items[i].m_Root.SetVisible(false);
            }
        }

        m_PopupsModifyOpacity = true;
    }


}
