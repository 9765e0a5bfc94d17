/// <summary>
/// Holds one coin pack row: product ID, coin amount, premium cost, bonus percent and bonus tag.
/// Each numeric cell defaults to 0 when missing.
/// </summary>
public class CoinPackData
{
    public string m_ProductId = string.Empty;
    public int m_PremiumCost = 0;
    public int m_NumCoins = 0;
    public int m_BonusPercent = 0;
    public string m_BonusTag = string.Empty;

    public CoinPackData(CSVDatabase.CSVRow entry)
    {
        m_ProductId = entry.GetString("ID");
        m_BonusTag = entry.GetString("BonusTag");
        m_NumCoins = entry.GetInteger("NumCoins", 0);
        m_PremiumCost = entry.GetInteger("PremiumCost", 0);
        m_BonusPercent = entry.GetInteger("BonusPercent", 0);
    }
}
