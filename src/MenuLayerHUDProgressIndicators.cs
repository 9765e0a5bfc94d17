/*
 * Places and animates the HUD overlays that hang over the game world: harvest buttons, progress
 * bars, health bars, rising claim texts, flying resource and XP icons, building labels, one
 * character message bubble and a camp fire quest counter. Instance scans the SVG resource for
 * numbered template elements and fills a list for each kind. On each Process call the Update
 * methods decide which buildings or store entries need an overlay, mark those elements active and
 * then handle taps. LateProcess projects each element's world position through the camera into SVG
 * space, scales it by zoom and fades it, moving faded-out elements back to their free lists. Claim
 * icons, flying resources, building labels and the auto-sell cache are static so the static entry
 * points need no instance, but they stay empty until Instance has run.
 */
using UnityEngine;
using System.Collections.Generic;
using Jet;
using Jet.SVG;

/// <summary>
/// Uses the inherited SVG resource, focus state, sub-animation player and WorldSpaceToSVGSpace
/// projection throughout; every overlay here is a pooled SVG element, not a created one.
/// </summary>
public class MenuLayerHUDProgressIndicators : MenuLayerHUDBase
{
    /// <summary>
    /// Hides by detaching m_Root from its parent rather than only toggling visibility, and shows by
    /// reattaching it; m_Hidden turns a repeated Hide or Show into a no-op.
    /// </summary>
    public class FloatingUI
    {
        public SVGEntity m_Root;
        bool m_Hidden = false;

        /// <summary>
        /// Cached on the first Hide and kept afterwards, so Show can only reattach after Hide has
        /// run once; because m_Hidden starts false, Show on a never-hidden element just returns.
        /// </summary>
        SVGEntity m_Parent;

        public void Hide()
        {
            if (m_Hidden)
            {
                return;
            }
            if (m_Parent == null)
            {
                m_Parent = m_Root.Parent();
            }
            m_Parent.RemoveChild(m_Root);
            m_Hidden = true;
        }

        public void Show()
        {
            if (!m_Hidden)
            {
                return;
            }
            m_Hidden = false;
            m_Parent.AddChild(m_Root);
        }
    }

    /// <summary>
    /// Pooled progress overlay tied to one building; UpdateProgressBars sets m_Active again on
    /// every Process, and LateProcess moves m_ActiveTimer towards 1 or 0 at 3 per second to fade
    /// it.
    /// </summary>
    public class ProgressBar : FloatingUI
    {
        public Building m_Building = null;
        public SVGImage m_Icon = null;
        public SVGText m_TimeVal = null;
        public SVGEntity m_BarAnimationScaleNull = null;
        public bool m_Active = false;
        public float m_ActiveTimer = 0.0f;
        public Vector3 m_WorldPos = new Vector3();
        public string m_CurrentIcon = string.Empty;

        /// <summary>
        /// Calls SetTexture only when the path differs from the cached one, so calling this every
        /// frame costs just a string comparison.
        /// </summary>
        public void SetIcon(string imagePath)
        {
            if (m_CurrentIcon == imagePath)
            {
                return;
            }
            m_CurrentIcon = imagePath;
            m_Icon.SetTexture(imagePath);
        }
    };

    /// <summary>
    /// Health bars have no free list: all of them sit in m_HealthBars, and only the first
    /// m_NumHealthBarsUsed are in use after the latest UpdateHealthBars.
    /// </summary>
    public class HealthBar : FloatingUI
    {
        public Building m_Building = null;
        public SVGEntity m_BarAnimationScaleNull = null;
        public SVGEntity m_HealthBarFill = null;
        public SVGEntity m_DamagedIcon = null;
        public SVGEntity m_DamagedIconBG = null;
        public SVGEntity m_BarBG = null;
        public Vector3 m_WorldPos = new Vector3();
    };

    /// <summary>
    /// Tappable harvest overlay owned either by a building (m_Building) or by a store
    /// pending-resource entry (m_StorePendingResources); owners are matched by reference, and
    /// HandleMenuActions checks m_Building first when routing a tap.
    /// </summary>
    public class HarvestItem : FloatingUI
    {
        public Building m_Building = null;
        public SVGText m_Label = null;
        public SVGPanel m_HarvestBG = null;
        public SVGText m_Number = null;
        public SVGImage m_Icon = null;
        public SVGEntity m_Button = null;
        public Store.PendingResources m_StorePendingResources = null;
        public bool m_Active = false;
        public float m_ActiveTimer = 0.0f;
        public Vector3 m_WorldPos = new Vector3();
        public string m_CurrentIcon = string.Empty;
        public const float m_HarvestIconPosY = -21.0f;
        public const float m_HarvestIconPosYWithNumber = -41.0f;

        public void RefreshBG()
        {
            RefreshBG(m_Label, m_HarvestBG);
        }

        /// <summary>
        /// Width is the label's text width plus 50, raised to at least 100, and the background's x
        /// scale is multiplied by that width over the panel's current width, then raised to at
        /// least 1. Example: text 30 wide gives 80, raised to 100; with a 200-wide panel and x
        /// scale 1.6, the ratio 0.5 gives 0.8, raised to 1. Empty text hides the background and
        /// leaves its scale alone.
        /// </summary>
        public static void RefreshBG(SVGText label, SVGPanel bg)
        {
            // size BG slightly bigger than label, and fit in number backing gfx too
            if (label.GetText().Length <= 0)
            {
                bg.SetVisible(false);
                return;
            }
            bg.SetVisible(true);
            SVGText text = label;
            Vector2 minBounds;
            Vector2 maxBounds;
            text.GetBounds(out minBounds, out maxBounds);
            SVGPanel panel = bg;
            Vector2 panelMinBounds;
            Vector2 panelMaxBounds;
            panel.GetBounds(out panelMinBounds, out panelMaxBounds);
            float width = (maxBounds.x - minBounds.x) + 50;
            if (width < 100)
            {
                width = 100;
            }
            float panelWidth = panelMaxBounds.x - panelMinBounds.x;
            float ratio = width / panelWidth;
            Vector4 scale = bg.GetScale();
            scale.x = scale.x * ratio;
            if (scale.x <= 1.0f)
            {
                scale.x = 1.0f;
            }
            bg.SetScale(scale);
        }

        /// <summary>
        /// Same caching as ProgressBar.SetIcon; m_CurrentIcon is reset to empty whenever an item
        /// goes back to the pool, so the next owner's first call always loads its texture.
        /// </summary>
        public void SetIcon(string imagePath)
        {
            if (m_CurrentIcon == imagePath)
            {
                return;
            }
            m_CurrentIcon = imagePath;
            m_Icon.SetTexture(imagePath);
        }
    };

    /// <summary>
    /// Pooled float-away element used both for resource icons with a count and for coloured text
    /// messages; UpdateClaimIcons raises and fades it until m_ActiveTime reaches m_Duration, then
    /// returns it to the pool.
    /// </summary>
    public class FloatAway : FloatingUI
    {
        public SVGText m_Number = null;
        public SVGImage m_Icon = null;
        public SVGText m_Text = null;
        public SVGEntity m_Highlight = null;
        public float m_ActiveTime = 0.0f;
        public float m_Duration = 0.0f;
        public Vector3 m_WorldPos = new Vector3();
    };

    public class CharacterMessage : FloatingUI
    {
        public SVGEntity m_MessageBubble;
        public bool m_Active = false;
        public PeopleManager.Person m_Person = null;
    };

    /// <summary>
    /// Pooled icon that travels from m_StartPos to the store or to the HUD XP point; LateProcess
    /// interpolates m_CurrentPos each frame and retires the icon once its progress reaches 1.
    /// </summary>
    public class FlyingResource : FloatingUI
    {
        public enum FlyingResourceType
        {
            eWorldVisual,
            eXPToHUD
        };
        public Vector3 m_StartPos = new Vector3();
        public Vector3 m_CurrentPos = new Vector3();
        public FlyingResourceType m_FlyingResourceType = FlyingResourceType.eWorldVisual;
        /// <summary>
        /// Countdown before the icon starts moving; LateProcess counts it down only once the item
        /// ahead of it in m_FlyingResourceUsed has reached zero, which spaces out launches.
        /// </summary>
        public float m_Delay = 0.0f;
        public float m_Timer = 0.0f;
        public int m_AwardXPOnFinish = 0;
        /// <summary>
        /// Divisors that turn m_Timer into 0..1 flight progress; since LateProcess advances m_Timer
        /// at 2.5 per second, a store flight lasts 2 / 2.5 = 0.8 s and an XP flight 5 / 2.5 = 2 s.
        /// </summary>
        public static float m_TimeToFlyResource = 2.0f;
        public static float m_TimeToXP = 5.0f;
        public Jet.SVG.SVGImage m_Image = null;

        /// <summary>
        /// Pooled items keep their previous state, so the trigger methods call this before reuse;
        /// the 0.05 s delay set here is what staggers icons launched together.
        /// </summary>
        public void Reset()
        {
            m_StartPos = new Vector3();
            m_CurrentPos = new Vector3();
            m_FlyingResourceType = FlyingResourceType.eWorldVisual;
            m_AwardXPOnFinish = 0;
            m_Timer = 0.0f;
            m_Delay = 0.05f;
        }
    };

