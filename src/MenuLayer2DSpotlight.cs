/*
 * Draws a dark overlay with a rectangular hole (the spotlight) around a target, and optional
 * letterbox bars, for this menu layer. Callers use the static instance to show the spot on an SVG
 * entity, an SVG point or a world position, or to hide it. Each of those calls records a start and
 * a desired size and position and resets the lerp. Every LateProcess then projects 3D targets,
 * steps the lerp, scales and moves the SpotLightNull entity, fades its opacity and drives the
 * tap-icon animation. Render submits black fill quads around InnerNull's bounds and the letterbox
 * bars.
 */
using System;

using Jet.Menus;
using Jet.SVG;

using UnityEngine;

public class MenuLayer2DSpotlight : MenuLayer
{
    /// <summary>
    /// Set in Initialize only after base initialization succeeds, so GetInstance returns null until
    /// then; Process and the SetLayer methods go through it.
    /// </summary>
    static MenuLayer2DSpotlight s_Instance = null;

    /// <summary>
    /// Holds 1 and is used as the end of the spot lerp, the lower bound of its speed, the letterbox
    /// on target, and the initial value of several sizes and timers.
    /// </summary>
    const float m_LetterBoxOnTarget = 1f;

    bool m_DesiredSpotEnabled = false;

    /// <summary>
    /// Progress from the m_Start values to the m_Desired values, in [0, 1]; at 1 the current size
    /// and position equal the desired ones.
    /// </summary>
    float m_SpotLerp = 0f;
    Vector2 m_CurrentSpotSize = new Vector2(m_LetterBoxOnTarget, m_LetterBoxOnTarget);
    public Vector2 m_CurrentSpotPosition = new Vector2(0f, 0f);
    Vector2 m_DesiredSpotSize = new Vector2(m_LetterBoxOnTarget, m_LetterBoxOnTarget);
    Vector2 m_DesiredSpotPosition = new Vector2(0f, 0f);
    Vector2 m_StartSpotSize = new Vector2(m_LetterBoxOnTarget, m_LetterBoxOnTarget);
    public Vector2 m_StartSpotPosition = new Vector2(0f, 0f);
    float m_SpotLerpSpeed = m_LetterBoxOnTarget;

    bool m_In3DMode = false;
    Vector3 m_3DTargetPos = new Vector3(0f, 0f, 0f);
    float m_3DRadius = m_LetterBoxOnTarget;
    bool m_3DTargetReached = false;

    /// <summary>
    /// Seconds left before the tap icon reveal starts once the spot is mostly faded in; reset to 1
    /// whenever the icon is turned off.
    /// </summary>
    float m_TapDelay = m_LetterBoxOnTarget;

    /// <summary>
    /// Size of InnerNull's bounds at initialization; spot sizes are divided by it to get the scale
    /// applied to SpotLightNull.
    /// </summary>
    Vector2 m_SpotSourceSize = new Vector2(m_LetterBoxOnTarget, m_LetterBoxOnTarget);
    /// <summary>
    /// Replaced in Instance by 1.2 times the screen size, so a hidden spot's hole extends past
    /// every screen edge.
    /// </summary>
    Vector2 SPOT_SIZE_HIDDEN = new Vector2(100000f, 100000f);

    SVGEntity m_SpotLightNull = null;
    SVGEntity m_InnerNull = null;
    SVGEntity m_TapIconNull = null;
    bool m_ShowTapIcon = false;

    SDSSpriteRenderer.Sprite m_LeftFill = null;
    SDSSpriteRenderer.Sprite m_RightFill = null;
    SDSSpriteRenderer.Sprite m_TopFill = null;
    SDSSpriteRenderer.Sprite m_BotFill = null;
    SDSSpriteRenderer.Sprite m_LetterBoxTop = null;
    SDSSpriteRenderer.Sprite m_LetterBoxBot = null;
    /// <summary>
    /// Letterbox amount in [0, 1], moved toward m_LetterBoxTarget (0 or 1) at 1.5 per second in
    /// UpdateLetterBox.
    /// </summary>
    float m_LetterBoxInterp = 0f;
    float m_LetterBoxTarget;
    float m_LetterBoxSpeed = 1.5f;

    /// <summary>
    /// Upper clamp for the spot's faded-in opacity, read from SpotLightNull in Initialize.
    /// </summary>
    float m_DefaultOpacity = m_LetterBoxOnTarget;

