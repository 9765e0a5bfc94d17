/*
 * Menu layer that fades its root while popups are up, keeps a pulsing scale value, and plays
 * queued scale-pop tweens. Instance must run first, because it finds the root that Process fades
 * every frame. Process sets the opacity from how long a popup has been shown or hidden, and only
 * while focused does it advance the pulse that GetPulseScale reads. Animate steps the scale-pop
 * queue, and queued items finish in list order when blocking is used.
 */
using System.Collections.Generic;
using UnityEngine;
using Jet.Menus;
using Jet.SVG;

public class MenuLayerYZMenu : MenuLayer
{
    private const float m_PulseScalePerSec = 0.75f;
    private const float m_PopupFadeTime = 0.25f;

    /// <summary>
    /// One queued scale tween. It waits m_DelayLeft seconds, then eases from start to end scale
    /// over m_TotalTime, and is removed once m_Done is set.
    /// </summary>
    class ScalePopItem
    {
        public SVGEntity m_Entity;
        public Vector2 m_StartScale;
        public Vector2 m_EndScale;
        public float m_DelayLeft;
        public float m_TotalTime = .2f;
        public float m_ElapsedTime;
        public bool m_BlockQueue;
        public bool m_Done;
    }

    protected SVGEntity m_Root;

    protected bool m_PartialHideUnderPopups;
    protected bool m_PopupsModifyOpacity = true;

    /// <summary>
    /// Seconds the popup has been shown or hidden; each timer resets to zero while the other state
    /// holds.
    /// </summary>
    protected float m_PopupShownTime;
    protected float m_PopupHiddenTime;

    private float m_PulseRatio;
    private float m_PulseDirection = 1;
    private float m_PulseMax = 1.15f;
    private float m_PulseMin = .95f;

    private List<ScalePopItem> m_ScalePopItems = new List<ScalePopItem>();

    public MenuLayerYZMenu()
    {
    }

    public override bool Instance()
    {
        bool instanced = base.Instance();
        m_Root = GetSVGResource().Find("Root");

        return instanced;
    }

    public override void EnterPage()
    {
        base.EnterPage();
        // Equal to m_PopupFadeTime, so if no popup is up the first Process clamps fade to 1 and
        // the page appears at full opacity at once.
        m_PopupHiddenTime = 0.25f;
    }

    //Return True if the page is exitable.
    public override bool ExitPage(eMenuAction action = eMenuAction.eAction_Select)
    {
        if (!base.ExitPage(action))
            return false;

        return true;
    }

    public override bool Animate()
    {
        bool animated = base.Animate();
        ProcessScalePops();
        return animated;
    }

    void ProcessPulse()
    {
        // Ping-pongs the ratio between 0 and 1; at 0.75 per second one sweep takes about 1.33 s.
        if (m_PulseRatio >= 1f)
            m_PulseDirection = -1f;
        else if (m_PulseRatio <= 0f)
            m_PulseDirection = 1f;

        m_PulseRatio += (m_PulseScalePerSec * Time.deltaTime) * m_PulseDirection;
        m_PulseRatio = Mathf.Clamp(m_PulseRatio, 0, 1);
    }

    public float GetPulseScale()
    {
        float cubic = (float)MathUtils.Easing.EaseInOut(m_PulseRatio, MathUtils.EasingType.Quadratic);
        // Maps the eased ratio onto 0.95..1.15; an eased value of 0.5 gives 0.95 + 0.2 * 0.5 =
        // 1.05.
        float value = m_PulseMin + ((m_PulseMax - m_PulseMin) * cubic);

        return value;
    }

