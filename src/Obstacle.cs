/*
 * Keeps a static count of obstacles alive, guarded by a per-instance flag so each obstacle adds
 * one in Start and removes one in OnDestroy. Removal registers a spawn point, adds stats and may
 * queue a coin/premium reward popup.
 */
using UnityEngine;
using Jet;

public class Obstacle: Building
{
	private bool m_ObstacleCounted = false;

	public static int ObstacleCount
	{
		get; private set;
	}

	public override bool ShowPlotMarkerWhenSelected() { return true; }
    public override bool UseOffsetCameraWhenSelected() { return false; }
    public override void Start()
	{
		base.Start();

		if(!m_ObstacleCounted)
		{
			m_ObstacleCounted = true;
			ObstacleCount++;
		}
	}

	public override void OnDestroy()
	{
		base.OnDestroy();

		if(m_ObstacleCounted)
		{
			m_ObstacleCounted = false;
			ObstacleCount--;
		}
	}

	public override void OnRemove()
	{
		base.OnRemove();

		// Obstacles still in the default build state are skipped entirely: no spawn point, no
		// stats, no reward.
		if(GetBuildState() != BuildState.eBuildState_Default)
		{
			GameWorld.GetInstance().GetObstacleManager().AddObstacleSpawnPoint(this);

			var gridSize = GetGridSize();
			var tiles = Mathf.FloorToInt(gridSize.x * gridSize.y);

			if(!GameCheats.CAN_REMOVE_ANYTHING && GetBuildState() == BuildState.eBuildState_RemoveCompleteWaitingForHarvest &&
               GetEconomyData() != null && (GetEconomyData().m_RemovalRewardCoins > 0 || GetEconomyData().m_RemovalRewardPremium > 0))
            {
				// Range(0,101) gives 0 to 100, so a setting of 20 passes for 81–100 (20 of 101
				// values). The first obstacle ever removed, with the stat still 0, always gets the
				// reward.
				var chance = UnityEngine.Random.Range(0,101);

				if(chance > 100 - SettingsDatabase.Instance().GetIntSetting("OBSTACLE_REWARD_CHANCE_PERCENTAGE") || 
                    Singleton<StatsManager>.Instance().GetStat("ObstacleRemoved") == 0.0f)
				{
	                ResourceBundle bundle = new ResourceBundle();
	                bundle.m_Coins = GetEconomyData().m_RemovalRewardCoins;
	                bundle.m_Premium = GetEconomyData().m_RemovalRewardPremium;
	                MenuLayerScavengePopup.SetData(bundle);
	                MenuRoot.Instance().QueuePopup("MenuLayerScavengePopup");
	            }

            }

			// Stats are added after the reward check, so the first-removal test above sees the
			// count before this removal.
			Singleton<StatsManager>.Instance().AddToStat("ObstacleRemoved", 1.0f, this);
			Singleton<StatsManager>.Instance().AddToStat("SpaceCleared", tiles, null);

		}
	}

	static private GameObject s_PlotMarkerAssetFG;

	protected override void AddBuildCompleteAlert()
	{
	}
}