    /// <summary>
    /// Shared scratch array holding the four corners of each quad submitted in RenderSpotLight and
    /// RenderLetterBox.
    /// </summary>
    static Vector3[] m_TmpCoords = new Vector3[4];

    public static MenuLayer2DSpotlight GetInstance()
    {
        return s_Instance;
    }

    public override bool Instance()
    {

        bool success = base.Instance();

        // Initialize, LateProcess and the render methods use these entities without null checks,
        // so the SVG resource must contain all three names.
        m_SpotLightNull = GetSVGResource().Find("SpotLightNull");
        m_InnerNull = GetSVGResource().Find("InnerNull");
        m_TapIconNull = GetSVGResource().Find("TapIconNull");

        m_LeftFill = new SDSSpriteRenderer.Sprite();
        m_RightFill = new SDSSpriteRenderer.Sprite();
        m_TopFill = new SDSSpriteRenderer.Sprite();
        m_BotFill = new SDSSpriteRenderer.Sprite();
        m_LetterBoxTop = new SDSSpriteRenderer.Sprite();
        m_LetterBoxBot = new SDSSpriteRenderer.Sprite();

        SPOT_SIZE_HIDDEN = new Vector2(Screen.width, Screen.height) * 1.2f;

        TexturePageLoader.TextureMapping mapping = MenuRoot.Instance().GetTexturePages().GetTextureMapping("Fill_32");
        // Converts the Fill_32 UV range (x, y offset and z, w extent) into min and max corners; a
        // range of (0.5, 0.25, 0.1, 0.1) gives (0.5, 0.25) to (0.6, 0.35). All six quads share
        // this material and these UVs and differ only in vertices and color.
        Vector2[] uvs = { Vector2.zero, Vector2.one };
        Vector4 uvRange = mapping.m_UVRange;
        uvs[0].x = uvRange.x;
        uvs[0].y = uvRange.y;
        uvs[1].x = uvRange.x + uvRange.z;
        uvs[1].y = uvRange.y + uvRange.w;

        m_LeftFill.SetMaterial(mapping.m_TexturePageRef.m_Material);
        m_LeftFill.SetTextureUV(uvs);
        m_RightFill.SetMaterial(mapping.m_TexturePageRef.m_Material);
        m_RightFill.SetTextureUV(uvs);
        m_TopFill.SetMaterial(mapping.m_TexturePageRef.m_Material);
        m_TopFill.SetTextureUV(uvs);
        m_BotFill.SetMaterial(mapping.m_TexturePageRef.m_Material);
        m_BotFill.SetTextureUV(uvs);
        m_LetterBoxTop.SetMaterial(mapping.m_TexturePageRef.m_Material);
        m_LetterBoxTop.SetTextureUV(uvs);
        m_LetterBoxBot.SetMaterial(mapping.m_TexturePageRef.m_Material);
        m_LetterBoxBot.SetTextureUV(uvs);

        return success;

    }

    public override bool Initialize()
    {

        bool success = base.Initialize();

        if (!success)
        {
            return false;
        }

        s_Instance = this;

        Vector2 startExtents;
        Vector2 endExtents;
        // InnerNull's bounds give the spot's unscaled size; a 100-wide source and a 400-wide
        // desired size give an x scale of 4 in ApplySpotProperties.
        m_InnerNull.GetBounds(out startExtents, out endExtents);
        m_SpotSourceSize = new Vector2(Math.Abs(startExtents.x - endExtents.x), Math.Abs(startExtents.y - endExtents.y));

        // Teleporting snaps the spot straight to the hidden size, so it does not animate open on
        // the first frame.
        HideSpot(true);

        m_DefaultOpacity = m_SpotLightNull.GetOpacity();

        return success;
    }

    public override void EnterPage()
    {
        base.EnterPage();
    }

    public override bool ExitPage(eMenuAction action = eMenuAction.eAction_Select)
    {
        if (!base.ExitPage(action))
        {
            return false;
        }
        return true;
    }

    public override bool Animate()
    {

        bool success = base.Animate();

        return success;
    }