    /// <summary>
    /// Quest counter floating above the camp fire; Process refreshes its text, icon and m_Enabled,
    /// and LateProcess shows and positions it.
    /// </summary>
    public class CampFireNotification : FloatingUI
    {
        public SVGText m_Label = null;
        public SVGImage m_Icon = null;
        public float m_RefreshTimer = 0.0f;
        public bool m_Enabled = false;
        /// <summary>
        /// -1 never equals a real count, so the first refresh always sets the icon texture.
        /// </summary>
        public int m_CompletedCount = -1;
    };

    SVGEntity m_CharacterMessages;
    /// <summary>
    /// Recounted from zero by each UpdateHealthBars; it also bounds the health bar loops in
    /// LateProcess and HandleMenuActions.
    /// </summary>
    int m_NumHealthBarsUsed = 0;
    /// <summary>
    /// Counts the store pending entries placed during one UpdateHarvestItems pass.
    /// </summary>
    int m_PendingResourcesAtStore = 0;
    /// <summary>
    /// The one reused bubble, built from CharacterMessage0 when the SVG has it.
    /// </summary>
    CharacterMessage m_CharacterMessageBubble = null;
    CampFireNotification m_CampFireNotification;

    /// <summary>
    /// Recomputed at the start of each focused Process; while it is true, health and progress bars
    /// fall back to the selected building only, and building harvest items are not shown.
    /// </summary>
    bool m_ContextMenuOpen = false;

    /// <summary>
    /// Each pooled element moves between the active list and the free list; Instance fills only the
    /// free list.
    /// </summary>
    List<ProgressBar> m_ProgressBars = new List<ProgressBar>();
    List<ProgressBar> m_ProgressBarsPool = new List<ProgressBar>();

    List<HarvestItem> m_HarvestItems = new List<HarvestItem>();
    List<HarvestItem> m_HarvestItemsPool = new List<HarvestItem>();

    List<HealthBar> m_HealthBars = new List<HealthBar>();

    /// <summary>
    /// Offset around the store for pending-resource items; ShowHarvestItem rebuilds it, and it is
    /// zeroed at the start of each UpdateHarvestItems.
    /// </summary>
    Vector3 m_StoreItemsOffset = new Vector3(0.0f, 0.0f, 0.0f);

    /// <summary>
    /// Static so ShowFloatAwayIcon and ShowFloatAwayText work without an instance; until Instance
    /// has filled the pool those calls find it empty and do nothing.
    /// </summary>
    static List<FloatAway> m_ClaimIconsPool = new List<FloatAway>();
    static List<FloatAway> m_ClaimIconsUsed = new List<FloatAway>();

    /// <summary>
    /// Static for TriggerResourceFlyToStore and TriggerXPFlyToHUD; the order of
    /// m_FlyingResourceUsed matters because each item's delay waits on the item before it.
    /// </summary>
    static List<FlyingResource> m_FlyingResourcePool = new List<FlyingResource>();
    static List<FlyingResource> m_FlyingResourceUsed = new List<FlyingResource>();

    /// <summary>
    /// Not a FloatingUI: it is shown and hidden only through SetVisible, and m_WorldPos is only
    /// read here, so whoever allocates a label has to set it.
    /// </summary>
    public class BuildingLabel
    {
        public Building m_Building;
        public SVGText m_Label;
        public SVGPanel m_BG;
        public SVGEntity m_Root;
        public Vector3 m_WorldPos = new Vector3();
    }
    /// <summary>
    /// AllocateBuildingLabel hands labels out and ReleaseBuildingLabel takes them back; LateProcess
    /// places only the labels in the active list.
    /// </summary>
    static List<BuildingLabel> m_ActiveBuildingLabel = new List<BuildingLabel>();
    static List<BuildingLabel> m_BuildingLabelPool = new List<BuildingLabel>();

    /// <summary>
    /// Each loop looks up ProgressBar0, ProgressBar1 and so on until the first missing index, so a
    /// pool holds as many templates as the SVG numbers consecutively, and a gap in the numbering
    /// ends the scan early. Child parts are found by name under each template root.
    /// </summary>
    public override bool Instance()
    {
        bool result = base.Instance();

        // progress bars
        SVGEntity svgProgressBar = null;
        int i = 0;
        while ((svgProgressBar = GetSVGResource().Find("ProgressBar" + i)) != null)
        {
            ProgressBar launcher = new ProgressBar();
            svgProgressBar.SetVisible(false);
            launcher.m_Root = svgProgressBar;
            SVGImage icon = svgProgressBar.Find(svgProgressBar,"Icon",typeof(SVGImage)) as SVGImage;
            SVGText time = svgProgressBar.Find(svgProgressBar,"TimeVal",typeof(SVGText)) as SVGText;
            SVGEntity barAnimationScale = svgProgressBar.Find(svgProgressBar,"BarAnimationScaleNull",typeof(SVGEntity));
            launcher.m_Icon = icon;
            launcher.m_TimeVal = time;
            launcher.m_BarAnimationScaleNull = barAnimationScale;
            // Detaches the template so it stays absent until Show; this first Hide is also what
            // caches the parent that Show needs to reattach it.
            launcher.Hide();
            m_ProgressBarsPool.Add(launcher);
            ++i;
        }

        // health bars
        i = 0;
        SVGEntity svgHealthBar = null;
        while ((svgHealthBar = GetSVGResource().Find("HealthBar" + i)) != null)
        {
            HealthBar launcher = new HealthBar();
            svgHealthBar.SetVisible(false);
            launcher.m_Root = svgHealthBar;
            SVGEntity barAnimationScale = svgHealthBar.Find(svgHealthBar, "HealthBarAnimationScaleNull", typeof(SVGEntity));
            SVGEntity barAlign = svgHealthBar.Find(svgHealthBar, "HealthBarFill", typeof(SVGEntity));
            launcher.m_BarAnimationScaleNull = barAnimationScale;
            launcher.m_HealthBarFill = barAlign;

            SVGEntity damagedIcon = svgHealthBar.Find(svgHealthBar, "DamagedIcon", typeof(SVGEntity));
            SVGEntity damagedIconBG = svgHealthBar.Find(svgHealthBar, "DamagedIconBG ", typeof(SVGEntity));
            launcher.m_BarBG = svgHealthBar.Find(svgHealthBar, "HealthBarBG", typeof(SVGEntity));
            launcher.m_DamagedIcon = damagedIcon;
            launcher.m_DamagedIconBG = damagedIconBG;
            launcher.Hide();
            // Health bars go straight into the index-addressed list rather than into a free list.
            m_HealthBars.Add(launcher);
            ++i;
        }

        // harvest items
        i = 0;
        SVGEntity svgHarvestItem = null;
        while ((svgHarvestItem = GetSVGResource().Find("HarvestItem" + i)) != null)
        {
            HarvestItem launcher = new HarvestItem();
            svgHarvestItem.SetVisible(false);
            launcher.m_Root = svgHarvestItem;
            SVGImage icon = svgHarvestItem.Find(svgHarvestItem, "harvestIcon", typeof(SVGImage)) as SVGImage;
            SVGText numberLabel = svgHarvestItem.Find(svgHarvestItem, "harvestNumber", typeof(SVGText)) as SVGText;
            SVGText label = svgHarvestItem.Find(svgHarvestItem, "harvestLabel", typeof(SVGText)) as SVGText;
            SVGEntity button = svgHarvestItem.Find(svgHarvestItem, "Button", typeof(SVGEntity));
            SVGPanel bg = svgHarvestItem.Find(svgHarvestItem, "harvestBG", typeof(SVGPanel)) as SVGPanel;
            launcher.m_Button = button;
            launcher.m_Number = numberLabel;
            launcher.m_Icon = icon;
            launcher.m_Label = label;
            launcher.m_HarvestBG = bg;
            launcher.Hide();
            m_HarvestItemsPool.Add(launcher);
            ++i;
        }

        // claim icon
        i = 0;
        SVGEntity svgClaimIcon = null;
        while ((svgClaimIcon = GetSVGResource().Find("ClaimItem" + i)) != null)
        {
            FloatAway launcher = new FloatAway();
            svgClaimIcon.SetVisible(false);
            launcher.m_Root = svgClaimIcon;
            launcher.m_Icon = svgClaimIcon.Find(svgClaimIcon, "claimIcon", typeof(SVGImage)) as SVGImage;
            launcher.m_Number = svgClaimIcon.Find(svgClaimIcon, "claimNumber", typeof(SVGText)) as SVGText;
            launcher.m_Text = svgClaimIcon.Find(svgClaimIcon, "claimText", typeof(SVGText)) as SVGText;
            launcher.m_Highlight = svgClaimIcon.Find(svgClaimIcon, "claimHighlight", typeof(SVGEntity));
            launcher.Hide();
            m_ClaimIconsPool.Add(launcher);
            ++i;
        }

        // flying resources
        i = 0;
        SVGEntity svgFy = null;
        while ((svgFy = GetSVGResource().Find("FlyingResource" + i)) != null)
        {
            FlyingResource launcher = new FlyingResource();
            svgFy.SetVisible(false);
            launcher.m_Root = svgFy;
            launcher.m_Image = svgFy.Find(svgFy, "FlyingResourceIcon", typeof(SVGImage)) as SVGImage;
            launcher.Hide();
            m_FlyingResourcePool.Add(launcher);
            ++i;
        }

        // labels
        i = 0;
        SVGEntity svgLabel = null;
        while((svgLabel = GetSVGResource().Find("BuildingLabel" + i)) != null)
        {
            BuildingLabel launcher = new BuildingLabel();
            svgLabel.SetVisible(false);
            launcher.m_Root = svgLabel;
            launcher.m_BG = svgLabel.Find(svgLabel, "BuildingLabelBG", typeof(SVGPanel)) as SVGPanel;
            launcher.m_Label = svgLabel.Find(svgLabel, "BuildingLabelText", typeof(SVGText)) as SVGText;
            // Building labels are hidden but not detached, since BuildingLabel has no Hide.
            m_BuildingLabelPool.Add(launcher);
            ++i;
        }

        SVGEntity svgCharacterMessage = null;
        if((svgCharacterMessage= GetSVGResource().Find("CharacterMessage0")) != null)
        {
            m_CharacterMessageBubble = new CharacterMessage();
            svgCharacterMessage.SetVisible(false);
            m_CharacterMessageBubble.m_Root = svgCharacterMessage;
            m_CharacterMessageBubble.m_MessageBubble = svgCharacterMessage.Find(svgCharacterMessage, "MessageBubble", typeof(SVGEntity));
        }
        // Parent group of the bubble; Process sets its visibility from the quest UI settings, and
        // HandleMenuActions hit-tests the bubble only while this group is visible.
        m_CharacterMessages = GetSVGResource().Find("CharacterMessages");

        SVGEntity svgNotification = null;
        if ((svgNotification = GetSVGResource().Find("CampFire_Notification_NULL")) != null)
        {
            m_CampFireNotification = new CampFireNotification();
            m_CampFireNotification.m_Root = svgNotification;
            // The label and icon are looked up across the whole SVG resource, not under the
            // notification root.
            m_CampFireNotification.m_Label = GetSVGResource().FindText("VAR:Tasks");
            m_CampFireNotification.m_Icon = GetSVGResource().FindImage("Quests");
            m_CampFireNotification.m_Root.SetVisible(false);
        }

        // Both quest events zero the refresh timer, so the counter is recomputed on the next
        // focused Process instead of after the 3 s wait.
        EventManager.Instance().RegisterForEvent(new CallBackManager.CallBackDelegate(this.OnQuestsUpdated), "qstClaim");
        EventManager.Instance().RegisterForEvent(new CallBackManager.CallBackDelegate(this.OnQuestsUpdated), "qstComp");

        GetSVGResource().Find("ProgressBars").SetShouldFlushText(true);


        return result;
    }

