using System.Collections.Generic;

/// <summary>
/// A set of coins, premium currency, people and named resources, used for costs and rewards.
/// </summary>
public class ResourceBundle
{
	public delegate void SpendResourcesDelegate();

	public int m_Coins = 0;
	public int m_Premium = 0;
	public int m_People = 0;
	public Dictionary<string, int> m_Resources = new Dictionary<string, int>();

	public ResourceBundle()
	{
	}

	public ResourceBundle(string resource, int amount)
	{
		SetResource(resource, amount);
	}

	public ResourceBundle(CraftingData data)
	{
		PopulateFromCraftData(data);
	}

	public ResourceBundle(EconomyLevelData data, bool includePeople)
	{
		PopulateFromEconomy(data, includePeople);
	}

	public void SetResource(string resource, int amount)
	{
		if (!string.IsNullOrEmpty(resource))
		{
			m_Resources[resource] = amount;
		}
	}

	/// <summary>
	/// The cost of building the level: coins, premium, resources and, if asked, the builders.
	/// </summary>
	public void PopulateFromEconomy(EconomyLevelData data, bool includePeople = false)
	{
		m_Coins = data.BuildCostCoins;
		m_Premium = data.BuildCostPremium;
		m_People = includePeople ? data.m_BuildCostPeople : 0;
		foreach (KeyValuePair<string, int> cost in data.m_ResourceCosts)
		{
			SetResource(cost.Key, cost.Value);
		}
	}

	public void PopulateFromCraftData(CraftingData data)
	{
		SetResource(data.m_ResourceA, data.m_QtyA);
		SetResource(data.m_ResourceB, data.m_QtyB);
		SetResource(data.m_ResourceC, data.m_QtyC);
		SetResource(data.m_ResourceD, data.m_QtyD);
	}
}
