/*
 * Holds the story messages for one level, plus an optional building focus, from a CSV row. Message
 * columns MSG1, MSG2 and onward are read in order until the first empty one, so a gap ends the
 * list. For example, MSG1 and MSG3 filled with MSG2 empty yields one message.
 */
using UnityEngine;
using System.Collections.Generic;

public class StoryMessageData
{
    public int m_Level                      = -1;
    public List<string> m_Messages          = new List<string>();
    public string m_BuildingFocus           = string.Empty;

    public StoryMessageData( CSVDatabase.CSVRow entry )
    {
        this.m_Level                        = entry.GetInteger("Level");
        this.m_BuildingFocus                = entry.GetString("BuildingFocus");

        int numMessages = 1;
        while (true)
        {
            string nextMessage = entry.GetString("MSG" + numMessages);

            if (string.IsNullOrEmpty(nextMessage))
            {
                break;
            }

            this.m_Messages.Add( nextMessage );
            numMessages++;
        }
    }

}
