/*
 * Describes one level, and optionally one tier, of a building: build costs, caps, HP, removal
 * rules, prerequisites, resource costs, harvest actions and an optional yearly purchase window.
 * ParseRow fills all of these from a CSV row. Coin and premium costs are read through properties
 * that scale with how many of this building the tech tree counts. Tier rows are attached to a base
 * row through AddTierData, and GetTierData picks one from the number already owned.
 * IsDateRestricted and GetDateRestrictionDaysLeft read the window fields that ParseRow sets.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Jet.SVG;
using System.Globalization;

public class EconomyLevelData
{
    /// <summary>
    /// Fire levels run from 0 to MAX_FIRE_LEVEL inclusive, which is why m_FireLevelCap has
    /// MAX_FIRE_LEVEL + 1 slots, filled from BuildCapFire0 through BuildCapFire5.
    /// </summary>
    private const int MAX_FIRE_LEVEL = 5;

    public string m_Id                      = string.Empty;    
    public string m_Name                    = string.Empty;

    public string m_CraftingBuildingType    = string.Empty;

    // level requirements
    public int m_StorageSpace               = 0;
    public float m_XP                       = 0.0f;    
    public int m_CraftingSlots              = 0;

    public int m_BuildTimeSeconds           = 0;    

    //cost to build
    private int m_BuildCostCoins            = 0;
    public int m_BuildCostPeople            = 0;
    private int m_BuildCostPremium          = 0;
    public float m_BuildCostIncreaseMultiplier = 0.0f;    

    public int m_Level                      = 1;
    public int m_ShowAtLevel                = 0;
    public int m_PreReqLevel                = 0;
    /// <summary>
    /// Stays -1 until ParseRow reads the Tier column. EconomyItem treats only values above 0 as
    /// tier rows.
    /// </summary>
    public int m_Tier                       = -1;

    public string m_PreReqTool              = string.Empty;
    public string m_PreReqBuilding          = string.Empty;
    public int m_PreReqBuildingLevel        = 0;

    public bool m_CanBePlacedByPlayer       = false;

    public float m_HP                       = 0;
    public float m_DailyDamageHP            = 0;
    public float m_RepairTimeSeconds        = 0; 
    public int m_RemovableAt                = -1;
    public string m_RemovalTool             = string.Empty;
    public string m_RemovalToolReplacement  = string.Empty;
    public int m_RemovalTimeSecs            = 0;

    public int[] m_FireLevelCap             = new int[MAX_FIRE_LEVEL + 1];   
    public int m_PopCap                     = 0;
    /// <summary>
    /// ParseRow also passes -1 as the default when reading BuildCapHard.
    /// </summary>
    public int m_HardCap                    = -1;

    public int m_UpgradeBonusAmount         = 0;
    public string m_UpgradeBounsImage       = string.Empty;

    public int m_RemovalRewardPremium       = 0;
    public int m_RemovalRewardCoins         = 0;

    /// <summary>
    /// Only day and month come from the data ("dd/MM"), so the parsed year is supplied by the parse
    /// itself rather than by the row.
    /// </summary>
    public DateTime m_PurchaseDateRestrictionStart;
    public DateTime m_PurchaseDateRestrictionEnd;
    public bool m_PurchaseDateRestrictionEnabled;

    public bool m_ShouldAutoUpgrade         = false;

    /// <summary>
    /// Keyed by resource id. ParseRow uses Add, so the same id in two BuildResource columns throws
    /// ArgumentException.
    /// </summary>
    public Dictionary<string, int> m_ResourceCosts = new Dictionary<string, int>();
    public List<HarvestAction> m_HarvestActions = new List<HarvestAction>();
    /// <summary>
    /// Tier rows keyed by tier number, filled only through AddTierData.
    /// </summary>
    private Dictionary<int, EconomyLevelData> m_Tiers = new Dictionary<int, EconomyLevelData>();

    public void ParseRow( CSVDatabase.CSVRow entry )
    {
        this.m_Id                               = entry.GetString("ID");
        this.m_Tier                             = entry.GetInteger("Tier");
        this.m_Level                            = entry.GetInteger("Level");
        // Minutes to seconds, e.g. 2.5 becomes 150; the int cast drops fractions of a second.
        this.m_BuildTimeSeconds                 = (int)(entry.GetNumber("BuildTimeMins") * 60.0f);
        this.m_Name                             = entry.GetString("Name");
        this.m_StorageSpace                     = entry.GetInteger("StorageSpace");
        this.m_XP                               = entry.GetNumber("XP");
        this.m_CraftingSlots                    = entry.GetInteger("CraftingSlots");
        this.m_BuildCostCoins                   = entry.GetInteger("BuildCostCoins");
        this.m_BuildCostPremium                 = entry.GetInteger("BuildCostPremium");
            
        this.m_BuildCostPeople                  = entry.GetInteger("BuildCostPeople");
            
        this.m_FireLevelCap[0]                  = entry.GetInteger("BuildCapFire0");
        this.m_FireLevelCap[1]                  = entry.GetInteger("BuildCapFire1");
        this.m_FireLevelCap[2]                  = entry.GetInteger("BuildCapFire2");
        this.m_FireLevelCap[3]                  = entry.GetInteger("BuildCapFire3");
        this.m_FireLevelCap[4]                  = entry.GetInteger("BuildCapFire4");
        this.m_FireLevelCap[5]                  = entry.GetInteger("BuildCapFire5");
            
        // The HP, damage and repair columns are read as integers even though the fields are
        // floats.
        this.m_HP                               = entry.GetInteger("HP");
        this.m_DailyDamageHP                    = entry.GetInteger("DailyDamageHP");
        this.m_RepairTimeSeconds                = entry.GetInteger("RepairTimeSeconds");

        this.m_RemovableAt                      = entry.GetInteger("RemovableAt", -1);        
        this.m_RemovalTool                      = entry.GetString("RemovalTool");
        this.m_RemovalToolReplacement           = entry.GetString("RemovalToolDegradesTo");
        this.m_RemovalTimeSecs                  = entry.GetInteger("RemovalTimeMins") * 60;
            
        this.m_HardCap                          = entry.GetInteger("BuildCapHard", -1);            

        this.m_ShowAtLevel                      = entry.GetInteger("ShowAtXPLevel", 0);
        this.m_PreReqLevel                      = entry.GetInteger("UnlocksAtXPLevel", 0);
        this.m_PreReqTool                       = entry.GetString("PreReqTool");
        this.m_PreReqBuilding                   = entry.GetString("PreReqBuilding");
        // Falls back to 1 here, whereas CraftingData falls back to 0 for the same column name.
        this.m_PreReqBuildingLevel              = entry.GetInteger("PreReqBuildingLevel", 1);
        
        this.m_CanBePlacedByPlayer              = entry.GetBool("CanBePlacedByPlayer");

        this.m_PopCap                           = entry.GetInteger("PopCap");
        this.m_BuildCostIncreaseMultiplier      = entry.GetNumber("BuildCostIncreaseMultiplier");
        this.m_UpgradeBonusAmount               = entry.GetInteger("UpgradeBonusAmount");
        this.m_UpgradeBounsImage                = entry.GetString("UpgradeBonusIcon");

        this.m_RemovalRewardPremium             = entry.GetInteger("RemovalRewardPremium");
        this.m_RemovalRewardCoins               = entry.GetInteger("RemovalRewardCoins");

        this.m_CraftingBuildingType             = entry.GetString("CraftingBuildingType");
        
        this.m_ShouldAutoUpgrade                = entry.GetBool("AutoUpgrade");

        //parse resources required
        if (!string.IsNullOrEmpty(entry.GetString("BuildResourceA")))
        {
            this.m_ResourceCosts.Add(entry.GetString("BuildResourceA"), (int)entry.GetNumber("QtyA"));
        }

        if (!string.IsNullOrEmpty(entry.GetString("BuildResourceB")))
        {
            this.m_ResourceCosts.Add(entry.GetString("BuildResourceB"), (int)entry.GetNumber("QtyB"));
        }

        if (!string.IsNullOrEmpty(entry.GetString("BuildResourceC")))
        {
            this.m_ResourceCosts.Add(entry.GetString("BuildResourceC"), (int)entry.GetNumber("QtyC"));
        }

        if (!string.IsNullOrEmpty(entry.GetString("BuildResourceD")))
        {
            this.m_ResourceCosts.Add(entry.GetString("BuildResourceD"), (int)entry.GetNumber("QtyD"));
        }

        // parse harvest actions        
        for (int i = 0; i < 4; i++)
        {
            string harvestAction = entry.GetString("HarvestAction" + (i + 1));
            
            if (!string.IsNullOrEmpty(harvestAction))
            {
                HarvestAction action = HarvestDatabase.Instance().GetAction(harvestAction);
                this.m_HarvestActions.Add(action);
            }
        }

        string dateC = entry.GetString("PurchaseDateRestrictionStart");
        string dateE = entry.GetString("PurchaseDateRestrictionEnd");
        // The window is considered only when both start and end text are present. The flag ends
        // true only if both dates parse.
        if (!string.IsNullOrEmpty(dateE) && !string.IsNullOrEmpty(dateC))
        {
            this.m_PurchaseDateRestrictionEnabled = DateTime.TryParseExact(dateC, "dd/MM", CultureInfo.InvariantCulture, DateTimeStyles.None, out this.m_PurchaseDateRestrictionStart);
            this.m_PurchaseDateRestrictionEnabled &= DateTime.TryParseExact(dateE, "dd/MM", CultureInfo.InvariantCulture ,DateTimeStyles.None, out this.m_PurchaseDateRestrictionEnd);

            // clear time on start so it's active for the entire day
            this.m_PurchaseDateRestrictionStart -= this.m_PurchaseDateRestrictionStart.TimeOfDay;
            // clear time on end so it's active for the entire day
            this.m_PurchaseDateRestrictionEnd -= this.m_PurchaseDateRestrictionEnd.TimeOfDay;

            // Account for a window that crosses over into the next year
            if (this.m_PurchaseDateRestrictionEnd < this.m_PurchaseDateRestrictionStart)
            {
                // Example: start 01/12 and end 15/01 parse into the same year, so the end moves to
                // 15 January of the following year and the window runs from December into January.
                this.m_PurchaseDateRestrictionEnd = this.m_PurchaseDateRestrictionEnd.AddYears(1);
            }
        }
    }

    /// <summary>
    /// Compares whole days only. Returns true when a window is enabled and today falls before its
    /// start day or after its end day; with no window enabled nothing is restricted.
    /// </summary>
    public bool IsDateRestricted()
    {
        if (this.m_PurchaseDateRestrictionEnabled)
        {
            DateTime now = DateTime.Now;

            if (now.Date < this.m_PurchaseDateRestrictionStart.Date)
            {
                return true;
            }

            if (now.Date > this.m_PurchaseDateRestrictionEnd.Date)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Returns 0 outside the window. Inside it the end day itself is counted, so today 10 Jan with
    /// end 15 Jan gives 5 + 1 = 6, and the last day gives 1.
    /// </summary>
    public int GetDateRestrictionDaysLeft()
    {
        if (IsDateRestricted())
        {
            return 0;
        }

        DateTime now = DateTime.Now;

        return (((this.m_PurchaseDateRestrictionEnd.Date - now.Date).Days) + 1);
    }

    public int GetBuildTime()
    {
        return m_BuildTimeSeconds;
    }

    public void AddTierData(EconomyLevelData data)
    {
        this.m_Tiers.Add(data.m_Tier, data);
    }

    /// <summary>
    /// Picks the tier for the next purchase. With n already owned it wants tier n + 1, then walks
    /// down to the highest tier present at or below that. Example: with tiers {1, 3} and 4 owned it
    /// wants 5 and checks 5, 4, then 3, returning tier 3. With 1 owned it wants 2 and falls to tier
    /// 1. If no tiers exist or none match, it returns this base row.
    /// </summary>
    public EconomyLevelData GetTierData( int numAlreadyOwned )
    {
        int tierRequired = numAlreadyOwned + 1;

        if (m_Tiers.Count <= 0)
        {
            return this;
        }

        // already owned, so we need to use the next tier (don't have to subtract 1 because tier starts as 0 for the base building)        
        while (tierRequired > 0)
        {
            if (m_Tiers.ContainsKey(tierRequired))
            {
                return m_Tiers[tierRequired];
            }
            tierRequired--;
        }

        return this;
    }

    /// <summary>
    /// Looks up "&lt;id&gt;_Description". If that is missing, the generic placeholder phrase is
    /// used as a format string, with the localised name, or the raw id if there is no name, as
    /// argument {0}.
    /// </summary>
    public string GetLocalisedDescription()
    {
        string description = DictionaryManager.GetPhraseFromDefultDictionary(m_Id + "_Description");

        if (description == null)
        {
            // fall back to a generic description if we don't have one
            description = DictionaryManager.GetPhraseFromDefultDictionary("PlaceholderBuildingDescription");

            string name = DictionaryManager.GetPhraseFromDefultDictionary(m_Id);

            if (name == null)
            {
                name = m_Id;
            }

            return String.Format(description, name);
        }

        return description;
    }

    /// <summary>
    /// Uses the build menu's render texture for this id when one exists, otherwise the fixed
    /// fallback asset path.
    /// </summary>
    public void LoadBuildingRender( SVGImage image )
    {
        Texture2D texture = MenuOptionBuildMenuItem.GetBuildingRender( m_Id );
        
        if ( texture != null )
        {
            image.SetTexture( texture, "Custom/SpriteShader", false );
        }
        else
        {
            // missing building render!
            image.SetTextureFromPath("SVG/PNG/BuildingRenders/TestCube_3x3", false );
        }
    }

    /// <summary>
    /// The coin cost rises linearly with the count of this building that the tech tree reports.
    /// Example: base 100, multiplier 0.5 and 2 owned give 100 + (int)(2 × 100 × 0.5) = 200. Without
    /// a TechTree instance the base cost is returned.
    /// </summary>
    public int BuildCostCoins
    {
        get
        {
            int adaptionCost = 0;

            if (TechTree.Instance() != null)
            {
                int buildingCount = TechTree.Instance().GetBuildingCount(this.m_Id);

                adaptionCost = (int)((float)buildingCount * (float)this.m_BuildCostCoins * m_BuildCostIncreaseMultiplier);
            }

            return this.m_BuildCostCoins + adaptionCost;
        }
    }


    /// <summary>
    /// The same formula applied to the premium cost: base 10, multiplier 0.25 and 3 owned give 10 +
    /// (int)7.5 = 17.
    /// </summary>
    public int BuildCostPremium
    {
        get
        {
            int adaptionCost = 0;

            if (TechTree.Instance() != null)
            {
                int buildingCount = TechTree.Instance().GetBuildingCount(this.m_Id);

                adaptionCost = (int)((float)buildingCount * (float)this.m_BuildCostPremium * m_BuildCostIncreaseMultiplier);
            }

            return this.m_BuildCostPremium + adaptionCost;
        }
    }
}