    /// <summary>
    /// Number-key bindings for the spot and letterbox. Holding 0 hides the spot, 9 and 8 show 2D
    /// spots at fixed SVG positions in the top4 group, and 7 puts a 3D spot on the selected
    /// building or else the camp fire. Key 6 toggles the letterbox once per press because it uses
    /// GetKeyDown. Held keys repeat their call every frame, which restarts the lerp each time.
    /// </summary>
    public override void Process()
    {
        if( Input.GetKey(KeyCode.Alpha0) )
        {
            GetInstance().HideSpot( false );
        }
        else if( Input.GetKey(KeyCode.Alpha9) )
        {
            SetLayerInfrontOfMenus();
            ShowTapIcon( true );
            GetInstance().ShowSpot2D(new Vector2(-400f, 0f), 400f);
        }
        else if( Input.GetKey(KeyCode.Alpha8) )
        {
            SetLayerInfrontOfMenus();
            ShowTapIcon( true );
            GetInstance().ShowSpot2D(new Vector2(600.0f, 300.0f), 100.0f);
        }
        else if( Input.GetKey(KeyCode.Alpha7) )
        {
            ShowTapIcon( true );
            SetLayerBehindMenus();

            if( GameWorld.GetInstance() != null )
            {
                if( GameWorld.GetInstance().GetSelectedBuilding() != null )
                {
                    Building building = GameWorld.GetInstance().GetSelectedBuilding();
                    GetInstance().ShowSpot3D(building.transform.position, building.GetGridSize().x);
                }
                else if( CampFire.GetInstance() != null )
                {
                    Building building = CampFire.GetInstance();
                    GetInstance().ShowSpot3D(building.transform.position, building.GetGridSize().x);
                }
            }
        }
        else if ( Input.GetKeyDown(KeyCode.Alpha6) )
        {
            // Any nonzero target counts as on, so the key turns the letterbox off; otherwise it
            // moves the layer to the top3 render group before turning it on.
            if(m_LetterBoxTarget > 0.0f)
            {
                SetLetterBox(false);
            }
            else
            { 
                SetLayerBehindMessages();
                SetLetterBox(true);
            }
        }

    }

    public void SetLayerBehindMenus()
    {
        GetInstance().SetRenderGroupName("vignette");
    }
    public void SetLayerInfrontOfMenus()
    {
        GetInstance().SetRenderGroupName("top4");
    }
    public void SetLayerBehindMessages()
    {
        GetInstance().SetRenderGroupName("top3");
    }

    public override void LateProcess()
    {
        base.LateProcess();

        // 3D targets are projected again every frame so the spot follows camera movement; this
        // must come before the lerp step that reads the desired values.
        if (m_In3DMode)
        {
            Translate3DTo2D();
        }

        AnimateSpotPositon();
        // ApplySpotProperties always makes SpotLightNull visible; the opacity block below runs
        // later and sets the final visibility from the faded opacity.
        ApplySpotProperties();

        UpdateLetterBox();

        // Fades at 2 per second toward the enabled state and clamps to [0, m_DefaultOpacity]; with
        // a default of 0.8, a full fade in takes about 0.4 s.
        float desiredOpacity = m_SpotLightNull.GetOpacity();
        if (m_DesiredSpotEnabled)
        {
            if (desiredOpacity < 1.0f)
            {
                desiredOpacity += Time.deltaTime * 2.0f;
            }
        }
        else
        {
            if (desiredOpacity > 0.0f)
            {
                desiredOpacity -= Time.deltaTime * 2.0f;
            }
        }

        desiredOpacity = Mathf.Clamp(desiredOpacity, 0.0f, m_DefaultOpacity);

        m_SpotLightNull.SetOpacity(desiredOpacity);
        m_SpotLightNull.SetVisible(desiredOpacity > 0.0f);

        if (m_ShowTapIcon)
        {
            // The tap icon waits until the spot is past 80% of its full opacity, then counts down
            // m_TapDelay, then plays TapReveal with TapLoop queued; the Finished check stops it
            // from restarting a sequence that is already playing.
            if (desiredOpacity > (m_DefaultOpacity * 0.8f))
            {
                if (m_TapDelay > 0.0f)
                {
                    m_TapDelay -= Time.deltaTime;
                }
                else if (GetSubAnimationPlayer().Finished())
                {
                    GetSubAnimationPlayer().PlaySequence("TapReveal");
                    GetSubAnimationPlayer().QueueSequence("TapLoop", -1);
                }
            }
        }
        else
        {
            // Turning the icon off stops any playing or queued sequence, hides the icon and rearms
            // the one-second delay for the next reveal.
            if (!GetSubAnimationPlayer().Finished())
            {
                GetSubAnimationPlayer().ClearSequenceQueue();
                GetSubAnimationPlayer().Stop();
            }
            m_TapIconNull.SetOpacity(0.0f);
            m_TapDelay = 1.0f;
        }
    }

