/*
 * Drives a harvestable fishing spot that works with a single FishingBoat instance. Harvesting is
 * allowed only when no registered spot has an action in progress and the boat is at a spot. Each
 * spot adds itself to a static list on Start and leaves it on OnDestroy, and GetActiveFishingSpot
 * scans that list. Update periodically rechecks whether the spot has filtered harvest actions,
 * then shows or hides its render asset and toggles a fish effect created on first need. AI
 * visitors receive one of five fixed positions in rotation.
 */
using System.Collections.Generic;
using UnityEngine;

public class FishingSpot : HarvestableBuilding
{
    private GameObject m_FishVFX;
    private bool m_SpotEnabled = true;
    private int s_pickActiveSpots = 1;
    private float m_UpdateTimer = 0.5f;

    /// <summary>
    /// The shared counter pos is incremented before use, so calls cycle through cases 1, 2, 3, 4,
    /// 0. If pos ever goes negative, the default case resets it to -1 and the recursive call lands
    /// on case 0.
    /// </summary>
    public override Vector3 GetLocationForAIToVisit()
    {
        pos++;
        switch (pos % 5)
        {
            case 0: return new Vector3(36.91f, 0.4f, -33.66f);
            case 1: return new Vector3(36.38f, 0.4f, -34.09f);
            case 2: return new Vector3(35.96f, 0.4f, -34.43f);
            case 3: return new Vector3(35.484f, 0.4f, -34.813f);
            case 4: return new Vector3(34.603f, 0.4f, -34.595f);
            default: pos = -1;
                return GetLocationForAIToVisit();
        }
    }
    static int pos = 0;


    public override Vector3 GetEntryPointPosition()
    {
        // While a boat exists, its position replaces the building's own entry point.
        if (FishingBoat.GetInstance() != null)
            return FishingBoat.GetInstance().transform.position;
        else
            return base.GetEntryPointPosition();
    }

    protected override bool IsHarvestingAllowed()
    {
        // Any registered spot with an in-progress action, this one included, blocks harvesting
        // here.
        FishingSpot activeSpot = GetActiveFishingSpot();
        if (activeSpot != null)
            return false;

        if (FishingBoat.GetInstance() == null)
            return false;

        if (FishingBoat.GetInstance().GetState() != FishingBoat.BoatState.AT_SPOT)
            return false;

        return true;
    }

    public override void DeSerialize(Newtonsoft.Json.Linq.JToken data)
    {
        base.DeSerialize(data);

        // Loaded spots start enabled and are flattened to y = 0.
        SetSpotEnabled(true);

        Vector3 p = transform.position;
        p.y = 0.0f;
        transform.position = p;

        // Resuming a saved in-progress action moves the boat on through TeleportToNextSpot.
        if (HasInProgressAction())
        {
            FishingBoat.GetInstance().TeleportToNextSpot();
        }
    }

    public override void Update()
    {
        if (GameWorld.GetInstance() == null)
            return;

        if (GameWorld.GetInstance().IsFullyLoaded() == false)
            return;

        m_UpdateTimer -= Time.deltaTime;
        if (m_UpdateTimer < 0f)
        {
            // The first check runs after the initial 0.5 s; later checks come every 25 to 40 s,
            // that is 15 plus a random 10 to 25.
            m_UpdateTimer = 15f + Random.Range(10f, 25f);
            m_SpotEnabled = GetFilteredHarvestActions().Count > 0;
        }

        ShowRanderAsset(m_SpotEnabled);

        // The effect shows only while the spot is enabled and not being harvested.
        bool showFishVFX = (m_SpotEnabled && !IsHarvesting());
        if (showFishVFX && m_FishVFX == null)
        {
            GameObject obj = Resources.Load("Prefabs/Effects/FX_FishingSpot") as GameObject;
            if (obj != null)
            {
                m_FishVFX = GameObject.Instantiate(obj) as GameObject;
                m_FishVFX.transform.parent = transform;
                m_FishVFX.transform.localPosition = Vector3.zero;
            }
        }

        if (m_FishVFX != null)
        {
            m_FishVFX.SetActive(showFishVFX);
        }

        base.Update();
    }

    public override bool CanBeSelected()
    {
        // A disabled spot can be selected only when the cheat flag allows selecting anything.
        if (m_SpotEnabled == false)
            return GameCheats.CAN_SELECT_ANYTHING;
        
        return base.CanBeSelected();
    }

    public bool IsSpotEnabled()
    {
        return m_SpotEnabled;
    }
    
    public void SetSpotEnabled(bool enabled)
    {
        m_SpotEnabled = enabled;
    }

    private static List<FishingSpot> s_FishingSpots = new List<FishingSpot>();
    public override void Start()
    {
        base.Start();

        if (!s_FishingSpots.Contains(this))
            s_FishingSpots.Add(this);
    }

    public override void OnDestroy()
    {
        base.OnDestroy();

        if (s_FishingSpots.Contains(this))
            s_FishingSpots.Remove(this);
    }

    public static FishingSpot GetActiveFishingSpot()
    {
        for (int i = 0; i < s_FishingSpots.Count; i++)
        {
            // Returns the first match in registration order.
            if (s_FishingSpots[i].HasInProgressAction())
                return s_FishingSpots[i];
        }
        return null;
    }

    public static List<FishingSpot> GetAllFishingSpots()
    {
        // Returns the registry list itself, so a caller that changes it changes the registry.
        return s_FishingSpots;
    }
}