    public override void Process()
    {
        base.Process();

        if (m_PopupsModifyOpacity)
        {
            if (MenuRoot.Instance().IsPopupShown(null))
            {
                m_PopupShownTime += Time.deltaTime;
                // After 0.1 s shown, fade is 1 - 0.1/0.25 = 0.6; with partial hide, Mathf.Lerp
                // clamps its t, so opacity settles at 0.3 once fade drops below zero.
                float fade = 1f - (m_PopupShownTime / m_PopupFadeTime);
                if (m_PartialHideUnderPopups)
                    m_Root.SetOpacity(Mathf.Lerp(0.3f, 1, fade));
                else
                    m_Root.SetOpacity(fade);

                m_PopupHiddenTime = 0;
            }
            else
            {
                m_PopupHiddenTime += Time.deltaTime;
                float fade = m_PopupHiddenTime / m_PopupFadeTime;
                if (fade > 1f)
                    fade = 1f;

                if (m_PartialHideUnderPopups)
                    m_Root.SetOpacity(Mathf.Lerp(0.3f, 1, fade));
                else
                    m_Root.SetOpacity(fade);
                m_PopupShownTime = 0;
            }
        }

        // Do not process pulses or camera when this menu is not in focus.
        if (!HasFocus())
            return;

        // Only the focused layer reports menu touch to the camera and advances the pulse.
        CameraController.GetInstance().SetMenusHasTouch();
        ProcessPulse();
    }

    public void QueueScalePopEntry(SVGEntity entity, Vector2 startScale, Vector2 endScale, float delay, bool blockQueue, float duration = .3f)
    {
        // A null entity is ignored and nothing is queued.
        if (entity == null)
            return;

        ScalePopItem pop = new ScalePopItem();
        pop.m_Entity = entity;
        pop.m_StartScale = startScale;
        pop.m_EndScale = endScale;
        pop.m_DelayLeft = delay;
        pop.m_TotalTime = duration;
        pop.m_ElapsedTime = 0f;
        pop.m_BlockQueue = blockQueue;
        pop.m_Done = false;
        // Applied at once so the entity sits at its start scale during the delay.
        pop.m_Entity.SetScale(startScale);

        m_ScalePopItems.Add(pop);
    }

    public void ClearScalePopEntryQueue()
    {
        // Snaps each pending entity to its end scale before dropping it, so no element is left
        // mid-tween.
        foreach (var scalePopItem in m_ScalePopItems)
            scalePopItem.m_Entity.SetScale(scalePopItem.m_EndScale);
        m_ScalePopItems.Clear();
    }

    /// <summary>
    /// Subclasses can return true to freeze every timer in the queue for this frame.
    /// </summary>
    protected virtual bool ScalePopBlocked()
    {
        return false;
    }

    void ProcessScalePops()
    {
        bool queueBlocked = ScalePopBlocked();

        for (int i = 0; i < m_ScalePopItems.Count; ++i )
        {
            ScalePopItem pop = m_ScalePopItems[i];

            // While blocked, timers don't advance, but the current scale is still reapplied below.
            if (!queueBlocked)
            {
                //Process delay.
                if (pop.m_DelayLeft > 0f)
                {
                    pop.m_DelayLeft -= Time.deltaTime;
                }
                else //DO the pop.
                {
                    pop.m_ElapsedTime += Time.deltaTime;
                    // Clamping makes the final ratio exactly 1, so the end scale is set before the
                    // item is removed. Delay 0.1 and duration 0.3: 0.15 s after the delay the
                    // ratio is 0.5.
                    if (pop.m_ElapsedTime > pop.m_TotalTime)
                    {
                        pop.m_ElapsedTime = pop.m_TotalTime;
                        pop.m_Done = true;
                    }
                }
            }

            float ratio = pop.m_ElapsedTime / pop.m_TotalTime;
            ratio = (float)MathUtils.Easing.EaseInOut(ratio, MathUtils.EasingType.Cubic);

            pop.m_Entity.SetScale(Vector2.Lerp(pop.m_StartScale, pop.m_EndScale, ratio));

            // A blocking item holds back every later item, even during its own delay, until it is
            // removed.
            if (pop.m_BlockQueue)
                queueBlocked = true;
        }

        // Walks backward so RemoveAt does not shift items that are still to be checked.
        for (int i = m_ScalePopItems.Count - 1; i >= 0; --i)
            if (m_ScalePopItems[i].m_Done)
                m_ScalePopItems.RemoveAt(i);
    }

    public override void Render(float Delta)
    {
        base.Render(Delta);
    }
};