    /// <summary>
    /// The scale on each axis is the current size over m_SpotSourceSize; the tap icon is kept at
    /// the spot's position.
    /// </summary>
    void ApplySpotProperties()
    {
        float x = (m_CurrentSpotSize.x / m_SpotSourceSize.x);
        float y = (m_CurrentSpotSize.y / m_SpotSourceSize.y);
        m_SpotLightNull.SetScale(new Vector3(x, y));
        m_SpotLightNull.SetPosition(m_CurrentSpotPosition);
        m_SpotLightNull.SetVisible(true);

        m_TapIconNull.SetPosition(m_CurrentSpotPosition);
    }

    /// <summary>
    /// Advances m_SpotLerp at a speed that grows with travel distance and is clamped to [1, 2] per
    /// second, so each move lasts between 0.5 and 1 s. For example, 200 units gives 0.5, raised to
    /// 1 (1 s); 600 gives 1.5 (about 0.67 s); 1000 gives 2.5, capped at 2 (0.5 s). Returns true
    /// once the lerp has reached 1.
    /// </summary>
    bool AnimateSpotPositon()
    {
        m_SpotLerpSpeed = (m_StartSpotPosition - m_DesiredSpotPosition).magnitude * 0.0025f;

        if (m_SpotLerpSpeed < m_LetterBoxOnTarget)
        {
            m_SpotLerpSpeed = m_LetterBoxOnTarget;
        }

        if (m_SpotLerpSpeed > 2.0f)
        {
            m_SpotLerpSpeed = 2.0f;
        }

        m_SpotLerp += m_SpotLerpSpeed * Time.deltaTime;
        // On arrival the current values are set exactly to the desired ones, and a 3D spot is
        // flagged as reached so Translate3DTo2D starts snapping to the projected target.
        if (m_SpotLerp > m_LetterBoxOnTarget)
        {
            m_SpotLerp = m_LetterBoxOnTarget;
            m_CurrentSpotPosition = m_DesiredSpotPosition;
            m_CurrentSpotSize = m_DesiredSpotSize;

            if (m_In3DMode && (m_3DTargetReached == false))
            {
                m_3DTargetReached = true;
            }
        }
        else
        {
            Vector3 deltaPos = m_StartSpotPosition - m_DesiredSpotPosition;
            // The axis with the larger travel is eased (quadratic in-out) and the other is linear,
            // so the spot moves along a curve rather than a straight line.
            if (Mathf.Abs(deltaPos.x) < Math.Abs(deltaPos.y))
            {
                m_CurrentSpotPosition.x = Mathf.Lerp(m_StartSpotPosition.x, m_DesiredSpotPosition.x, m_SpotLerp);
                m_CurrentSpotPosition.y = Mathf.Lerp(m_StartSpotPosition.y, m_DesiredSpotPosition.y, MathUtils.Easing.EaseInOut(m_SpotLerp, MathUtils.EasingType.Quadratic));
            }
            else
            {
                m_CurrentSpotPosition.x = Mathf.Lerp(m_StartSpotPosition.x, m_DesiredSpotPosition.x, MathUtils.Easing.EaseInOut(m_SpotLerp, MathUtils.EasingType.Quadratic));
                m_CurrentSpotPosition.y = Mathf.Lerp(m_StartSpotPosition.y, m_DesiredSpotPosition.y, m_SpotLerp);
            }
            m_CurrentSpotSize = Vector2.Lerp(m_StartSpotSize, m_DesiredSpotSize, m_SpotLerp);
        }

        return (m_SpotLerp >= m_LetterBoxOnTarget);
    }

    /// <summary>
    /// True when the position and both size components are within 2 units of the desired values;
    /// m_SpotLerp is not checked.
    /// </summary>
    public bool IsInPosition()
    {
        return ((m_CurrentSpotPosition - m_DesiredSpotPosition).magnitude < 2.0f && Mathf.Abs(m_CurrentSpotSize.x - m_DesiredSpotSize.x) < 2.0f && Mathf.Abs(m_CurrentSpotSize.y - m_DesiredSpotSize.y) < 2.0f);
    }

    public override void Render(float Delta)
    {
        RenderSpotLight();
        RenderLetterBox();
        base.Render(Delta);
    }

