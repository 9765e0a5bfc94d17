/*
 * Holds one quest text entry from a CSV row: its group, the dictionary tag of its description, a
 * title and a building id. QuestData.GetBlurbForQuantity picks a random entry of a group and looks
 * up its m_RawTag.
 */
using UnityEngine;

public class QuestText
{
    public string m_Group                   = string.Empty;
    public string m_RawTag                  = string.Empty;
    public string m_Title                   = string.Empty;    
    public string m_BuildingId              = string.Empty;
    
    public QuestText( CSVDatabase.CSVRow entry )
    {
        this.m_Group        = entry.GetString("Group");
        this.m_RawTag       = entry.GetString("Description");
        this.m_Title        = entry.GetString("Title");        
        this.m_BuildingId   = entry.GetString("Building");
    }
}
