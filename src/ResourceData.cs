/// <summary>
/// Reads a resource's ID and XP reward from the ID and XP columns of a CSV row.
/// </summary>
public class ResourceData
{
	public string m_Id = string.Empty;
	public float m_XpReward;
	public float m_Premium;

	public ResourceData(CSVDatabase.CSVRow entry)
	{
		m_Id = entry.GetString("ID");
		m_XpReward = entry.GetNumber("XP");
	}
}