    /// <summary>
    /// Darkens everything outside InnerNull's current bounds, inside a fixed rectangle from -1400
    /// to 1400 by -800 to 800, using up to four black quads whose alpha is SpotLightNull's opacity.
    /// The side strips span the full height, while the top and bottom strips span only between the
    /// inner bounds' x edges, so no area is covered twice. Corners are set top-left, top-right,
    /// bottom-left, bottom-right.
    /// </summary>
    void RenderSpotLight()
    {

        if (!m_SpotLightNull.IsVisible())
        {
            return;
        }

        Vector2 pivotStart;
        Vector2 pivotEnd;
        m_InnerNull.GetBounds(out pivotStart, out pivotEnd);
        Color col = Color.black;
        col.a = m_SpotLightNull.GetOpacity();
        m_RightFill.SetColor(col);
        m_TopFill.SetColor(col);
        m_BotFill.SetColor(col);

        float left = -1400f;
        float right = 1400f;
        float top = -800f;
        float bot = 800f;

        if (pivotStart.x > left)
        {
            m_TmpCoords[0].Set(left, top, 0.0f);
            m_TmpCoords[1].Set(pivotStart.x, top, 0.0f);
            m_TmpCoords[2].Set(left, bot, 0.0f);
            m_TmpCoords[3].Set(pivotStart.x, bot, 0.0f);
            m_LeftFill.SetVerts(m_TmpCoords);
            m_LeftFill.SetColor(col);
            MenuRoot.Instance().GetSpriteRenderer().SubmitSprite(m_LeftFill);
        }

        if (pivotEnd.x < right)
        {
            m_TmpCoords[0].Set(pivotEnd.x, top, 0.0f);
            m_TmpCoords[1].Set(right, top, 0.0f);
            m_TmpCoords[2].Set(pivotEnd.x, bot, 0.0f);
            m_TmpCoords[3].Set(right, bot, 0.0f);
            m_RightFill.SetVerts(m_TmpCoords);
            m_RightFill.SetColor(col);
            MenuRoot.Instance().GetSpriteRenderer().SubmitSprite(m_RightFill);
        }

        if (pivotStart.y > top)
        {
            m_TmpCoords[0].Set(pivotStart.x, top, 0.0f);
            m_TmpCoords[1].Set(pivotEnd.x, top, 0.0f);
            m_TmpCoords[2].Set(pivotStart.x, pivotStart.y, 0.0f);
            m_TmpCoords[3].Set(pivotEnd.x, pivotStart.y, 0.0f);
            m_TopFill.SetVerts(m_TmpCoords);
            m_TopFill.SetColor(col);
            MenuRoot.Instance().GetSpriteRenderer().SubmitSprite(m_TopFill);
        }

        if (pivotEnd.y < bot)
        {
            m_TmpCoords[0].Set(pivotStart.x, pivotEnd.y, 0.0f);
            m_TmpCoords[1].Set(pivotEnd.x, pivotEnd.y, 0.0f);
            m_TmpCoords[2].Set(pivotStart.x, bot, 0.0f);
            m_TmpCoords[3].Set(pivotEnd.x, bot, 0.0f);
            m_BotFill.SetVerts(m_TmpCoords);
            m_BotFill.SetColor(col);
            MenuRoot.Instance().GetSpriteRenderer().SubmitSprite(m_BotFill);
        }
    }

    /// <summary>
    /// Only the target changes; the lerp start and progress are left as they are.
    /// </summary>
    public void SetDesiredPosition(Vector3 pos)
    {
        m_DesiredSpotPosition = pos;
    }

    /// <summary>
    /// Grows the hole to the hidden size and fades the spot out, starting a new lerp from the
    /// current state; teleport snaps there instead. Leaves 3D mode, and hides the tap icon unless
    /// hideTapIcon is false.
    /// </summary>
    public void HideSpot(bool teleport = false, bool hideTapIcon = true)
    {
        m_DesiredSpotSize = SPOT_SIZE_HIDDEN;
        m_DesiredSpotEnabled = false;
        m_StartSpotSize = m_CurrentSpotSize;
        m_StartSpotPosition = m_CurrentSpotPosition;
        m_SpotLerp = 0.0f;

        if (teleport)
        {
            TeleportToDesiredState();
        }

        m_In3DMode = false;

        if (hideTapIcon)
        {
            m_ShowTapIcon = false;
        }
    }