    public override void EnterPage()
    {
        base.EnterPage();
    }

    /// <summary>
    /// Fades harvest items out at 6 per second, double the normal rate, and returns false while any
    /// remain, so the exit completes only on a later call once all of them are back in the pool. An
    /// item at full opacity is gone after about 1/6 s.
    /// </summary>
    public override bool ExitPage(Jet.Menus.eMenuAction action = Jet.Menus.eMenuAction.eAction_Select)
    {
        // Runs backwards because finished items are removed by index inside the loop.
        for(int i = m_HarvestItems.Count - 1; i >= 0; --i)
        {
            m_HarvestItems[i].m_ActiveTimer -= Time.deltaTime  * 6.0f;
            m_HarvestItems[i].m_Root.SetOpacity(m_HarvestItems[i].m_ActiveTimer);
            if (m_HarvestItems[i].m_ActiveTimer <= 0.0f)
            {
                m_HarvestItems[i].m_Active = false;
                m_HarvestItems[i].m_ActiveTimer = 0.0f;
                m_HarvestItems[i].m_Root.SetVisible(false);
                m_HarvestItems[i].Hide();
                m_HarvestItems[i].m_Building = null;

                m_HarvestItems[i].m_CurrentIcon = string.Empty;
                m_HarvestItemsPool.Add(m_HarvestItems[i]);
                m_HarvestItems.RemoveAt(i);
            }
        }

        if (m_HarvestItems.Count > 0) // lets get rid of those before we exit
        {
            return false;
        }


        // The base exit runs only after every harvest item has been retired.
        if(!base.ExitPage(action))
        {
            return false;
        }

        return true;
    }

    public override bool Animate()
    {
        bool animate = base.Animate();

        return animate;
    }

    /// <summary>
    /// The Update methods decide which overlays are wanted and HandleMenuActions consumes taps;
    /// positioning and fading are left to LateProcess.
    /// </summary>
    public override void Process()
    {
        base.Process();

        // Without focus, only the harvest items are faded out at 6 per second and retired at zero;
        // no other overlay is updated and no tap is handled.
        if (!HasFocus())
        {
            for (int i = m_HarvestItems.Count -1; i >= 0; --i)
            {
                m_HarvestItems[i].m_ActiveTimer -= Time.deltaTime * 6.0f;
                m_HarvestItems[i].m_Root.SetOpacity(m_HarvestItems[i].m_ActiveTimer);
                if (m_HarvestItems[i].m_ActiveTimer <= 0.0f)
                {
                    m_HarvestItems[i].m_Active = false;
                    m_HarvestItems[i].m_ActiveTimer = 0.0f;
                    m_HarvestItems[i].m_Root.SetVisible(false);
                    m_HarvestItems[i].Hide();
                    m_HarvestItems[i].m_Building = null;

                    m_HarvestItems[i].m_CurrentIcon = string.Empty;
                    m_HarvestItemsPool.Add(m_HarvestItems[i]);
                    m_HarvestItems.RemoveAt(i);
                }
            }

            return;
        }
        
        // Nothing past this point runs until the world has finished loading.
        if (!GameWorld.GetInstance().IsFullyLoaded())
        {
            return;
        }

        m_ContextMenuOpen = false;
        if (GameWorld.GetInstance().GetSelectedBuilding() != null && GameWorld.GetInstance().GetSelectedBuilding().IsShowingContextMenu())
        {
            m_ContextMenuOpen = true;
        }


        // Each Update first clears or recounts its active flags and then marks what is needed now,
        // so anything not marked again starts fading in LateProcess.
        UpdateHealthBars();
        UpdateProgressBars();
        UpdateHarvestItems();
        UpdateClaimIcons();
        UpdateMessageBubbles();

        // Runs after the updates so taps are tested against this frame's active elements and bar
        // count.
        HandleMenuActions();

        // The whole bubble group follows the quest system's visibility flag for character
        // messages.
        m_CharacterMessages.SetVisible(QuestManager.Instance().GetElementVisibility(UIElement.eIndicators_CharacterMessages));

        CampFire campFire = CampFire.GetInstance();
        // No camp fire disables the notification, and LateProcess then hides its root.
        if(campFire == null)
        {
            m_CampFireNotification.m_Enabled = false;
        }
        else
        {
            // The timer runs only while the quest system allows the notification, so the counts
            // stay frozen otherwise.
            if(QuestManager.Instance().GetElementVisibility(UIElement.eHUDCampFire_Notification))
            {
                m_CampFireNotification.m_RefreshTimer -= Time.deltaTime;
                if(m_CampFireNotification.m_RefreshTimer <= 0.0f)
                {
                    // Counts are recomputed at most once every 3 s unless OnQuestsUpdated zeroes
                    // the timer.
                    m_CampFireNotification.m_RefreshTimer = 3.0f;

                    List<QuestType> quests = new List<QuestType>(QuestManager.Instance().GetActiveQuests());
                    int questCount = 0;
                    int questCompletedCount = 0;
                    for (int i = 0; i < quests.Count; ++i)
                    {
                        QuestType quest = quests[i];
                        if (quest is QuestTypeWait)
                        {
                            // dont display wait tasks
                            continue; 
                        }
                        if (quest.IsComplete())
                        {
                            questCompletedCount++;
                        }
                        questCount++;
                    }

                    // Wait quests are left out of both counts. Example: three non-wait quests with
                    // one complete gives the label "1/3" and enables the notification, unless the
                    // camp fire has a harvest action, which disables it anyway.
                    m_CampFireNotification.m_Enabled = questCount > 0;
                    if (campFire.HasHarvestAction())
                    {
                        m_CampFireNotification.m_Enabled = false;
                    }
                    m_CampFireNotification.m_Label.SetText(questCompletedCount + "/" + questCount);

                    // The icon texture changes only when the completed count changes: one texture
                    // for zero completed, another for one or more.
                    if (questCompletedCount != m_CampFireNotification.m_CompletedCount)
                    {
                        m_CampFireNotification.m_Icon.SetTexture(questCompletedCount > 0 ? "QuestsDone.png" : "Quests.png");
                    }
                    m_CampFireNotification.m_CompletedCount = questCompletedCount;
                }
            }
        }

        // Auto-sell amounts collected since the last frame are shown as one red float-away text
        // per name tag, formatted with the summed amount and the phrase for that tag.
        if(m_CachedAutoSellText.Count > 0)
        {
            string floatingText = DictionaryManager.Instance().GetDictionary().GetPhrase("BuildingAutoSellFloatAway");
            foreach (var cachedData in m_CachedAutoSellText)
            {
                string s = string.Format(floatingText, cachedData.Value.m_Amount, DictionaryManager.GetPhraseFromDefultDictionary(cachedData.Key));
                ShowFloatAwayText(cachedData.Value.m_Building, s, FloatAwayStyle.eErrorMessage);
            }
            // Cleared after showing so each collected amount appears once.
            m_CachedAutoSellText.Clear();
        }
    }

