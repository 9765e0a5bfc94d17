/// <summary>
/// Shows one task in the task menu. SetMenuData finds the title, price, time, progress and speed-up
/// parts once, and Refresh fills them from the task list entry at this row's index. Tasks with a
/// time-left callback get a countdown and progress bar while time remains. The callback is read
/// once per Refresh, so this class only updates the display when Refresh runs again.
/// </summary>
public class MenuOptionTaskMenuItem : Jet.Menus.MenuOption
{
    private MenuLayerTaskMenu.TaskData m_MyData;

    private Jet.SVG.SVGImage m_Icon;
    private Jet.SVG.SVGText m_Title;
    private Jet.SVG.SVGText m_TimeLeft;
    private Jet.SVG.SVGText m_Price;

    private Jet.SVG.SVGEntity m_ProgressBar;
    private Jet.SVG.SVGEntity m_SpeedUpButton;
    private Jet.SVG.SVGPanel m_CountFill;
    private Jet.SVG.SVGEntity m_CountBackground;

    public MenuOptionTaskMenuItem()
    {
    }

    public override void SetMenuData(Jet.Menus.MenuLayer layer, Jet.SVG.SVGResource svg, System.Xml.XmlElement element)
    {
        base.SetMenuData(layer, svg, element);
        var str = element.GetAttribute("name");
        var entity = m_SVGEntity.Find(m_SVGEntity, str, typeof(Jet.SVG.SVGEntity));
        m_Title = entity.Find(entity, "Title", typeof(Jet.SVG.SVGText)) as Jet.SVG.SVGText;
        m_Price = entity.Find(entity, "Price", typeof(Jet.SVG.SVGText)) as Jet.SVG.SVGText;
        m_TimeLeft = entity.Find(entity, "TimeLeft", typeof(Jet.SVG.SVGText)) as Jet.SVG.SVGText;
        m_ProgressBar = entity.Find(entity, "Progress_Null", typeof(Jet.SVG.SVGEntity));
        m_CountFill = entity.Find(entity, "ProgressFill", typeof(Jet.SVG.SVGPanel)) as Jet.SVG.SVGPanel;
        m_CountBackground = entity.Find<Jet.SVG.SVGEntity>("ProgressBG");
        m_SpeedUpButton = entity.Find<Jet.SVG.SVGEntity>("SpeedUpButton");
        m_Icon = entity.Find(entity, "Icon", typeof(Jet.SVG.SVGImage)) as Jet.SVG.SVGImage;

        m_Title.SetTextBoxType(Jet.SVG.SVGTextBoxType.SVGTextBox_Fit);
    }

    public override void Refresh(int index)
    {
        base.Refresh(index);

        // Reset first. When index is past the end of the list, m_MyData stays null and the parts
        // keep their earlier state.
        m_MyData = null;

        var data = MenuLayerTaskMenu.GetTaskData();

        if (data.Count > index)
        {
            m_MyData = data[index];

            // The title joins the building name and the localised task name with a colon, so a
            // building Farm and task Harvest give Farm:Harvest.
            m_Title.SetText( m_MyData.m_BuildingName + ":" + m_MyData.m_LocalisedTaskName);
            m_Price.SetText( m_MyData.m_PremiumCost.ToString());

            var percentageCompleteFloat = 0.0f;
            if(m_MyData.m_TimeLeftCallback != null)
            {
                m_TimeLeft.SetVisible(true);
                m_ProgressBar.SetVisible(true);

                var timeLeftSecs = m_MyData.m_TimeLeftCallback();

                // Zero or negative time left counts as finished, and the time, bar and speed-up
                // button are hidden.
                if(timeLeftSecs > 0)
                {
                    m_TimeLeft.SetNumber(timeLeftSecs, Jet.SVG.SVGTextNumberFormat.SVGTextNumberFormat_dD_hH_mM_sS_Longest2);
                    m_TimeLeft.SetVisible(true);

                    // Fraction done. Example: a 600 second task with 150 seconds left gives 1 -
                    // 150/600 = 0.75, so the fill is cropped to three quarters.
                    percentageCompleteFloat = 1.0f - ((float)timeLeftSecs / (float)m_MyData.m_TaskDurationSeconds );
                    // Set bar progress.
                    m_CountFill.SetHorizontalFillCrop(percentageCompleteFloat);

                    m_CountFill.SetVisible(true);
                    m_CountBackground.SetVisible(true);
                    m_SpeedUpButton.SetVisible(true);
                }
                else
                {
                    m_TimeLeft.SetVisible(false);
                    m_ProgressBar.SetVisible(false);
                    m_SpeedUpButton.SetVisible(false);
                }
            }
            else
            {
                m_TimeLeft.SetVisible(false);
                m_ProgressBar.SetVisible(false);
            }

            // When SetTexture reports failure with this path, the same path is tried again through
            // SetTextureFromPath.
            if(!m_Icon.SetTexture(m_MyData.m_IconPath))
            {
                m_Icon.SetTextureFromPath(m_MyData.m_IconPath);
            }
        }
    }
}
