/*
 * Shows a daily reward crate of one size only while that size is available, and moves the camera
 * to it on the frame it appears.
 */
using UnityEngine;
using Jet;

public class RewardCrate : MonoBehaviour
{
    public enum CrateType { eRewardSmall, eRewardLarge };

    public CrateType m_CrateType = CrateType.eRewardLarge;
    private Renderer m_Renderer;
    private bool m_Enabled = false;

    void Start()
    {
        m_Renderer = GetComponent<Renderer>();
        transform.localScale = new Vector3(1.5f, 1.5f, 1.5f);
        
    }

    void Update()
    {
        if(Singleton<DailyRewardsManager>.Instance().IsLargeCrateAvailable() && 
           m_CrateType == CrateType.eRewardLarge)
        {
            // Focus happens only on the transition from hidden to shown, not every frame.
            if(!m_Enabled)
            {
                FocusOnCrate();               
            }
            m_Enabled = true;

        }
        else if(Singleton<DailyRewardsManager>.Instance().IsSmallCrateAvailable() && 
                m_CrateType == CrateType.eRewardSmall)
        {
            if(!m_Enabled)
            {
                FocusOnCrate();
            }
            m_Enabled = true;
        }
        else
        {
            m_Enabled = false;
        }
        
        m_Renderer.enabled = m_Enabled;
    }

    private void FocusOnCrate()
    {
        GameWorld.GetInstance().CancelCurrentSelection();
        CameraController.GetInstance().SetFocusOnLocation(true, transform.position, true);
    }

    /// <summary>
    /// Claims only while shown; returns whether the tap was consumed.
    /// </summary>
    public bool OnTap()
    {
        if(!m_Enabled)
            return false;

        Singleton<DailyRewardsManager>.Instance().ClaimCrate(m_CrateType);
        return true;
    }
}