    /// <summary>
    /// Centers the spot on the target's bounds and sizes it to them; bounds (100, 50) to (300, 150)
    /// give center (200, 100) and size (200, 100). Logs an error and changes nothing on a null
    /// target or a null SpotLightNull.
    /// </summary>
    public void ShowSpot2D(SVGEntity target, bool teleport = false)
    {
        if (target == null)
        {
            Jet.Debug.LogError("Cant show spot on null entity");
            return;
        }

        if (m_SpotLightNull == null)
        {
            Jet.Debug.LogError("m_SpotLightNull Should not be null");
            return;
        }

        Vector2 pos0;
        Vector2 pos1;

        target.GetBounds(out pos0, out pos1);

        // A spot that is off and fully faded has nothing on screen to animate from, so it snaps to
        // the target.
        if ((m_DesiredSpotEnabled == false) && (m_SpotLightNull.GetOpacity() <= 0.001f))
        {
            teleport = true;
        }

        m_DesiredSpotPosition = Vector2.Lerp(pos0, pos1, 0.5f);
        m_DesiredSpotSize = new Vector2(Math.Abs(pos0.x - pos1.x), Math.Abs(pos0.y - pos1.y));
        m_DesiredSpotEnabled = true;
        m_StartSpotSize = m_CurrentSpotSize;
        m_StartSpotPosition = m_CurrentSpotPosition;
        m_SpotLerp = 0.0f;

        if (teleport)
        {
            TeleportToDesiredState();
        }

        m_In3DMode = false;
    }

    /// <summary>
    /// Square spot: width and height both equal diameter.
    /// </summary>
    public void ShowSpot2D(Vector2 svgPos, float diameter, bool teleport = false)
    {
        ShowSpot2D(svgPos, diameter, diameter, teleport);
    }

    /// <summary>
    /// Same flow as the entity overload, with an explicit center and size.
    /// </summary>
    public void ShowSpot2D(Vector2 svgPos, float width, float height, bool teleport = false)
    {
        if ((m_DesiredSpotEnabled == false) && (m_SpotLightNull.GetOpacity() <= 0.001f))
        {
            teleport = true;
        }

        m_DesiredSpotPosition = svgPos;
        m_DesiredSpotSize = new Vector2(width, height);
        m_StartSpotSize = m_CurrentSpotSize;
        m_StartSpotPosition = m_CurrentSpotPosition;
        m_SpotLerp = 0.0f;
        m_DesiredSpotEnabled = true;

        if (teleport)
        {
            TeleportToDesiredState();
        }

        m_In3DMode = false;
    }

    /// <summary>
    /// Stores a world target and radius. The desired 2D position and size are computed from them in
    /// Translate3DTo2D: on this call when teleporting, and on every LateProcess while in 3D mode.
    /// </summary>
    public void ShowSpot3D(Vector3 worldPos, float worldRadius, bool teleport = false)
    {
        if ((m_DesiredSpotEnabled == false) && (m_SpotLightNull.GetOpacity() <= 0.001f))
        {
            teleport = true;
        }

        m_In3DMode = true;
        m_3DTargetReached = false;

        m_3DTargetPos = worldPos;
        m_3DRadius = worldRadius;

        m_StartSpotSize = m_CurrentSpotSize;
        m_StartSpotPosition = m_CurrentSpotPosition;
        m_SpotLerp = 0.0f;
        m_DesiredSpotEnabled = true;

        if (teleport)
        {
            // Marking the target reached makes Translate3DTo2D snap to the projected target
            // instead of animating.
            m_3DTargetReached = true;
            Translate3DTo2D();
        }
    }

    public void ShowTapIcon( bool enable )
    {
        m_ShowTapIcon = enable;
    }

    /// <summary>
    /// Reports the requested state, so it is already false while the spot is still fading out.
    /// </summary>
    public bool IsSpotVisible()
    {
        return m_DesiredSpotEnabled;
    }

    /// <summary>
    /// Setting the lerp to 1 makes the next AnimateSpotPositon keep the current values at the
    /// desired ones.
    /// </summary>
    public void TeleportToDesiredState()
    {
        m_CurrentSpotSize = m_DesiredSpotSize;
        m_CurrentSpotPosition = m_DesiredSpotPosition;
        m_SpotLerp = 1.0f;
    }