    /// <summary>
    /// Bails out until the camera, economy and fully loaded world exist, then projects every active
    /// overlay into SVG space for the current camera and runs the fades and flights.
    /// </summary>
    public override void LateProcess()
    {
        base.LateProcess();

        if(CameraController.GetInstance() == null)
        {
            return;
        }
        if(Singleton<Economy>.Instance() == null)
        {
            return;
        }
        if(GameWorld.GetInstance() == null || !GameWorld.GetInstance().IsFullyLoaded())
        {
            return;
        }

        // ScaleT shrinks overlays as the camera zooms: zoom ratio 0 gives 1, 0.5 gives 0.725 and 1
        // gives 0.45.
        float ZoomT = CameraController.GetInstance().GetZoomRatio();
        float ScaleT = Mathf.Lerp(1.0f, 0.45f, ZoomT);

        Camera camera = CameraController.GetInstance().GetCamera();
        if(camera == null)
        {
            Jet.Debug.LogError("Null camera?");
            return;
        }
        // Swings between 0.85 and 1.0 with the absolute sine of level time, so harvest icons scale
        // between 0.425 and 0.5.
        float pulsateT = (0.85f + Mathf.Abs(Mathf.Sin(Time.timeSinceLevelLoad)) * (1.0f - 0.85f)); //used to slightly animate object

        // =================================================================================== HARVEST ICONS
        for (int i = m_HarvestItems.Count - 1; i >= 0; --i) 
        {
            HarvestItem item = m_HarvestItems[i];
            // Harvest items keep a root scale of 1 whatever the zoom; only the icon pulses.
            Vector2 svgPos = WorldSpaceToSVGSpace(item.m_WorldPos, camera);
            item.m_Root.SetPosition(svgPos);
            item.m_Root.SetScale(1.0f);

            item.m_Icon.SetScale(pulsateT * 0.5f); // scale constantly for pulsate
            if (item.m_Active)
            {
                // Active items fade in at 3 per second, capped at 1, so a new item reaches full
                // opacity after 1/3 s.
                item.m_ActiveTimer = Mathf.Clamp(item.m_ActiveTimer + (Time.deltaTime * 3.0f), 0.0f, 1.0f);
                item.m_Root.SetOpacity(item.m_ActiveTimer);
            }
            else
            {
                // Inactive items fade out at the same rate while GetScalePop shapes their scale
                // from the falling timer.
                item.m_ActiveTimer -= Time.deltaTime * 3.0f;
                item.m_Root.SetOpacity(item.m_ActiveTimer);
                item.m_Root.SetScale(GetScalePop(item.m_ActiveTimer));

                // At zero the item is detached, unbound and its icon cache cleared before it goes
                // back to the pool, so a reused item starts clean.
                if (item.m_ActiveTimer <= 0.0f)
                {
                    item.m_ActiveTimer = 0.0f;
                    item.m_Root.SetVisible(false);
                    item.Hide();
                    item.m_Building = null;

                    item.m_CurrentIcon = string.Empty;
                    item.m_Root.SetScale(1.0f);
                    m_HarvestItemsPool.Add(item);
                    m_HarvestItems.RemoveAt(i);
                }
            }
        }
        // =================================================================================== PROGRESS BARS 
        for (int i = 0; i < m_ProgressBars.Count; ++i)
        {
            // Progress bars follow the zoom scale, unlike harvest items.
            ProgressBar bar = m_ProgressBars[i];
            Vector2 svgPos = WorldSpaceToSVGSpace(bar.m_WorldPos, camera);
            bar.m_Root.SetPosition(svgPos);
            bar.m_Root.SetScale(ScaleT);

            // Opacity stays 0 until the timer passes this value, then rises linearly to 1.
            float fadeStartPercent = 0.5f;

            // Example: 0.1 s after activation the timer is 0.3 and the bar is invisible; at 0.25 s
            // the timer is 0.75 and opacity is (0.75 - 0.5) / 0.5 = 0.5; full opacity comes at 1/3
            // s.
            if (bar.m_Active)
            {
                bar.m_ActiveTimer = Mathf.Clamp(bar.m_ActiveTimer + (Time.deltaTime * 3.0f), 0.0f, 1.0f);
                if(bar.m_ActiveTimer < fadeStartPercent)
                {
                    bar.m_Root.SetOpacity(0.0f);
                }
                else
                {
                    bar.m_Root.SetOpacity((bar.m_ActiveTimer - fadeStartPercent) / (1.0f - fadeStartPercent));
                }
            }
            else
            {
                bar.m_ActiveTimer -= Time.deltaTime * 3.0f;
                if (bar.m_ActiveTimer < fadeStartPercent)
                {
                    bar.m_Root.SetOpacity(0.0f);
                }
                else
                {
                    bar.m_Root.SetOpacity((bar.m_ActiveTimer - fadeStartPercent) / (1.0f - fadeStartPercent));
                }
                // Reaching zero unbinds the bar and moves it from the active list to the pool.
                if (bar.m_ActiveTimer <= 0.0f)
                {
                    bar.m_ActiveTimer = 0.0f;
                    bar.m_Root.SetVisible(false);
                    bar.Hide();
                    bar.m_Building = null;
                    m_ProgressBarsPool.Add(m_ProgressBars[i]);
                    m_ProgressBars.RemoveAt(i);
                }
            }
        }

        // =================================================================================== HEALTH BARS
        for (int i = 0; i < m_NumHealthBarsUsed; ++i)
        {
            // Only the first m_NumHealthBarsUsed bars are placed; UpdateHealthBars has already
            // hidden the rest.
            HealthBar healthBar = m_HealthBars[i];
            Vector2 svgPos = WorldSpaceToSVGSpace(healthBar.m_WorldPos, camera);
            healthBar.m_Root.SetPosition(svgPos);
            healthBar.m_Root.SetScale(ScaleT);
        }

        // ================================================================================= CLAIM ICONS
        for (int i = 0; i < m_ClaimIconsUsed.Count; ++i)
        {
            FloatAway claimIcon = m_ClaimIconsUsed[i];
            Vector2 svgPos = WorldSpaceToSVGSpace(claimIcon.m_WorldPos, camera);
            claimIcon.m_Root.SetPosition(svgPos);
            claimIcon.m_Root.SetScale(ScaleT);
        }

        // Labels sit 150 SVG units above the projected point, scaled with zoom, so at ScaleT 0.45
        // the gap is 67.5.
        Vector2 BuildingLabelWorldOffset = new Vector2(0.0f, 150.0f) * ScaleT;
        // ============================================================ BUILDING LABELS
        for(int i = 0; i < m_ActiveBuildingLabel.Count; ++i)
        {
            // Minimal UI hides every active label each frame without releasing it.
            if(PlayerProfile.Instance().MinimalUI)
            {
                m_ActiveBuildingLabel[i].m_Root.SetVisible(false);
            }
            else
            {
                Vector2 svgPos = WorldSpaceToSVGSpace(m_ActiveBuildingLabel[i].m_WorldPos, camera);
                m_ActiveBuildingLabel[i].m_Root.SetPosition(svgPos + BuildingLabelWorldOffset);
                m_ActiveBuildingLabel[i].m_Root.SetScale(ScaleT);
                m_ActiveBuildingLabel[i].m_Root.SetVisible(true);
            }
        }
        // ============================================================ CHARACTER MESSAGE BUBBLE
        if(m_CharacterMessageBubble != null)
        {
            if(m_CharacterMessageBubble.m_Active)
            {
                if(m_CharacterMessageBubble.m_Person != null)
                {
                    AICharacter character = m_CharacterMessageBubble.m_Person.m_AICharacter;
                    // The bubble tracks a point 1.15 units above the character and is deactivated
                    // once the character is missing or inside a building.
                    if (character != null && !character.IsInsideBuilding())
                    {
                        Vector2 svgPos = WorldSpaceToSVGSpace(character.transform.position + new Vector3(0.0f, 1.15f, 0.0f), camera);
                        m_CharacterMessageBubble.m_Root.SetPosition(svgPos);
                    }
                    else
                    {
                        m_CharacterMessageBubble.m_Active = false;
                    }
                }
                else
                {
                    m_CharacterMessageBubble.m_Active = false;
                }

                // Scales from 1 at no zoom down to 0.3 at full zoom, shrinking faster than the
                // other overlays.
                float bubbleScale = Mathf.Lerp(1.0f, 0.3f, ZoomT);
                m_CharacterMessageBubble.m_Root.SetScale(bubbleScale);
            }
            // Visibility follows m_Active only once sub-animation 0 has finished, so a
            // CharMessage_Out sequence can play before the bubble disappears.
            if(GetSubAnimationPlayer(0).Finished())
            {
                m_CharacterMessageBubble.m_Root.SetVisible(m_CharacterMessageBubble.m_Active);
            }
        }

        CampFire campFire = CampFire.GetInstance();
        // The notification shows 4 units above the camp fire, but not while the camp fire's own
        // context menu is open.
        if (campFire != null && m_CampFireNotification.m_Enabled && !campFire.IsShowingContextMenu())
        {
            m_CampFireNotification.m_Root.SetVisible(true);
            m_CampFireNotification.m_Root.SetPosition(WorldSpaceToSVGSpace(campFire.transform.position + new Vector3(0.0f, 4.0f, 0.0f), camera));
        }
        else
        {
            m_CampFireNotification.m_Root.SetVisible(false);
        }



        // =========================================  flying resources 
        Vector3 StorePos = new Vector3();
        // Without a store, store-bound icons fly towards the world origin.
        if (Store.GetInstance() != null)
        {
            StorePos = Store.GetInstance().transform.position + new Vector3(0.0f,1.0f,0.0f);
        }
        for (int i = m_FlyingResourceUsed.Count - 1; i >= 0; --i)
        {
            // Walks backwards so finished icons can be removed by index.
            FlyingResource flyingResource = m_FlyingResourceUsed[i];
            Vector3 endPos = new Vector3();
            switch(flyingResource.m_FlyingResourceType)
            {
                case FlyingResource.FlyingResourceType.eWorldVisual:
                    endPos = StorePos;
                    break;
                case FlyingResource.FlyingResourceType.eXPToHUD:
                    endPos = MenuLayerHUD.s_XPCollectWorldPos;
                    break;
            }
            // handle resource sending with delay to space them out a little
            if (i == 0)
            {
                // The head of the list never waits; each later item counts its delay down only
                // once its predecessor's delay has reached zero, so launches are spaced about 0.05
                // s apart.
                flyingResource.m_Delay = 0.0f;
            }
            else if(i > 0)
            {
                if(m_FlyingResourceUsed[i-1].m_Delay <= 0.0f)
                {
                    flyingResource.m_Delay -= Time.deltaTime;
                    if (flyingResource.m_Delay < 0.0f)
                    {
                        flyingResource.m_Delay = 0.0f;
                    }
                }
            }

            Vector3 offset = endPos - flyingResource.m_CurrentPos;
            float distance = offset.magnitude;

            float t = 0.0f;
            
            float speed = 2.5f;

            // While an item is still delayed, t stays 0 and it is drawn at its start point.
            if (flyingResource.m_Delay <= 0.0f)
            {
                flyingResource.m_Timer += Time.deltaTime * speed;
                if(flyingResource.m_FlyingResourceType == FlyingResource.FlyingResourceType.eXPToHUD)
                {
                    t = flyingResource.m_Timer / FlyingResource.m_TimeToXP;
                }
                else
                {
                    t = flyingResource.m_Timer / FlyingResource.m_TimeToFlyResource;
                }
            }

            // Arrival returns the icon to the pool before any reward or store effect, and a
            // store-bound arrival makes the store pop and play a sound.
            if (t >= 1.0f)
            {
                if(flyingResource.m_AwardXPOnFinish > 0)
                {
                    // XP-to-HUD flights add their XP only here, on arrival.
                    Singleton<Economy>.Instance().Xp += flyingResource.m_AwardXPOnFinish;
                }

                flyingResource.m_Root.SetVisible(false);
                m_FlyingResourcePool.Add(flyingResource);
                m_FlyingResourceUsed.RemoveAt(i);
                if (flyingResource.m_FlyingResourceType == FlyingResource.FlyingResourceType.eWorldVisual)
                {
                    if (Store.GetInstance() != null)
                    {
                        Store.GetInstance().TriggerScalePop();
                        AudioManager.Instance().PlaySFX("SFX_StorePop");
                    }
                }
            }
            else
            { 
                // Cubic ease-in-out, so the icon starts and ends slowly along the straight line
                // from start to end.
                t = MathUtils.Easing.EaseInOut(t, MathUtils.EasingType.Cubic);
                flyingResource.m_Root.SetVisible(true);
                flyingResource.m_CurrentPos = Vector3.Lerp(flyingResource.m_StartPos, endPos, t);
                Vector3 worldPos = flyingResource.m_CurrentPos;

                // The scale rises from 0 to 1 over the first half of the eased progress and falls
                // back to 0 over the second half, then maps to 0.2..0.7. Example: t 0.25 gives 0.5
                // and a scale of 0.45, t 0.5 gives 0.7, and t 0.75 gives 0.45 again.
                float scale = t;
                if(scale <= 0.5f)
                {
                    scale /= 0.5f;
                }
                else
                {
                    scale -= 0.5f;
                    scale /= 0.5f;
                    scale = 1.0f - scale;
                }
                flyingResource.m_Root.SetVisible(t > 0.01f);
                flyingResource.m_Root.SetOpacity(Mathf.Clamp(0.0f, 1.0f, t / 0.3f));
                flyingResource.m_Root.SetScale(scale * 0.5f + 0.2f);

                Vector2 svgPos = WorldSpaceToSVGSpace(worldPos, camera);

                flyingResource.m_Root.SetPosition(svgPos);
            }
        }
    }

