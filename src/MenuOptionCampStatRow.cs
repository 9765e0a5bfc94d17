/*
 * Shows one key/value text row from a static list that every row shares. SetData must supply the
 * list before rows refresh, and Refresh(index) shows entry index or hides both texts when the list
 * is null or too short.
 */
using System.Xml;
using System.Collections.Generic;
using UnityEngine;
using Jet.Menus;
using Jet.SVG;

public class MenuOptionCampStatRow : MenuOption
{
    public class RowData
    {
        public string m_Title0 = string.Empty;
        public string m_Value0 = string.Empty;
    }

    private SVGEntity m_Root;
    private SVGText m_Title0;
    private SVGText m_Value0;

    /// <summary>
    /// Shared by all instances; replacing it changes what every row shows on its next Refresh.
    /// </summary>
    static List<RowData> s_Data;

    public static void SetData(List<RowData> data)
    {
        s_Data = data;
    }

    public override void SetMenuData(MenuLayer layer, SVGResource svg, XmlElement element)
    {
        base.SetMenuData(layer, svg, element);

        string name = element.GetAttribute("name");
        SVGEntity root = m_SVGEntity.Find(m_SVGEntity, name);

        m_Root = root;
        // The row's texts are the elements named "Key0" and "Value0" under its named child.
        m_Title0 = root.Find(root, "Key0") as SVGText;
        m_Value0 = root.Find(root, "Value0") as SVGText;
    }

    public override void Refresh(int index)
    {
        base.Refresh(index);

        if(s_Data != null && s_Data.Count > index)
        {
            RowData rowData = s_Data[index];
            m_Title0.SetVisible(true);
            m_Value0.SetVisible(true);
            m_Title0.SetText(rowData.m_Title0);
            m_Value0.SetText(rowData.m_Value0);
        }
        else
        {
            m_Title0.SetVisible(false);
            m_Value0.SetVisible(false);
        }
    }
}