    /// <summary>
    /// Projects the target and a point m_3DRadius along world x, and uses the distance between
    /// their SVG positions for both size components; a projected gap of 80 units gives a size of
    /// (80, 80).
    /// </summary>
    void Translate3DTo2D()
    {
        m_DesiredSpotPosition = WorldSpaceToSVGSpace(m_3DTargetPos, CameraController.GetInstance().GetCamera());
        Vector2 p2 = WorldSpaceToSVGSpace(m_3DTargetPos + new Vector3(m_3DRadius, 0.0f, 0.0f), CameraController.GetInstance().GetCamera());
        float r = (m_DesiredSpotPosition - p2).magnitude;
        m_DesiredSpotSize = new Vector2(r, r);

        if (m_3DTargetReached)
        {
            TeleportToDesiredState();
        }
    }

    /// <summary>
    /// Sets the letterbox target to 1 or 0 and switches the quest manager's non-interactive mode to
    /// match. Returns true only if the bars are already at that target, because the change itself
    /// animates in UpdateLetterBox.
    /// </summary>
    public bool SetLetterBox(bool enabled)
    {
        if(enabled)
        {
            m_LetterBoxTarget = m_LetterBoxOnTarget;
        }
        else
        {
            m_LetterBoxTarget = 0.0f;
        }
        
        QuestManager.Instance().SetNonInteractiveMode(enabled);
        return (m_LetterBoxTarget == m_LetterBoxInterp);
    }

    public void UpdateLetterBox()
    {
        if(m_LetterBoxInterp != m_LetterBoxTarget)
        {
            if(m_LetterBoxInterp < m_LetterBoxTarget)
            {
                m_LetterBoxInterp += m_LetterBoxSpeed * Time.deltaTime;
            }
            else
            {
                m_LetterBoxInterp -= m_LetterBoxSpeed * Time.deltaTime;
            }
            
            // The clamp also stops the step at the endpoints: starting from 0 at 1.5 per second,
            // the value reaches 1 after about 0.67 s and is held there, which makes the equality
            // check above true.
            m_LetterBoxInterp = Mathf.Clamp(m_LetterBoxInterp, 0.0f, m_LetterBoxOnTarget);
        }
        
    }

    void RenderLetterBox()
    { 
        if(m_LetterBoxInterp <= 0.0f)
        {
            return;
        }

        Vector2 screen = MenuRoot.Instance().GetCanvasSize();
        Color col = Color.black;

        float left = MenuLayer.m_LeftX;
        float right = MenuLayer.m_RightX;
        float top = MenuLayer.m_TopY;
        float bot = MenuLayer.m_BotY;

        // Each bar is 15% of the height between MenuLayer.m_TopY and m_BotY, times the interp; a
        // 1000-unit height gives 150-unit bars when fully on and 75 halfway.
        float height = Mathf.Abs(bot - top) * 0.15f * (m_LetterBoxInterp);

        m_TmpCoords[0].Set(left, top, 0.0f);
        m_TmpCoords[1].Set(right, top, 0.0f);
        m_TmpCoords[2].Set(left, top + height, 0.0f);
        m_TmpCoords[3].Set(right, top + height, 0.0f);
        m_LetterBoxTop.SetVerts(m_TmpCoords);
        m_LetterBoxTop.SetColor(col);
        MenuRoot.Instance().GetSpriteRenderer().SubmitSprite(m_LetterBoxTop);

        m_TmpCoords[0].Set(left, bot - height, 0.0f);
        m_TmpCoords[1].Set(right, bot - height, 0.0f);
        m_TmpCoords[2].Set(left, bot, 0.0f);
        m_TmpCoords[3].Set(right, bot, 0.0f);
        m_LetterBoxBot.SetVerts(m_TmpCoords);
        m_LetterBoxBot.SetColor(col);
        MenuRoot.Instance().GetSpriteRenderer().SubmitSprite(m_LetterBoxBot);

    }

    /// <summary>
    /// True while the letterbox is on or still animating out.
    /// </summary>
    public bool IsLetterboxVisible()
    {
        return (m_LetterBoxTarget == 1.0f || m_LetterBoxInterp != 0.0f);
    }

    /// <summary>
    /// Divides by the on target, which is 1, so this returns the interp in [0, 1].
    /// </summary>
    public float GetLetterboxInterpRatio()
    {
        return m_LetterBoxInterp / m_LetterBoxOnTarget;
    }
}