    /// <summary>
    /// Clears every harvest item's m_Active, then re-marks the ones still needed; unmarked items
    /// fade out in LateProcess.
    /// </summary>
    void UpdateHarvestItems()
    {
        m_PendingResourcesAtStore = 0;
        m_StoreItemsOffset = new Vector3(0.0f, 0.0f, 0.0f);
        for (int i = 0; i < m_HarvestItems.Count; ++i)
        {
            m_HarvestItems[i].m_Active = false;
        }

        // Building harvest items are skipped entirely while a context menu or the build menu is
        // open.
        if (!m_ContextMenuOpen && !MenuLayerHUDBuildMenu.IsOpen())
        {
            List<Building> harvestableBuildings = GameWorld.GetInstance().GetHarvestableBuildings();
            
            for (int i = 0; i < harvestableBuildings.Count; ++i)
            {
                ShowHarvestItem(harvestableBuildings[i]);
            }
        }

        // Store entries appear regardless of context menus, but not while the build menu is open.
        if (!MenuLayerHUDBuildMenu.IsOpen())
        {
            Store store = Store.GetInstance();
            if (store != null)
            {
                Dictionary<string, Store.PendingResources> pendingResources = Store.GetInstance().GetPendingResources();
                foreach (var p in pendingResources)
                {
                    // Pending entries (last argument false) are arranged around the store; carried
                    // entries keep the position given by the entry. Both pass hideName true, so
                    // the label is blank and RefreshBG hides the background.
                    ShowHarvestItem(p.Value, p.Key, true, false);
                }

                Dictionary<string, Store.PendingResources> carryResources = Store.GetInstance().GetCarryingResources();
                foreach (var p in carryResources)
                {
                    ShowHarvestItem(p.Value, p.Key, true, true);
                }
            }
        }
    }


    /// <summary>
    /// Finds or takes an item for one store entry, binds it by reference, and each call refreshes
    /// its count, position and label. Nothing happens while the store shows its context menu, or
    /// when the pool is empty and no item is bound to this entry.
    /// </summary>
    void ShowHarvestItem(Store.PendingResources p, string id, bool hideName, bool onWayToStore = false)
    {
        if (!Store.GetInstance().IsShowingContextMenu())
        {
            HarvestItem item = null;
            // Reuses the item already bound to this exact entry object, so its fade state carries
            // over between frames.
            for (int i = 0; i < m_HarvestItems.Count; ++i)
            {
                // find one associated with this pending resources
                if (m_HarvestItems[i].m_StorePendingResources == p)
                {
                    item = m_HarvestItems[i];
                    break;
                }
            }
            if (item == null)
            {
                // grab one from the pool
                if (m_HarvestItemsPool.Count > 0)
                {
                    // Takes from the front of the pool; the building binding is cleared because
                    // HandleMenuActions routes taps by m_Building first.
                    item = m_HarvestItemsPool[0];
                    m_HarvestItemsPool.RemoveAt(0);
                    m_HarvestItems.Add(item);
                    item.m_Building = null;
                    item.m_StorePendingResources = p;
                    item.m_CurrentIcon = string.Empty;

                    // The resource icon is set through the economy here, only when an item is
                    // first taken from the pool.
                    Singleton<Economy>.Instance().SetHUDResourceIcon(item.m_Icon, p.m_Resource);
                    item.Show();
                }
            }
            if (item == null)
            {
                return;
            }
            item.m_Active = true;
            item.m_Root.SetVisible(true);
            // The entry's position plus 2 units up; for entries waiting at the store this is
            // replaced just below.
            item.m_WorldPos = p.m_Position + new Vector3(0.0f, 2.0f, 0.0f);

            // Store items always show their count, so the icon is moved to the lower of the two Y
            // positions.
            item.m_Number.SetText(p.GetCount().ToString());
            item.m_Icon.SetPositionY(HarvestItem.m_HarvestIconPosYWithNumber);

            if(p != null && !onWayToStore) // this is a resource carry back to store? 
            {
                // The store offset is (2.7, 0, 2.7) times the entry's scale, turned by its yaw in
                // degrees. Example: scale 1 and a yaw of 90 turn (2.7, 0, 2.7) into (2.7, 0,
                // -2.7), placed 1 unit above the store.
                m_StoreItemsOffset = new Vector3(2.7f, 0.0f, 2.7f) * p.m_StorePositionScale;
                m_StoreItemsOffset = Quaternion.Euler(0.0f, p.m_StorePosition, 0.0f) * m_StoreItemsOffset;
                item.m_WorldPos = Store.GetInstance().transform.position + new Vector3(0.0f, 1.0f, 0.0f) + m_StoreItemsOffset;
                // Counts the items placed at the store in this pass and restarts after passing 5.
                m_PendingResourcesAtStore++;
                if(m_PendingResourcesAtStore > 5)
                {
                    m_StoreItemsOffset.x = 1.0f;
                    m_StoreItemsOffset.z -= 2.0f;

                    m_PendingResourcesAtStore = 0;
                }
                item.m_Button.SetShouldFlushText(true);
            }

            // An empty label makes RefreshBG hide the background; otherwise the label shows the
            // resource's text tag.
            if (hideName)
            {
                item.m_Label.SetText(string.Empty);
            }
            else
            {
                item.m_Label.SetTextTag(p.m_Resource);
            }
            item.RefreshBG();
        }
    }

    /// <summary>
    /// Binds a harvest item to a building, reusing the one already bound to it or taking one from
    /// the pool; when the pool is empty the building gets no item.
    /// </summary>
    void ShowHarvestItem(Building b)
    {
        // A building whose context menu is open, or a destroyed building, is not re-marked, so an
        // existing item fades out.
        if(!b.IsShowingContextMenu() && !b.IsDestroyed())
        {
            HarvestItem item = null;
            for (int i = 0; i < m_HarvestItems.Count; ++i)
            {
                if (m_HarvestItems[i].m_Building == b)
                {
                    item = m_HarvestItems[i];
                    break;
                }
            }
            if (item == null)
            {
                // grab one from the pool
                if (m_HarvestItemsPool.Count > 0)
                {
                    item = m_HarvestItemsPool[0];
                    m_HarvestItemsPool.RemoveAt(0);
                    m_HarvestItems.Add(item);
                }
            }
            if (item == null)
            {
                return;
            }
            item.m_Root.SetVisible(true);

            item.m_StorePendingResources = null;

            item.m_Building = b;
            // Places the item at the building's height above its origin.
            item.m_WorldPos = b.transform.position + new Vector3(0.0f, b.GetHeight());
            item.Show();
            item.m_Active = true;

            // Hands the item to the building, so the building holds a reference to it.
            b.SetHarvestItem(item);
        }
    }

    /// <summary>
    /// Does nothing when the pool is empty. The count text is shown only for a non-zero amount, and
    /// the icon rises from the building's origin for 1.75 s.
    /// </summary>
    public static void ShowFloatAwayIcon(Building building, string resource, int amount = 0)
    {
        if (m_ClaimIconsPool.Count > 0)
        {
            FloatAway floatAway = m_ClaimIconsPool[0];
            m_ClaimIconsPool.RemoveAt(0);

            floatAway.m_Icon.SetVisible(true);
            floatAway.m_Number.SetVisible(amount != 0);
            floatAway.m_Text.SetVisible(false);
            floatAway.m_Highlight.SetVisible(true);
            Singleton<Economy>.Instance().SetHUDResourceIcon(floatAway.m_Icon, resource);
            floatAway.m_Number.SetText(amount.ToString());
            floatAway.m_ActiveTime = 0.0f;
            floatAway.m_Duration = 1.75f;
            floatAway.m_WorldPos = building.transform.position;
            floatAway.Show();

            floatAway.m_Root.SetVisible(true);

            m_ClaimIconsUsed.Add(floatAway);
        }
    }

    private class CachedAutoSoldBuilding 
    {
        public Building m_Building;
        public int m_Amount;
    }

    /// <summary>
    /// Keyed by building name tag, so amounts from different buildings with the same tag merge
    /// under the first building recorded; Process empties it.
    /// </summary>
    static Dictionary<string, CachedAutoSoldBuilding> m_CachedAutoSellText = new Dictionary<string, CachedAutoSoldBuilding>();

    /// <summary>
    /// Adds to the running amount for the tag, or records a new entry with this building and
    /// amount.
    /// </summary>
    public static void CacheAutoSellFloatAwayText(Building b, int amount)
    {
        if (m_CachedAutoSellText.ContainsKey(b.GetNameTag()))
        {
            m_CachedAutoSellText[b.GetNameTag()].m_Amount += amount;
        }
        else
        {
            CachedAutoSoldBuilding data = new CachedAutoSoldBuilding();
            data.m_Building = b;
            data.m_Amount = amount;
            m_CachedAutoSellText.Add(b.GetNameTag(), data);
        }
    }
    public enum FloatAwayStyle
    {
        eErrorMessage,
        eXP
    };

    /// <summary>
    /// A null building is ignored.
    /// </summary>
    public static void ShowFloatAwayText(Building building, string text, FloatAwayStyle style = FloatAwayStyle.eErrorMessage)
    {
        if (building != null)
        {
            ShowFloatAwayText(building.transform.position, text, style);
        }
    }

    /// <summary>
    /// Text-only variant: icon and count are hidden, and the pool is taken from the front, so an
    /// empty pool drops the message silently.
    /// </summary>
    public static void ShowFloatAwayText(Vector3 worldPosition, string text, FloatAwayStyle style = FloatAwayStyle.eErrorMessage)
    {
        if (m_ClaimIconsPool.Count > 0)
        {
            FloatAway floatAway = m_ClaimIconsPool[0];
            m_ClaimIconsPool.RemoveAt(0);

            floatAway.m_Icon.SetVisible(false);
            floatAway.m_Number.SetVisible(false);
            floatAway.Show();

            // Error messages are red and XP messages green.
            switch (style)
            {
                case FloatAwayStyle.eErrorMessage:
                    floatAway.m_Text.SetFillColour(Color.red);
                    break;
                case FloatAwayStyle.eXP:
                    floatAway.m_Text.SetFillColour(Color.green);
                    break;
            }
            floatAway.m_Text.SetVisible(true);
            floatAway.m_Text.SetText(text);
            floatAway.m_Highlight.SetVisible(false);
            floatAway.m_ActiveTime = 0.0f;
            floatAway.m_Duration = 1.75f;
            floatAway.m_WorldPos = worldPosition;
            floatAway.m_Root.SetVisible(true);

            m_ClaimIconsUsed.Add(floatAway);
        }
    }

    /// <summary>
    /// Looks up the phrase for the tag and shows it at the building's origin; unlike the text
    /// overload, the building is used without a null check.
    /// </summary>
    public static void ShowFloatAwayTextTag(Building building, string tag, FloatAwayStyle style = FloatAwayStyle.eErrorMessage)
    {
        ShowFloatAwayText(building.transform.position, DictionaryManager.Instance().GetDictionary().GetPhrase(tag), style);
    }

    public static void ShowFloatAwayTextTag(Vector3 worldPosition, string tag, FloatAwayStyle style = FloatAwayStyle.eErrorMessage)
    {
        ShowFloatAwayText(worldPosition, DictionaryManager.Instance().GetDictionary().GetPhrase(tag), style);
    }

    /// <summary>
    /// Walks backwards because finished elements are removed by index.
    /// </summary>
    void UpdateClaimIcons()
    {
        for (int i = m_ClaimIconsUsed.Count - 1; i >= 0; --i)
        {
            FloatAway floatAway = m_ClaimIconsUsed[i];
            floatAway.m_ActiveTime += Time.deltaTime;
            // Rises 2.25 world units per second, about 3.9 units over 1.75 s.
            floatAway.m_WorldPos.y += 2.25f * Time.deltaTime;

            float time = floatAway.m_ActiveTime / floatAway.m_Duration;
            // Opacity stays 1 for the first half of the duration, then falls linearly as 2 - 2 *
            // time. Example: time 0.75 gives 0.5, and time 1 gives 0, when the element is retired.
            float scale = time < 0.5f ? 1.0f : (0.5f - (time - 0.5f)) / 0.5f;
            floatAway.m_Root.SetOpacity(scale);
            if (floatAway.m_ActiveTime >= floatAway.m_Duration)
            {
                floatAway.m_Root.SetVisible(false);
                floatAway.Hide();
                m_ClaimIconsUsed.RemoveAt(i);
                m_ClaimIconsPool.Add(floatAway);
            }
        }
    }

    /// <summary>
    /// Assigns bars from index 0 upward to the damaged buildings; with a context menu or the build
    /// menu open, only the selected building is considered, and only when it is not invincible.
    /// </summary>
    void UpdateHealthBars()
    {
        m_NumHealthBarsUsed = 0;

        if (!m_ContextMenuOpen && !MenuLayerHUDBuildMenu.IsOpen())
        {
            List<Building> damagedBuildings = GameWorld.GetInstance().GetDamageableBuildings();
            Building selectedBuilding = GameWorld.GetInstance().GetSelectedBuilding();

            for (int i = 0; i < damagedBuildings.Count; ++i)
            {
                ShowHealthBar(damagedBuildings[i], damagedBuildings[i] == selectedBuilding);
            }
        }
        else
        {
            m_NumHealthBarsUsed = 0;
            Building selectedBuilding = GameWorld.GetInstance().GetSelectedBuilding();
            if (selectedBuilding != null && !selectedBuilding.IsInvicible())
            {
                ShowHealthBar(selectedBuilding, true);
            }
        }

        // Every bar past the used count is hidden and detached, so bars freed this frame disappear
        // at once instead of fading.
        for (int i = m_NumHealthBarsUsed; i < m_HealthBars.Count; ++i)
        {
            m_HealthBars[i].m_Root.SetVisible(false);
            m_HealthBars[i].Hide();
        }
    }

    void ShowHealthBar(Building b, bool selectedBuilding)
    {
        // run out of bars for the rest of the frame (Harvest icons and progress bars will have priority)
        if (m_NumHealthBarsUsed < m_HealthBars.Count)
        {
            // Fails silently once every bar is taken, so buildings later in the list get none.
            float healthPercent = b.GetHealthBarPercent();
            // Full health still counts as damaged while a repair is running.
            bool damaged = healthPercent < 1.0f || b.IsBeingRepaired();
            if (damaged)
            {
                // Bars are taken strictly in index order, which keeps the used ones contiguous at
                // the front of the list.
                HealthBar healthBar = m_HealthBars[m_NumHealthBarsUsed];
                
                m_NumHealthBarsUsed++;

                // Destroyed or repairing buildings hide the fill and background; otherwise the
                // fill is scaled horizontally to the health fraction, so 0.4 gives 40 percent
                // width.
                bool showBarInfo = !b.IsDestroyed() && !b.IsBeingRepaired();

                healthBar.m_Root.SetVisible(true);
                if (showBarInfo)
                {
                    healthBar.m_HealthBarFill.SetColour(MathUtils.ColorFromRGBA(255, 103, 0, 255));
                    healthBar.m_BarAnimationScaleNull.SetScale(new Vector4(healthPercent, 1.0f, 1.0f, 1.0f));
                }
                healthBar.m_Building = b;
                healthBar.m_WorldPos = b.transform.position + new Vector3(0.0f, b.GetProgressBarHeight());
                healthBar.Show();

                healthBar.m_BarAnimationScaleNull.SetVisible(showBarInfo);
                healthBar.m_BarBG.SetVisible(showBarInfo);
                // The repair icon shows only for a destroyed building not yet under repair and
                // only without a context menu; HandleMenuActions requires the same conditions
                // before it repairs.
                healthBar.m_DamagedIcon.SetVisible(b.IsDestroyed() && !b.IsBeingRepaired() && !m_ContextMenuOpen);
            }
        }
    }

    void UpdateProgressBars()
    {
        // Deactivate everything
        for (int i = 0; i < m_ProgressBars.Count; ++i)
        {
            // Every bar is first marked inactive; ShowProgressBar re-marks the ones still needed
            // and the rest fade out in LateProcess.
            m_ProgressBars[i].m_Active = false;
        }

        if (!m_ContextMenuOpen && !MenuLayerHUDBuildMenu.IsOpen())
        {
            List<Building> inProgBuildings = GameWorld.GetInstance().GetInProgressBuildings();
            for (int i = 0; i < inProgBuildings.Count; ++i)
            {
                ShowProgressBar(inProgBuildings[i]);
            }
        }
        else
        {
            Building selectedBuilding = GameWorld.GetInstance().GetSelectedBuilding();
            if (selectedBuilding != null && selectedBuilding.HasInProgressAction())
            {
                ShowProgressBar(selectedBuilding);
            }
        }
    }

    /// <summary>
    /// Reuses the bar already bound to this building, or takes one from the front of the pool; with
    /// the pool empty the building gets no bar.
    /// </summary>
    void ShowProgressBar(Building b)
    {
        if (b == null)
        {
            return;
        }

        ProgressBar bar = null;
        for (int i = 0; i < m_ProgressBars.Count; ++i)
        {
            if (m_ProgressBars[i].m_Building == b)
            {
                bar = m_ProgressBars[i];
                break;
            }
        }
        if (bar == null)
        {
            // Grab new one
            if (m_ProgressBarsPool.Count > 0)
            {
                bar = m_ProgressBarsPool[0];
                m_ProgressBarsPool.RemoveAt(0);
                m_ProgressBars.Add(bar);
            }
        }

        if (bar == null)
        {
            return;
        }

        if(bar != null)
        {
            bar.m_Root.SetVisible(true);
            bar.Show();

            bar.m_Building = b;

            bar.m_WorldPos = b.transform.position + new Vector3(0, b.GetProgressBarHeight());

            bar.m_Active = true;


            // Hands the bar to the building, so the building holds a reference to it.
            b.SetProgressBar(bar);
        }
    }

    /// <summary>
    /// Raises a priority alert with the person's message, awards XP and records an analytics event,
    /// then closes the bubble and picks the next waiting interval from the current XP level.
    /// </summary>
    void MessageBubbleTapped()
    {
        if(m_CharacterMessageBubble.m_Person != null)
        {
            AICharacter characterSender = m_CharacterMessageBubble.m_Person.m_AICharacter;
            if(characterSender != null)
            {
                string alertTitle = m_CharacterMessageBubble.m_Person.Name;
                if(string.IsNullOrEmpty(alertTitle))
                {
                    alertTitle = DictionaryManager.Instance().GetDictionary().GetPhrase("CharacterMessageTitle");
                }

                // This XP setting is awarded on every tap, not only on the first.
                int xpGain = SettingsDatabase.Instance().GetIntSetting("CHARACTER_MESSAGE_XP");
                // trigger alert
                Singleton<GameAlertManager>.Instance().AddPriorityAlert(alertTitle,
                                                                        CharacterMessageDatabase.Instance().GetMessage(m_CharacterMessageBubble.m_Person),
                                                                        characterSender.transform);

                // give xp reward
                if(!m_CharacterMessageBubble.m_Person.m_RevealedInGame)
                {
                    // Only the first tap on a person marks them revealed, and the celebration
                    // plays only then and only when the person has no allocated building and
                    // carries no resource.
                    m_CharacterMessageBubble.m_Person.m_RevealedInGame = true;
                    if(m_CharacterMessageBubble.m_Person.GetAllocatedBuilding() == null && !m_CharacterMessageBubble.m_Person.IsCarryingResource())
                    {
                        characterSender.Celebrate();
                    }
                }
                Singleton<Economy>.Instance().AwardXP(xpGain, characterSender.transform.position);

                {
                    // analytics
                    AnalyticsEvent evt = new AnalyticsEvent("chatterRead");
                    evt.SetParameter("xpReward", xpGain);
                    Singleton<Analytics>.Instance().RecordEvent(evt);
                }
            }
        }
        // close bubble
        GetSubAnimationPlayer(0).PlaySequence("CharMessage_Out");
        // Sets the bubble inactive, so LateProcess hides it once the out animation has finished.
        m_CharacterMessageBubble.m_Active = false;
        // Level bands: 3 or lower, 4 to 6, 7 to 8, and above 8 each read their own minimum and
        // maximum settings for the random wait.
        if(Singleton<Economy>.Instance().XpLevelTruncated <= 3)
        {
            m_TimeBeforeAnotherCharacterMessageBubble = UnityEngine.Random.Range(SettingsDatabase.Instance().GetFloatSetting("CHARACTER_MESSAGE_MIN_INTERVAL_SECONDS_TOLVL3"), SettingsDatabase.Instance().GetFloatSetting("CHARACTER_MESSAGE_MAX_INTERVAL_SECONDS_TOLVL3"));
        }
        else if(Singleton<Economy>.Instance().XpLevelTruncated <= 6)
        {
            m_TimeBeforeAnotherCharacterMessageBubble = UnityEngine.Random.Range(SettingsDatabase.Instance().GetFloatSetting("CHARACTER_MESSAGE_MIN_INTERVAL_SECONDS_TOLVL6"), SettingsDatabase.Instance().GetFloatSetting("CHARACTER_MESSAGE_MAX_INTERVAL_SECONDS_TOLVL6"));
        }
        else if (Singleton<Economy>.Instance().XpLevelTruncated <= 8)
        {
            m_TimeBeforeAnotherCharacterMessageBubble = UnityEngine.Random.Range(SettingsDatabase.Instance().GetFloatSetting("CHARACTER_MESSAGE_MIN_INTERVAL_SECONDS_TOLVL10"), SettingsDatabase.Instance().GetFloatSetting("CHARACTER_MESSAGE_MAX_INTERVAL_SECONDS_TOLVL10"));
        }
        else
        {
            m_TimeBeforeAnotherCharacterMessageBubble = UnityEngine.Random.Range(SettingsDatabase.Instance().GetFloatSetting("CHARACTER_MESSAGE_MIN_INTERVAL_SECONDS"), SettingsDatabase.Instance().GetFloatSetting("CHARACTER_MESSAGE_MAX_INTERVAL_SECONDS"));
        }
    }

    /// <summary>
    /// Seconds until the next bubble may appear and seconds until the shown bubble expires; both
    /// are static and shared by the static helpers below.
    /// </summary>
    static float m_TimeBeforeAnotherCharacterMessageBubble = 30.0f;
    static float m_TimeUntilCharacterMessageBubbleExpires = 0.0f;
    /// <summary>
    /// Takes the larger value, so it can only extend the wait, never shorten it.
    /// </summary>
    public static void SuppressCharacterMessageBubbles(float time = 20.0f)
    {
        m_TimeBeforeAnotherCharacterMessageBubble = Mathf.Max(m_TimeBeforeAnotherCharacterMessageBubble, time);
    }

    /// <summary>
    /// When a bubble is shown, it is closed on expiry and the wait is set from the ignored
    /// settings; when none is shown, the wait counts down and a person is then requested.
    /// </summary>
    void UpdateMessageBubbles()
    {
        if(m_CharacterMessageBubble.m_Active)
        {
            // A tap closes the bubble before this runs out and sets a different wait in
            // MessageBubbleTapped.
            m_TimeUntilCharacterMessageBubbleExpires -= Time.deltaTime;
            if(m_TimeUntilCharacterMessageBubbleExpires < 0.0f)
            {
                // close bubble
                m_CharacterMessageBubble.m_Active = false;
                m_TimeBeforeAnotherCharacterMessageBubble = UnityEngine.Random.Range(SettingsDatabase.Instance().GetFloatSetting("CHARACTER_MESSAGE_IGNORED_MIN_INTERVAL_SECONDS"), SettingsDatabase.Instance().GetFloatSetting("CHARACTER_MESSAGE_IGNORED_MAX_INTERVAL_SECONDS"));
                GetSubAnimationPlayer(0).PlaySequence("CharMessage_Out");
            }
        }
        else
        {
            // prevent spam when trying to pop up repeatedly
            // see if theres somethign to display, if so display it, otherwise do not
            m_TimeBeforeAnotherCharacterMessageBubble -= Time.deltaTime;
            // A zero or negative wait triggers the search on this frame.
            if(m_TimeBeforeAnotherCharacterMessageBubble <= 0.0f)
            {
                PeopleManager.Person person = GameWorld.GetInstance().GetPeopleManager().GetMessageBubblePerson(m_CharacterMessageBubble.m_Person);
                if(person != null)
                {
                    // Starts the expiry countdown and plays the in sequence for the new person.
                    m_TimeUntilCharacterMessageBubbleExpires = SettingsDatabase.Instance().GetFloatSetting("CHARACTER_MESSAGE_TIMEOUT_SECONDS");

                    m_CharacterMessageBubble.m_Person = person;
                    m_CharacterMessageBubble.m_Active = true;
                    m_CharacterMessageBubble.m_Root.SetVisible(true);
                    GetSubAnimationPlayer(0).PlaySequence("CharMessage_In");
                }
                else
                {
                    m_TimeBeforeAnotherCharacterMessageBubble = 1.0f; // if none found, check in once more
                }
            }
        }
    }

    /// <summary>
    /// With no bubble shown, the next update searches for a person at once; with a bubble shown,
    /// the next update closes it and the ignored-wait interval applies.
    /// </summary>
    public static void ForceCharacterMessageRefresh()
    {
        m_TimeUntilCharacterMessageBubbleExpires = 0.0f;
        m_TimeBeforeAnotherCharacterMessageBubble = 0.0f;
    }

    /// <summary>
    /// Only a single touch that began this frame is handled, and the first hit in this order wins:
    /// message bubble, destroyed-building repair icons, harvest buttons, then the camp fire
    /// notification.
    /// </summary>
    void HandleMenuActions()
    {
        TouchData[] touchData = CameraController.GetInstance().GetTouchData();
        int numTouches = CameraController.GetInstance().GetNumTouches();
        if (numTouches == 1 && touchData[0].touchThisFrame)
        {

            bool menuInterupted = false;
            if (!menuInterupted)
            {
                // The bubble is hit-tested only while it is active and both it and its parent
                // group are visible.
                if (m_CharacterMessageBubble != null && m_CharacterMessageBubble.m_Active && m_CharacterMessages.IsVisible() && m_CharacterMessageBubble.m_MessageBubble.IsVisible())
                {
                    if (m_CharacterMessageBubble.m_MessageBubble.HitTest(GetSVGPos(0)))
                    {
                        MessageBubbleTapped();
                        menuInterupted = true;
                    }
                }
            }

            if (!menuInterupted)
            {
                for (int i = 0; i < m_NumHealthBarsUsed; ++i)
                {
                    if (menuInterupted)
                    {
                        break;
                    }
                    // Repairs only when the destroyed-and-no-context-menu conditions match those
                    // that made the icon visible in ShowHealthBar.
                    if (m_HealthBars[i].m_DamagedIcon.IsVisible() && m_HealthBars[i].m_DamagedIcon.HitTest(GetSVGPos(0)) && m_HealthBars[i].m_Building != null)
                    {
                        if (m_HealthBars[i].m_Building.IsDestroyed() && !m_ContextMenuOpen)
                        {
                            m_HealthBars[i].m_Building.AttemptRepair();
                            menuInterupted = true;
                        }
                    }
                    
                }
            }

            // Harvest Button. We only count the button element so we cant just tap in the blank space around the icon
            if(!menuInterupted)
            {
                // Items are tested from the newest added to the oldest, and only active items
                // respond.
                for (int i = m_HarvestItems.Count -1; i >= 0; --i)
                {
                    if (menuInterupted)
                    {
                        break;
                    }
                    if (m_HarvestItems[i].m_Active)
                    {
                        Vector2 tapPos = GetSVGPos(0);
                        if (m_HarvestItems[i].m_Button.HitTest(tapPos))
                        {
                            // A building-bound item repairs when the building is destroyed and
                            // harvests when it has a harvest action; a tap on a bound building
                            // with neither does not count as a hit.
                            if (m_HarvestItems[i].m_Building != null)
                            {
                                if (m_HarvestItems[i].m_Building.IsDestroyed())
                                {
                                    m_HarvestItems[i].m_Building.AttemptRepair();
                                    menuInterupted = true;
                                }
                                else if (m_HarvestItems[i].m_Building.HasHarvestAction())
                                {
                                    m_HarvestItems[i].m_Building.Harvest();
                                    AudioManager.Instance().PlaySFX("SFX_PositiveSmall");
                                    menuInterupted = true;
                                }
                            }
                            else if (m_HarvestItems[i].m_StorePendingResources != null && Store.GetInstance() != null)
                            {
                                // Store items claim their entry by its id.
                                menuInterupted = true;
                                AudioManager.Instance().PlaySFX("SFX_PositiveSmall");
                                Store.GetInstance().ClaimPendingResources(m_HarvestItems[i].m_StorePendingResources.m_ID);
                            }
                        }
                    }
                }
            }

            // Campfire
            if (!menuInterupted && m_CampFireNotification.m_Root.HitTest(GetSVGPos(0)) && !MenuLayerHUDBuildMenu.GetInstance().HitTest(GetSVGPos(0)) && MenuRoot.Instance().GetMenuVars().MenuEvent == 0 && CampFire.GetInstance() != null)
            {
                // The camp fire tap is ignored when the touch also hits the build menu or a menu
                // event is pending; a hit selects the camp fire.
                GameWorld.GetInstance().SelectBuilding(CampFire.GetInstance(), true);
                menuInterupted = true;
            }

            // Any handled tap plays the button sounds and tells the camera controller that a menu
            // has taken the touch.
            if (menuInterupted)
            {
                AudioManager.Instance().PlaySFX("SFX_ButtonTouchDown");
                AudioManager.Instance().QueueNarration("SFX_ButtonPress", 0.1f);

                CameraController.GetInstance().SetMenusHasTouch();
            }
        }
    }


    /// <summary>
    /// Does nothing when the pool is empty. The icon starts at startPos and ends 1 unit above the
    /// store's position, read each frame while it flies.
    /// </summary>
    public static void TriggerResourceFlyToStore(Vector3 startPos, string resource)
    {
        if (m_FlyingResourcePool.Count > 0)
        {
            FlyingResource flyResouce = m_FlyingResourcePool[0];
            flyResouce.Reset();
            m_FlyingResourcePool.RemoveAt(0);
            m_FlyingResourceUsed.Add(flyResouce);
            Singleton<Economy>.Instance().SetHUDResourceIcon(flyResouce.m_Image, resource);
            flyResouce.Show();
            flyResouce.m_StartPos = startPos;
            flyResouce.m_CurrentPos = startPos;
            flyResouce.m_Timer = 0.0f;
            flyResouce.m_FlyingResourceType = FlyingResource.FlyingResourceType.eWorldVisual;
        }
    }

    /// <summary>
    /// Zero or negative amounts are ignored. With a free icon, the XP is added only when the flight
    /// arrives, about 2 s after it starts moving; with none free, it is added immediately.
    /// </summary>
    public static void TriggerXPFlyToHUD(Vector3 worldStartPos, int amount)
    {
        if (amount <= 0)
        {
            return;
        }
        if (m_FlyingResourcePool.Count > 0)
        {
            FlyingResource flyResouce = m_FlyingResourcePool[0];
            flyResouce.Reset();
            m_FlyingResourcePool.RemoveAt(0);
            m_FlyingResourceUsed.Add(flyResouce);
            flyResouce.m_Image.SetTexture("SVG/PNG/HUDResourceIcons/HUDResourceIcon_XP");
            flyResouce.m_StartPos = worldStartPos;
            flyResouce.m_CurrentPos = worldStartPos;
            flyResouce.Show();
            flyResouce.m_FlyingResourceType = FlyingResource.FlyingResourceType.eXPToHUD;
            flyResouce.m_AwardXPOnFinish = amount;
        }
        else // Just award it right away as we have no spare flying resources
        {
            Singleton<Economy>.Instance().Xp += amount;
        }
    }

    /// <summary>
    /// Takes the front label from the pool and returns it, or returns null when none is left;
    /// callers then own it until ReleaseBuildingLabel.
    /// </summary>
    public static BuildingLabel AllocateBuildingLabel()
    {
        if(m_BuildingLabelPool.Count > 0)
        {
            BuildingLabel label = m_BuildingLabelPool[0];
            m_ActiveBuildingLabel.Add(m_BuildingLabelPool[0]);
            m_BuildingLabelPool.RemoveAt(0);
            return label;
        }
        return null;
    }

    /// <summary>
    /// Labels not in the active list are ignored, so releasing twice does not add a duplicate to
    /// the pool.
    /// </summary>
    public static void ReleaseBuildingLabel(BuildingLabel b)
    {
        if(m_ActiveBuildingLabel.Contains(b))
        {
            b.m_Root.SetVisible(false);
            m_BuildingLabelPool.Add(b);
            m_ActiveBuildingLabel.Remove(b);
        }
    }

    /// <summary>
    /// Zeroing the timer makes the next focused Process recount the quests.
    /// </summary>
    public void OnQuestsUpdated(object data)
    {
        m_CampFireNotification.m_RefreshTimer = 0.0f;
    }

}
