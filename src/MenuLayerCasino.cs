/*
 * Runs a prize-wheel menu layer where the player uses casino spins, which come from buying with
 * premium currency, from rewarded adverts or as prizes, to win one of eight prizes. PopulatePrizes
 * builds the eight prizes, partly from resources still needed for active gather quests and for
 * buildings that can be built or upgraded, and picks the winning segment before the wheel moves.
 * Process runs a state machine each frame: init prizes, wheel in, idle, spinning, reveal, remove.
 * It handles menu events only while idle and awards the prize to Economy once the reveal animation
 * ends. Animate redraws wheel rotation, arrow deflection and wedge highlights from
 * m_CurrentSegment, a float position shared by the spin logic and the drawing code. Instance has
 * to run before EnterPage and Process because it collects the SVG handles they use.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Jet.SVG;
using Jet.Menus;
using Jet;

using UnityEngine;

/// <summary>
/// Menu layer that holds the wheel's SVG handles, the current prize set and the spin state. Spin
/// counts, prices, currencies and casino statistics are kept in Economy rather than in this class.
/// </summary>
public class MenuLayerCasino : MenuLayerYZMenu
{
    //-------------------
    //Settings
    private int MAX_STANDARD_PRIZE_PREMIM_VALUE { get { return SettingsDatabase.Instance().GetIntSetting("CASINO_MAX_STANDARD_PRIZE_PREMIM_VALUE"); } }
    /// <summary>
    /// Each setting property reads SettingsDatabase on every access; nothing is cached in this
    /// class.
    /// </summary>
    private int MAX_RESOURCE_PRIZE_AMOUNT { get { return SettingsDatabase.Instance().GetIntSetting("CASINO_MAX_RESOURCE_PRIZE_AMOUNT"); } }
    private int ADVERT_COOL_DOWN { get { return SettingsDatabase.Instance().GetIntSetting("CASINO_ADVERT_COOL_DOWN"); } }
    private int MAX_HIGH_VALUE_PRIZE_VALUE { get { return SettingsDatabase.Instance().GetIntSetting("CASINO_MAX_HIGH_VALUE_PRIZE_VALUE"); } }         // Maximum premium value of a high value prize
    /// <summary>
    /// Compared in PopulatePrizes with TotalCasinoHighValuePrizesWon divided by
    /// TotalCasinoSpinsUsed. Below this ratio, the winning segment is set to a high-value wedge
    /// when one exists.
    /// </summary>
    private float MIN_HIGH_PRIZE_WIN_RATIO { get { return SettingsDatabase.Instance().GetFloatSetting("CASINO_MIN_HIGH_PRIZE_WIN_RATIO"); } }          // if winning highvalue prizes ratio compared to amount of spins falls below this ratio, then force low value mode
    private int MAX_SPIN_COST { get { return SettingsDatabase.Instance().GetIntSetting("CASINO_MAX_SPIN_COST"); } }                                    // max price to buy a spin
    /// <summary>
    /// Added to CasinoSpinPremiumPrice per bought spin. PopulatePrizes also divides by it to count
    /// how many increments the price has risen, which raises the number of high-value wedges.
    /// </summary>
    private int SPIN_PRICE_INCREMENT { get { return SettingsDatabase.Instance().GetIntSetting("CASINO_SPIN_PRICE_INCREMENT"); } }                      // spin price increments per puchase
    /// <summary>
    /// EnterPage writes this back into CasinoSpinPremiumPrice whenever the player's game day
    /// differs from the stored day of the last reset.
    /// </summary>
    private int SPIN_START_PRICE { get { return SettingsDatabase.Instance().GetIntSetting("CASINO_SPIN_START_PRICE"); } }                              // spin price stats here at the beginning of each day
    //-------------------

    #region ENUM
    private enum State
    {
        /// <summary>
        /// This is the field's default value, so a new layer starts here and EnterPage routes it
        /// into prize generation rather than only replaying the wheel-in.
        /// </summary>
        eInitPrizes,
        eBringingInWheel,
        eIdle,
        eSpinning,
        eRevealingPrize,
        eRemovingPrize
    }

    /// <summary>
    /// Values start at 501 (eSpin 502, eAdvert 503, eBuy 504) and are matched against the integer
    /// MenuEvent in MenuRoot's menu vars.
    /// </summary>
    public enum MenuAction
    {
        eExit = 501,
        eSpin,
        eAdvert,
        eBuy
    }

    /// <summary>
    /// Indices passed to GetSubAnimationPlayer. eFlow carries the wheel and prize-panel sequences,
    /// eSpinPrompt the looping spin-button prompt, and eGlow the glow that loops while spinning.
    /// </summary>
    private enum AnimationPlayer
    {
        eFlow,
        eSpinPrompt,
        eGlow
    }
    #endregion

    /// <summary>
    /// 45 degrees per segment matches the eight wedges collected in GetSVGHandles (8 × 45 = 360).
    /// </summary>
    private float m_SegmentSpacingDegrees = 45.0f;      // Angle between segments

    //Spinner
    List<SVGImage> m_PrizeImages = new List<SVGImage>();
    /// <summary>
    /// The images, these labels and the wedges are filled in reverse SVG order by GetSVGHandles.
    /// m_Prizes is index-aligned with all three lists.
    /// </summary>
    List<SVGText> m_PrizeLabels = new List<SVGText>();
    /// <summary>
    /// Empty until the first PopulatePrizes, then exactly eight entries; entry i is the prize on
    /// wedge i, and the winner is one of these objects.
    /// </summary>
    List<PotentialPrize> m_Prizes = new List<PotentialPrize>();
    List<SVGEntity> m_Wedges = new List<SVGEntity>();
    /// <summary>
    /// The selected colours mark the wedge under the arrow while highlights are on; the premium
    /// pair is used for wedges holding high-value prizes.
    /// </summary>
    Color m_SelectedSegmentColour = MathUtils.ColorFromRGB(144, 244, 26);
    Color m_NonSelectedSegmentColour = MathUtils.ColorFromRGB(255, 255, 255);
    Color m_NonSelectedPremiumSegmentColour = MathUtils.ColorFromRGB(255, 208, 46);
    Color m_SelectedPremiumSegmentColour = MathUtils.ColorFromRGB(255, 238, 46);

    private int m_numSpinsText = -1;

    /// <summary>
    /// Fraction of a segment, just before its midpoint, in which the arrow is deflected. It also
    /// shifts which wedge counts as under the arrow by 0.5 − 0.2 = 0.3 of a segment.
    /// </summary>
    private float m_ArrowRotationRange = 0.2f;

    #region STATE
    //State
    State m_State;
    /// <summary>
    /// Seconds left on the one-second reveal delay or the 15-second prize display, counted down
    /// with Time.deltaTime in Process.
    /// </summary>
    float m_Timer;
    /// <summary>
    /// Chosen in PopulatePrizes before the spin starts and awarded when the reveal animation ends.
    /// </summary>
    PotentialPrize m_WonPrize;
    /// <summary>
    /// Wheel position in segments. Negative values wrap modulo the wedge count when drawn.
    /// PopulatePrizes winds it back 30 to 42 segments so each spin has a long run up to
    /// m_WonSegment.
    /// </summary>
    float m_CurrentSegment;
    /// <summary>
    /// Index of the winning wedge in m_Prizes (0 to 7). It is stored as a float because the spin
    /// compares it directly with m_CurrentSegment.
    /// </summary>
    float m_WonSegment;
    #endregion

    #region NULLS
    SVGEntity m_Spinner_Null;

    SVGImage m_WonPrizeImage;
    SVGText m_WonPrizeLabel;
    SVGText m_WonPrizeName;
    SVGText m_BuyCostLabel;

    SVGEntity m_SpinButton;
    SVGEntity m_AdvertButton;
    SVGEntity m_BuySpinButton;

    SVGText m_AdvertLabel;
    SVGText m_BuySpinLabel;

    SVGEntity m_Exit_Null;

    SVGEntity m_Arrow;

    /// <summary>
    /// Set when the wheel first reaches m_WonSegment + 0.1; the second pass then settles back onto
    /// the exact segment at double speed.
    /// </summary>
    bool m_Overshoot;

    /// <summary>
    /// Latch so the click sound plays once each time the arrow returns to rest, not on every frame
    /// it stays there.
    /// </summary>
    bool m_ArrowSnapped;
    #endregion

    /// <summary>
    /// Added under Particles_NULL in Instance and triggered when the prize is revealed.
    /// </summary>
    SVGParticleSystem m_ParticleSystem;

    public MenuLayerCasino():base()
    {
    
    }

    /// <summary>
    /// Hides the popup group, collects SVG handles and builds the particle system. The handles
    /// gathered here are used by EnterPage and Process, so this has to run first.
    /// </summary>
    public override bool Instance()
    {
        //----
        bool ret = base.Instance();

        GetSVGResource().Find("Popup_Null").SetOpacity(0.0f);

        m_Spinner_Null = GetSVGResource().Find("Spinner_Null");
        m_Arrow = GetSVGResource().Find("Arrow");
        // Fills the prize, label and wedge lists that UpdateRotationAndHighLights and
        // PopulatePrizes index.
        GetSVGHandles();

        SVGEntity particleContainer = GetSVGResource().Find("Particles_NULL");
        m_ParticleSystem = new SVGParticleSystem();
        particleContainer.AddChild(m_ParticleSystem);
        m_ParticleSystem.LoadSystem("2DVFX/LevelUpExplosion");
        LiveEditor.Instance().RegisterObject(m_ParticleSystem, "Casino Particles", m_ParticleSystem.LiveEditorCallback);

        SVGText wonPrizeName = GetSVGResource().FindText("WonPrizeName");
        wonPrizeName.SetTextBoxType(SVGTextBoxType.SVGTextBox_Fit);

        return ret;
    }

    /// <summary>
    /// Applies the daily price reset, refreshes the buy label, chooses whether to regenerate prizes
    /// and places the wheel at a random starting position.
    /// </summary>
    public override void EnterPage()
    {
        base.EnterPage();

        // Reset the spin purchase price at the start of each game day
        if (PlayerProfile.Instance().GetGameDay() != Economy.Instance().GameDayLastCasinoSpin)
        {
            // The price returns to SPIN_START_PRICE on the first visit of each game day.
            // GameDayLastCasinoSpin then blocks another reset until the day changes.
            Economy.Instance().CasinoSpinPremiumPrice = SPIN_START_PRICE;
            Economy.Instance().GameDayLastCasinoSpin = PlayerProfile.Instance().GetGameDay();
        }

        m_BuyCostLabel.SetText(Economy.Instance().CasinoSpinPremiumPrice.ToString());

        // Any state other than eIdle, including the default first state, restarts from
        // eInitPrizes, which builds a new prize set. An idle wheel keeps its prizes and only
        // replays Wheel_In.
        if (m_State != State.eIdle)
        {
            m_State = State.eInitPrizes;
        }
        else
        {
            GetSubAnimationPlayer((int)AnimationPlayer.eFlow).PlaySequence("Wheel_In",0,1.0f,false,0.0f);
            m_State = State.eBringingInWheel;
        }
        // The starting position is a random offset from Random.Range(0, -8), wound back a further
        // 20 to 28 segments (10 to 14, times 2).
        m_CurrentSegment = UnityEngine.Random.Range(0, -8);
        m_CurrentSegment -= Mathf.Round(UnityEngine.Random.Range(10, 15)) * 2;
        // Draws the new position with wedge highlights off.
        UpdateRotationAndHighLights(false);
    }

    /// <summary>
    /// Turns m_Spinner_Null to m_CurrentSegment, deflects the arrow as a wedge boundary passes
    /// under it, and plays a click when the arrow springs back.
    /// </summary>
    public void SnapRotationToCurrentSegment()
    {
        // Brings a negative position into range by whole turns of the wheel; with 8 wedges, -10.3
        // becomes 5.7.
        float segment = m_CurrentSegment;
        while (segment < 0.0f)
        {
            segment += m_Wedges.Count;
        }

        // With -10.3, segmentInt is 5 and segmentFraction is -10.3 − 5 = -15.3, so their sum is
        // -10.3 again. For any value brought into [0, count), the angle is 45 + m_CurrentSegment ×
        // 45, here 45 − 463.5 = -418.5 degrees.
        int segmentInt = Mathf.FloorToInt(segment) % m_Wedges.Count;
        float segmentFraction = m_CurrentSegment - Mathf.FloorToInt(segment);        
        float rotationDegrees = 45.0f + ((float)(segmentInt + segmentFraction) * m_SegmentSpacingDegrees);
        m_Spinner_Null.SetRotation(rotationDegrees * Mathf.Deg2Rad);
        
        // Both branches yield 1 − (m_CurrentSegment − its floor) for non-integer positions: -10.3
        // gives 0.3 and 10.3 gives 0.7. That is the distance left before the position reaches the
        // next whole segment.
        float arrowSegment = Mathf.Abs(m_CurrentSegment) - Mathf.Floor(Mathf.Abs(m_CurrentSegment));

        if (m_CurrentSegment > 0)
        {
            arrowSegment = 1.0f - arrowSegment;
        }

        float arrowTarget = 0.5f;

        // With a range of 0.2, the arrow deflects only while that distance is strictly between 0.3
        // and 0.5.
        if (arrowSegment > arrowTarget - m_ArrowRotationRange && arrowSegment < arrowTarget)
        {
            arrowSegment -= arrowTarget - m_ArrowRotationRange;
            // Worked example: 0.4 − 0.3 = 0.1 and 1 − 0.1 / 0.2 = 0.5, so the arrow sits at 75
            // degrees. A value of 0.31 gives 61.5 degrees, and values near 0.5 approach 90.
            float arrowRotation = 1.0f - (arrowSegment / m_ArrowRotationRange);
            m_Arrow.SetRotation(Mathf.Lerp(90.0f, 60.0f, arrowRotation) * Mathf.Deg2Rad);
            m_ArrowSnapped = false;
        }
        else
        {
            m_Arrow.SetRotation(90.0f * Mathf.Deg2Rad);

            // The click plays on the first frame back at rest, and m_ArrowSnapped stays set until
            // the arrow deflects again.
            if (!m_ArrowSnapped)
            {
                AudioManager.Instance().PlaySFX("SFX_ButtonTouchDown");
                m_ArrowSnapped = true;
            }
        }
    }

    /// <summary>
    /// Forwards the base result only; no casino state is reset on exit, so the next EnterPage sees
    /// whatever state was left.
    /// </summary>
    public override bool ExitPage(eMenuAction action = eMenuAction.eAction_Select)
    {
        if (!base.ExitPage(action))
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Redraws the wheel every frame. Wedge highlights are off up to and during eIdle, and on from
    /// the start of a spin until the prize has been removed.
    /// </summary>
    public override bool Animate()
    {
        bool ret = base.Animate();

        switch(m_State)
        {
            case State.eInitPrizes:
                {
                    UpdateRotationAndHighLights(false);
                }
                break;
            case State.eBringingInWheel:
                {
                    UpdateRotationAndHighLights(false);
                }
                break;
            case State.eIdle:
                {
                    UpdateRotationAndHighLights(false);
                }
                break;
            case State.eSpinning:
                {
                    UpdateRotationAndHighLights();
                }
                break;
            case State.eRevealingPrize:
                {
                    UpdateRotationAndHighLights();
                }
                break;
            case State.eRemovingPrize:
                {
                    UpdateRotationAndHighLights();
                }
                break;
        }

        return ret;    
    }

    /// <summary>
    /// Colours every wedge that has a prize by its value and marks the one under the arrow when
    /// doHighlights is true. Rotation is then applied through SnapRotationToCurrentSegment.
    /// </summary>
    public void UpdateRotationAndHighLights(bool doHighlights = true)
    {
        float segment = m_CurrentSegment;
        while (segment < 0.0f)
        {
            segment += m_Wedges.Count;
        }

        // The wedge counted as under the arrow switches 0.3 of a segment early: position 5.7 gives
        // floor(5.7 + 0.3) = 6.
        int arrowSegment = Mathf.FloorToInt(segment + 0.5f - m_ArrowRotationRange) % m_Wedges.Count;

        for (int index = 0; index < m_Wedges.Count;++index)
        {
            if (m_Prizes.Count > index)
            {
                if (!m_Prizes[index].m_isHighValue)
                {
                    if ((index == arrowSegment) && (doHighlights != false))
                    {
                        m_Wedges[index].SetColour(m_SelectedSegmentColour);
                    }
                    else
                    {
                        m_Wedges[index].SetColour(m_NonSelectedSegmentColour);
                    }
                }
                else
                {

                    if ((index == arrowSegment) && (doHighlights != false))
                    {
                        m_Wedges[index].SetColour(m_SelectedPremiumSegmentColour);
                    }
                    else
                    {
                        m_Wedges[index].SetColour(m_NonSelectedPremiumSegmentColour);
                    }
                }

                // Called inside the prize check, so nothing is rotated while m_Prizes is empty;
                // with eight prizes it runs once per wedge with the same result.
                SnapRotationToCurrentSegment();
            }
        }
    }

    /// <summary>
    /// Each frame with focus, refreshes the advert countdown and button states and turns advert
    /// rewards into spins. Once the layer's animation is idle, it advances the casino state
    /// machine.
    /// </summary>
    public override void Process()
    {
        base.Process();

        // Without focus nothing is updated, including the advert reward claim below.
        if (!HasFocus())
        {
            return;
        }

        int currentTime = PlayerProfile.Instance().GetGameTime();
        int lastTime = Economy.Instance().GameTimeLastCasinoSpinAdvert;
        int diffTime = currentTime - lastTime;
        
        // Game time since the last advert spin must exceed ADVERT_COOL_DOWN. Until then the label
        // counts down the remainder in hours, minutes and seconds.
        bool timeReady = diffTime > ADVERT_COOL_DOWN;

        if (timeReady)
        {
            m_AdvertLabel.SetTextTag("WatchAdvertForSpin");
        }
        else
        {
            m_AdvertLabel.SetNumber(ADVERT_COOL_DOWN - diffTime, SVGTextNumberFormat.SVGTextNumberFormat_hHH_mMM_sSS);
        }

        // Buttons are live only in eIdle. Spinning needs at least one spin, while buying and
        // advert spins are offered only when the player has none. Buying also needs enough
        // premium, and advert spins need a finished cooldown and available rewarded adverts.
        bool hasSpins = Economy.Instance().CasinoSpins > 0 && m_State == State.eIdle;
        bool canBuySpins = (Economy.Instance().CasinoSpins < 1 && m_State == State.eIdle)
                        && ((Economy.Instance().Premium >= Economy.Instance().CasinoSpinPremiumPrice));
        bool canStartAdvertSpin = Economy.Instance().CasinoSpins < 1 && m_State == State.eIdle && AdvertisingManager.Instance().AreRewardedAdvertsAvailable() && timeReady;

        // The exit control is hidden in every state but eIdle.
        m_Exit_Null.SetVisible(m_State == State.eIdle);
        m_SpinButton.SetOpacity(hasSpins ? 1.0f : 0.4f);

        SVGSubAnimationPlayer spinPlayer = GetSubAnimationPlayer((int)AnimationPlayer.eSpinPrompt); 

        // The spin prompt loops while the player has a spin to use; its looping is stopped once
        // spins run out.
        if (spinPlayer.Finished())
        {
            if (hasSpins)
            {
                spinPlayer.PlaySequence("spin_prompt", -1, 1.0f, false, 0.0f);
            }
        }
        else
        {
            if (!hasSpins)
            {
                spinPlayer.StopLooping();
            }
        }

        m_AdvertButton.SetOpacity(canStartAdvertSpin ? 1.0f : 0.4f);
        m_BuySpinButton.SetOpacity(canBuySpins ? 1.0f : 0.4f);

        // Any number of unclaimed advert rewards becomes one spin, the counter is cleared and the
        // cooldown restarts from now. This runs before the animation check, so it happens whatever
        // the casino state.
        if (AdvertisingManager.Instance().GetNumUnclaimedRewards() > 0)
        {
            Economy.Instance().CasinoSpins += 1;
            AdvertisingManager.Instance().ResetUnclaimedRewards();
            Economy.Instance().GameTimeLastCasinoSpinAdvert = PlayerProfile.Instance().GetGameTime();
        }

        // While the layer's animation state is not idle, the state machine and menu events wait.
        if (GetAnimState() != MenuLayer.AnimState.eAnim_Idle)
        {
            return;
        }

        switch (m_State)
        {
            // Builds a new prize set and brings the wheel in; EnterPage's branch for an idle wheel
            // skips this step.
            case State.eInitPrizes:
                {
                    PopulatePrizes();
                    GetSubAnimationPlayer((int)AnimationPlayer.eFlow).PlaySequence("Wheel_In", 0, 1.0f, false, 0.0f);
                    m_State = State.eBringingInWheel;
                }
                break;
            // Input is accepted only after Wheel_In has finished.
            case State.eBringingInWheel:
                {
                    if (GetSubAnimationPlayer((int)AnimationPlayer.eFlow).Finished())
                    {
                        m_State = State.eIdle;
                    }
                }
                break;
            case State.eIdle:
                {
                    // MenuEvent is cleared after each handled action, so a press is acted on once.
                    int menuEvent = MenuRoot.Instance().GetMenuVars().MenuEvent;
                    if (menuEvent != 0)
                    {
                        MenuAction action = (MenuAction)menuEvent;
                        switch (action)
                        {
                            case MenuAction.eExit:
                                {
                                    MenuRoot.Instance().StartMenu("HUD", false);
                                    MenuRoot.Instance().GetMenuVars().MenuEvent = 0;
                                }
                                break;
                            // Without a spin, the press is cleared rather than kept for later.
                            case MenuAction.eSpin:
                                {
                                    if (hasSpins)
                                    {
                                        Spin();
                                    }
                                    MenuRoot.Instance().GetMenuVars().MenuEvent = 0;
                                }
                                break;
                            case MenuAction.eBuy:
                                {
                                    if (canBuySpins && Economy.Instance().Premium >= Economy.Instance().CasinoSpinPremiumPrice)
                                    {
                                        // Example with start price 10, increment 5 and cap 30:
                                        // successive buys cost 10, 15, 20, 25, 30 and then 30
                                        // again, until EnterPage resets the price on a new game
                                        // day.
                                        Economy.Instance().Premium -= Economy.Instance().CasinoSpinPremiumPrice;
                                        Economy.Instance().CasinoSpins += 1;
                                        Economy.Instance().CasinoSpinPremiumPrice += SPIN_PRICE_INCREMENT;

                                        if (Economy.Instance().CasinoSpinPremiumPrice > MAX_SPIN_COST)
                                        {
                                            Economy.Instance().CasinoSpinPremiumPrice = MAX_SPIN_COST;
                                        }

                                        m_BuyCostLabel.SetText(Economy.Instance().CasinoSpinPremiumPrice.ToString());
                                    }
                                    MenuRoot.Instance().GetMenuVars().MenuEvent = 0;
                                }
                                break;
                            case MenuAction.eAdvert:
                                {
                                    if (canStartAdvertSpin)
                                    {
                                        // The spin is not granted here; it is added by the
                                        // unclaimed-reward check above once the advertising
                                        // manager reports a reward.
                                        AdvertisingManager.Instance().AttemptToShowAdvert(true, 0);
                                    }
                                    MenuRoot.Instance().GetMenuVars().MenuEvent = 0;
                                }
                                break;
                        }
                    }
                }
                break;
            // Moves m_CurrentSegment toward the target in two passes: first to m_WonSegment + 0.1,
            // then back onto m_WonSegment.
            case State.eSpinning:
                {
                    int currentSegment = Mathf.FloorToInt(m_CurrentSegment);
                    float targetSegment = m_WonSegment;
                    if (!m_Overshoot)
                    {
                        targetSegment = m_WonSegment + 0.1f;
                    }
                    float distanceSegments = Math.Abs(m_CurrentSegment - targetSegment);                    
                    // Speed in segments per second is half the remaining distance, clamped to 0.5
                    // to 10. The wheel therefore runs at 10 until 20 segments remain and slows
                    // after that.
                    float deltaSegments = Mathf.Max(Mathf.Min(distanceSegments * 0.5f, 10.0f), 0.5f );
                    // This turns speed into a per-frame step, doubled on the return pass and
                    // capped at 0.25 segments. For example, 10 × 0.016 s = 0.16 segments in one
                    // frame.
                    deltaSegments *= Time.deltaTime;

                    if (m_Overshoot)
                    {
                        deltaSegments *= 2.0f;
                    }
                    
                    if (deltaSegments > 0.25f)
                    {
                        deltaSegments = 0.25f;
                    }
                    // Snaps when the remaining distance is smaller than one step, so the position
                    // lands exactly on the target.
                    if (distanceSegments < deltaSegments)
                    {
                        m_CurrentSegment = targetSegment;

                        // Reaching the exact wedge ends the spin: a click plays, the glow loop
                        // stops and the reveal starts after a one-second delay.
                        if (m_Overshoot)
                        {
                            m_State = State.eRevealingPrize;
                            m_Overshoot = false;
                            m_Timer = 1.0f;
							AudioManager.Instance().PlaySFX("SFX_ButtonTouchDown");
                            GetSubAnimationPlayer((int)AnimationPlayer.eGlow).StopLooping();
                        }
                        else
                        {
                            // The first arrival only arms the return pass.
                            m_Overshoot = true;
                        }
                    }
                    else
                    {
                        if (m_CurrentSegment < targetSegment)
                        {
                            m_CurrentSegment += deltaSegments;
                        }

                        if (m_CurrentSegment > targetSegment)
                        {
                            m_CurrentSegment -= deltaSegments;
                        }
                    }
                }
                break;
            case State.eRevealingPrize:
                {
                    // When the timer first crosses zero, this starts Wheel_Out, queues Prize_In,
                    // plays the fanfare and fires the particles. Later frames wait in the else
                    // branch for the flow player to finish.
                    if (m_Timer > 0.0f)
                    {
                        m_Timer -= Time.deltaTime;
                        if (m_Timer <= 0.0f)
                        {
                            //show prize
                            GetSubAnimationPlayer((int)AnimationPlayer.eFlow).PlaySequence("Wheel_Out", 0, 1.0f, false, 0.0f);
                            GetSubAnimationPlayer((int)AnimationPlayer.eFlow).QueueSequence("Prize_In", 0, 1.0f, false, 0.0f);

                            AudioManager.Instance().PlaySFX("SFX_LevelUpFanfare");
                            m_ParticleSystem.Trigger();
                        }
                    }
                    else
                    {
                        if (GetSubAnimationPlayer((int)AnimationPlayer.eFlow).Finished())
                        {
                            // Rewards are applied only after the prize panel animation finishes.
                            // ePeople adds one unclaimed person regardless of Amount; the other
                            // types use Amount.
                            switch (m_WonPrize.m_PrizeType)
                            {
                                case PotentialPrize.PrizeType.eResource:
                                    {
                                        Economy.Instance().AwardResources(new ResourceBundle(m_WonPrize.ID,m_WonPrize.Amount), false);
                                    }
                                    break;
                                case PotentialPrize.PrizeType.ePeople:
                                    {
                                        Economy.Instance().UnclaimedPeopleRewards += 1;
                                    }
                                    break;
                                case PotentialPrize.PrizeType.eCoins:
                                    {
                                        Economy.Instance().Coins += m_WonPrize.Amount;
                                    }
                                    break;
                                case PotentialPrize.PrizeType.ePremium:
                                    {
                                        Economy.Instance().Premium += m_WonPrize.Amount;
                                    }
                                    break;
                                case PotentialPrize.PrizeType.eXP:
                                    {
                                        Economy.Instance().AwardXP(m_WonPrize.Amount);
                                    }
                                    break;
                                case PotentialPrize.PrizeType.eFreeSpin:
                                    {
                                        Economy.Instance().CasinoSpins += m_WonPrize.Amount;
                                    }
                                    break;
                            }

                            // These two counters feed the win ratio that PopulatePrizes uses when
                            // picking the winner.
                            if (m_WonPrize.m_isHighValue)
                            {
                                Economy.Instance().TotalCasinoHighValuePrizesWon += 1;
                            }
                            Economy.Instance().TotalCasinoSpinsUsed += 1;
                            // Every completed spin clears low-value mode, so the next
                            // PopulatePrizes takes the high-value path.
                            Economy.Instance().CasinoIsLowValueMode = false;

                            m_State = State.eRemovingPrize;
                            // The prize stays on show for up to 15 seconds while Prize_Idle loops.
                            m_Timer = 15.0f;
                            GetSubAnimationPlayer((int)AnimationPlayer.eFlow).QueueSequence("Prize_Idle", -1, 1.0f, false, 0.0f);
                        }
                    }                    
                }
                break;
            case State.eRemovingPrize:
                {
                    if (m_Timer > 0.0f)
                    {
                        // A touch zeroes the timer, so the same frame's decrement ends the display
                        // early.
                        if (MenuControllers.GetTouchData(0).touchThisFrame)
                        {
                            m_Timer = 0.0f;
                        }

                        m_Timer -= Time.deltaTime;
                        if (m_Timer <= 0.0f)
                        {
                            GetSubAnimationPlayer((int)AnimationPlayer.eFlow).StopLooping();                            
                            GetSubAnimationPlayer((int)AnimationPlayer.eFlow).QueueSequence("Prize_Out", 0, 1.0f, false, 0.0f);
						}
                    }
                    else
                    {
                        // Once Prize_Out finishes, the next frame builds a fresh prize set and
                        // brings the wheel back in.
                        if (GetSubAnimationPlayer((int)AnimationPlayer.eFlow).Finished())
                        {
                            //bring wheel back in
                            m_State = State.eInitPrizes;
                            m_Timer = 3.0f;
                        }
                    }
                }
                break;
        }

        // Only eExit is cleared here, so an exit event outside eIdle is discarded. Spin, buy and
        // advert events stay set until the state returns to eIdle.
        int isMenuEvent = MenuRoot.Instance().GetMenuVars().MenuEvent;
        if (isMenuEvent != 0)
        {
            MenuAction action = (MenuAction)isMenuEvent;
            switch (action)
            {
                case MenuAction.eExit:
                    {
                        MenuRoot.Instance().GetMenuVars().MenuEvent = 0;
                    }
                    break;
            }
        }
    }

    /// <summary>
    /// Uses up one spin and starts the glow loop; m_WonSegment was already set by PopulatePrizes.
    /// </summary>
    private void Spin()                    
    {
        Economy.Instance().CasinoSpins -= 1;  
        m_State = State.eSpinning;
        GetSubAnimationPlayer((int)AnimationPlayer.eGlow).PlaySequence("SpinGlow_Idle", -1, 1.0f, false, 0.0f);
    }

    public override void Render(float Delta)
    {
        base.Render(Delta);
    }

    /// <summary>
    /// Builds exactly eight prizes, writes their amounts and icons onto the wedges, picks the
    /// winner and fills the won-prize panel. Resource candidates come from shortfalls for active
    /// gather quests and for the next level of buildings that can be built or upgraded. High-value
    /// prizes are added unless low-value mode is on.
    /// </summary>
    void PopulatePrizes()
    {
        bool isLowValueMode = Economy.Instance().CasinoIsLowValueMode;
        m_Prizes.Clear();

        // These resources are never offered as resource prizes.
        List<string> discoveredResources = new List<string>() { "Water", "Wood" };

        //get the resources still needed for active quests
        Dictionary<string, PotentialPrize> questsResourcesNeeded = new Dictionary<string, PotentialPrize>();
        // Shortfalls are summed per resource, so two quests needing 5 and 3 of one item give a
        // single candidate of 8.
        List<QuestType> activeQuests = new List<QuestType>(QuestManager.Instance().GetActiveQuests());
        for (int index = 0; index < activeQuests.Count; ++index)
        {

            QuestTypeGather gatherQuest = activeQuests[index] as QuestTypeGather;
            if (gatherQuest != null && !gatherQuest.IsComplete() && !discoveredResources.Contains(gatherQuest.Data.m_ItemNeeded))
            {
                if (!questsResourcesNeeded.ContainsKey(gatherQuest.Data.m_ItemNeeded))
                {                    
                    // Created with amount 0 and raised through the Amount setter, which keeps
                    // PremiumCost in step.
                    questsResourcesNeeded.Add(gatherQuest.Data.m_ItemNeeded, new PotentialPrize(PotentialPrize.PrizeType.eResource, gatherQuest.Data.m_ItemNeeded, 0,false));
                }
                questsResourcesNeeded[gatherQuest.Data.m_ItemNeeded].Amount += gatherQuest.GetQuantityRemaining();
            }
        }

        //possible unlocks
        List<string> storeBuildables = MenuLayerHUDBuildMenu.GetFilteredBuildingData("StoreCategory1", false);
        for (int index = 0; index < storeBuildables.Count; ++index)
        {
            string buildingID = storeBuildables[index];
            
            //only currently buildables or that can be upgraded
            TechTree.UpgradePotential upgradePotential = TechTree.Instance().GetUpgradePotential(buildingID, true, false);
            // Only buildings that can be built now or upgraded are considered; the continue skips
            // every other availability.
            switch (upgradePotential.GetAvailability())
            {
                case TechTree.UpgradePotential.Availability.eAvailableToBuild:
                case TechTree.UpgradePotential.Availability.eBuiltAndCanUpgrade:
                    {

                    }
                    break;
                default:
                    continue;
            }

            int buildingPeakLevel = TechTree.Instance().GetBuildingPeakLevel(buildingID);
            EconomyLevelData data = EconomyDatabase.Instance().GetEntry(storeBuildables[index].ToString(), buildingPeakLevel);
            
            // An upgradable building is costed at its next level, a buildable one at its
            // peak-level entry.
            if ( upgradePotential.GetAvailability() == TechTree.UpgradePotential.Availability.eBuiltAndCanUpgrade)
            {
                //just need one extra level if they already own this building and want to upgrade it though... (we cant build more than 1 of these)
                data = EconomyDatabase.Instance().GetEntry(storeBuildables[index].ToString(), buildingPeakLevel + 1);
            }

            if (data != null)
            {
                foreach (KeyValuePair<string, int> cost in data.m_ResourceCosts)
                {
                    // Only the part the player does not own counts: a cost of 40 with 25 in stock
                    // adds 15.
                    int amount = cost.Value - Economy.Instance().GetResourceAmount(cost.Key);
                    if (amount > 0 && !discoveredResources.Contains(cost.Key))
                    {
                        if (!questsResourcesNeeded.ContainsKey(cost.Key))
                        {
                            questsResourcesNeeded.Add(cost.Key, new PotentialPrize(PotentialPrize.PrizeType.eResource, cost.Key, 0, false));
                        }
                        questsResourcesNeeded[cost.Key].Amount += amount;
                    }
                }
            }            
        }

        List<PotentialPrize> standardPrizes = Enumerable.ToList(questsResourcesNeeded.Values);
        // Sorts by PremiumCost, most expensive first, so index 0 holds the priciest candidate.
        standardPrizes.Sort((a, b) => (a.PremiumCost < b.PremiumCost) ? 1 : (a.PremiumCost > b.PremiumCost) ? -1 : 0);

        if (false == isLowValueMode)
        {
            //high value prizes now
            List<PotentialPrize> highValuePrizes = new List<PotentialPrize>();

            // The XP prize is a quarter of the current level's XP span, rounded up to hundreds
            // below 1000 and to thousands otherwise. A span of 3000 gives 750, rounded to 800; a
            // span of 50000 gives 12500, rounded to 13000.
            int xpPrizeAmount = (Economy.Instance().XpForNextLevel - Economy.Instance().XpForPreviousLevel) / 4;
            if (xpPrizeAmount < 1000)
            {
                xpPrizeAmount = Mathf.CeilToInt(xpPrizeAmount / 100.0f) * 100;
            }
            else if (xpPrizeAmount < 10000)
            {
                xpPrizeAmount = Mathf.CeilToInt(xpPrizeAmount / 1000.0f) * 1000;
            }
            else
            {
                xpPrizeAmount = (Mathf.CeilToInt(xpPrizeAmount / 1000.0f) * 1000);
            }

            highValuePrizes.Add(new PotentialPrize(PotentialPrize.PrizeType.eXP, string.Empty, xpPrizeAmount, true));

            // The premium high-value prize is worth 20 more than the current spin price.
            int premiumPrizeAmount = Economy.Instance().CasinoSpinPremiumPrice + 20;        

            highValuePrizes.Add(new PotentialPrize(PotentialPrize.PrizeType.ePremium, string.Empty, premiumPrizeAmount, true));

            int maxBigPrizeCount = 5;
            // Standard candidates are promoted to high value only after the player has won a
            // high-value prize. Each of up to five passes looks at the head of the sorted list.
            if (Economy.Instance().TotalCasinoHighValuePrizesWon > 0)
            {
                int counter = 0;
                for (int ii = 0; ii < maxBigPrizeCount; ++ii)
                {
                    if (counter > maxBigPrizeCount)
                    {
                        break;
                    }

                    if (standardPrizes.Count < 1)
                    {
                        break;
                    }
                    PotentialPrize prize = standardPrizes[0];
                    // A head below the standard cap is left in place and the pass is used up; the
                    // list is sorted, so the rest are no dearer.
                    if (prize.m_PremiumCost < MAX_STANDARD_PRIZE_PREMIM_VALUE)
                    {
                        continue;
                    }

                    // A head within the high-value cap is promoted as it is. Otherwise its amount
                    // is lowered one unit at a time until it fits; if nothing fits, it stays at
                    // the head with amount 1.
                    if (prize.PremiumCost <= MAX_HIGH_VALUE_PRIZE_VALUE)
                    {
                        highValuePrizes.Add(prize);
                        standardPrizes.RemoveAt(0);
                        counter++;
                    }
                    else
                    {
                        //try out smaller amounts of this prize till its cheap enough
                        while (prize.Amount > 1)
                        {                            
                            prize.Amount--;
                            if (prize.PremiumCost <= MAX_HIGH_VALUE_PRIZE_VALUE)
                            {
                                highValuePrizes.Add(prize);
                                standardPrizes.RemoveAt(0);
                                counter++;
                                break;
                            }
                        }                        
                    }
                }
            }

            // The required number of high-value wedges is 1 plus the number of price increments
            // since the daily reset, capped at five. With start 10, increment 5 and price 25, that
            // is 1 + 3 = 4.
            int minHighValuePrizes = 1;
            int increases = Economy.Instance().CasinoSpinPremiumPrice - SPIN_START_PRICE;
            if (increases > 0)
            {
                increases /= SPIN_PRICE_INCREMENT;
                minHighValuePrizes += increases;
                if (minHighValuePrizes > maxBigPrizeCount)
                {
                    minHighValuePrizes = maxBigPrizeCount;
                }
            }

            // When there are too few candidates, one more premium prize is added, using the same
            // premiumPrizeAmount as the first premium prize.
            if (highValuePrizes.Count < minHighValuePrizes)
            {
                int morePremiumPrizeAmount = Economy.Instance().CasinoSpinPremiumPrice + 15;
                highValuePrizes.Add(new PotentialPrize(PotentialPrize.PrizeType.ePremium, string.Empty, premiumPrizeAmount, true));
            }

            // Draws candidates at random without repeats until the required count is reached or
            // candidates run out. Each is flagged high value, so its wedge uses the premium
            // colours and a win counts toward the ratio.
            while (m_Prizes.Count < minHighValuePrizes && highValuePrizes.Count > 0)
            {
                int randomIndex = UnityEngine.Random.Range(0, highValuePrizes.Count);
                if (randomIndex > highValuePrizes.Count -1)
                {
                    randomIndex = highValuePrizes.Count -1;
                }

                PotentialPrize hvPrize = highValuePrizes[randomIndex];
                hvPrize.m_isHighValue = true;
                m_Prizes.Add(hvPrize);
                highValuePrizes.RemoveAt(randomIndex);
            }
        }

        //low value prizes to fill in the rest...


        if (isLowValueMode)
        {
            // Low-value mode gives a 1-coin and a 1-premium wedge and no high-value prizes; normal
            // mode adds a 3-premium wedge.
            m_Prizes.Add(new PotentialPrize(PotentialPrize.PrizeType.eCoins, string.Empty, 1, false));        
        }

        if (isLowValueMode)
        {
            m_Prizes.Add(new PotentialPrize(PotentialPrize.PrizeType.ePremium, string.Empty, 1, false));        
        }
        else
        {
            m_Prizes.Add(new PotentialPrize(PotentialPrize.PrizeType.ePremium, string.Empty, 3, false));
        }

        // Range(0, 10) returns 0 to 9, so the 10-premium wedge appears with probability 4/10 and
        // the free spin below with 3/10.
        if (UnityEngine.Random.Range(0, 10) > 5)
        {
            m_Prizes.Add(new PotentialPrize(PotentialPrize.PrizeType.ePremium, string.Empty, 10, false));
        }

        if (UnityEngine.Random.Range(0, 10) > 6)
        {
            m_Prizes.Add(new PotentialPrize(PotentialPrize.PrizeType.eFreeSpin, string.Empty, 1, false));
        }   

        // Standard candidates are drawn at random until eight wedges are filled. Amounts are
        // capped at MAX_RESOURCE_PRIZE_AMOUNT, and a candidate over the standard premium cap is
        // reduced one unit at a time.
        while (standardPrizes.Count > 0 && m_Prizes.Count < 8)
        {
            
            int randomIndex = UnityEngine.Random.Range(0, standardPrizes.Count);

            if (standardPrizes.Count < 1)
            {
                break;
            }

            PotentialPrize prize = standardPrizes[randomIndex];

            if (prize.Amount > MAX_RESOURCE_PRIZE_AMOUNT)
            {
                prize.Amount = MAX_RESOURCE_PRIZE_AMOUNT;
            }

            if (prize.PremiumCost <= MAX_STANDARD_PRIZE_PREMIM_VALUE)
            {
                m_Prizes.Add(prize);
                standardPrizes.RemoveAt(randomIndex);
            }
            else
            {
                //try out smaller amounts of this prize till its cheap enough
                while (prize.Amount > 1)
                {
                    prize.Amount--;
                    if (prize.PremiumCost <= MAX_STANDARD_PRIZE_PREMIM_VALUE)
                    {
                        m_Prizes.Add(prize);
                        break;
                    }
                }

                // Removed even when no amount fitted, so it cannot be drawn again.
                standardPrizes.RemoveAt(randomIndex);
            }
        }

        //add a little bit more up till the maximum if we couldn't create enough
        while (m_Prizes.Count < 8)
        {
            // Padding alternates a premium wedge of 5, 10, 15 or 20 with a coin wedge of 5 to 95
            // in steps of 5, stopping at exactly eight.
            m_Prizes.Add(new PotentialPrize(PotentialPrize.PrizeType.ePremium, string.Empty, UnityEngine.Random.Range(1, 5) * 5, false));
            if (m_Prizes.Count < 8)
            {
                m_Prizes.Add(new PotentialPrize(PotentialPrize.PrizeType.eCoins, string.Empty, UnityEngine.Random.Range(1, 20) * 5, false));
            }
        }

        //shuffle our standard prizes!
        for (int ii = 0; ii < m_Prizes.Count; ++ii)
        {
            // Swaps each position with a random one so high-value wedges are scattered around the
            // wheel.
            PotentialPrize temp = m_Prizes[ii];
            int randomIndex = UnityEngine.Random.Range(0, m_Prizes.Count);

            if (randomIndex == ii || randomIndex > m_Prizes.Count - 1)
            {
                continue;
            }

            m_Prizes[ii] = m_Prizes[randomIndex];
            m_Prizes[randomIndex] = temp;
        }

        //and finally select the prize
        for (int ii = 0; ii < m_Prizes.Count;++ii)
        {
            // Wedge i gets prize i. Resources take the economy's icon for their ID; other types
            // use fixed textures.
            m_PrizeLabels[ii].SetText(m_Prizes[ii].Amount.ToString());
            switch (m_Prizes[ii].m_PrizeType)
            {
                case PotentialPrize.PrizeType.eResource:
                    {
                        Economy.Instance().SetResourceIcon(m_PrizeImages[ii], m_Prizes[ii].ID);
                    }
                    break;
                case PotentialPrize.PrizeType.ePeople:
                    {
                        m_PrizeImages[ii].SetTexture("SVG/PNG/ResourceIcon_People.png");
                    }
                    break;
                case PotentialPrize.PrizeType.eCoins:
                    {
                        m_PrizeImages[ii].SetTexture("SVG/PNG/ResourceIcon_Coins.png");
                    }
                    break;
                case PotentialPrize.PrizeType.ePremium:
                    {
                        m_PrizeImages[ii].SetTexture("SVG/PNG/ResourceIcon_Premium.png");
                    }
                    break;
                case PotentialPrize.PrizeType.eXP:
                    {
                        m_PrizeImages[ii].SetTexture("SVG/PNG/ResourceIcon_XP.png");
                    }
                    break;
                case PotentialPrize.PrizeType.eFreeSpin:
                    {
                        m_PrizeImages[ii].SetTexture("SVG/PNG/CasinoIcon.png");
                    }
                    break;
            }            
        }

        m_WonPrize = null;

        // forceLowValue is true when no high-value prize has been won yet, or when the win ratio
        // is under MIN_HIGH_PRIZE_WIN_RATIO. In that case the winner is the last high-value wedge
        // in the list. For example, 2 high-value wins in 10 spins gives 0.2, which forces it if
        // the setting is 0.25.
        bool forceLowValue = false;

        if (Economy.Instance().TotalCasinoHighValuePrizesWon < 1)
        {
            //high values first!
            forceLowValue = true;
        }
        else
        {
            float ratio = ((float)Economy.Instance().TotalCasinoHighValuePrizesWon) / ((float)Economy.Instance().TotalCasinoSpinsUsed);

            if (ratio < MIN_HIGH_PRIZE_WIN_RATIO)
            {
                forceLowValue = true;
            }
        }

        if (forceLowValue)
        {
            for (int ii = 0; ii < m_Prizes.Count; ++ii)
            {
                if (m_Prizes[ii].m_isHighValue)
                {
                    m_WonPrize = m_Prizes[ii];
                    m_WonSegment = ii;
                }
            }
        }

        // In low-value mode, or when not forced, the winner is any of the eight wedges with equal
        // chance.
        if (m_WonPrize == null)
        {
            int randomIndex = UnityEngine.Random.Range(0, m_Prizes.Count);
            if (randomIndex > m_Prizes.Count - 1)
            {
                randomIndex = m_Prizes.Count - 1;
            }
            m_WonPrize = m_Prizes[randomIndex];            
            m_WonSegment = randomIndex;
        }

        // Winds the wheel back 30 to 42 segments from where it stopped, giving the next spin a
        // long run to m_WonSegment.
        m_CurrentSegment -= Mathf.Round(UnityEngine.Random.Range(10, 15)) * 3;

        m_WonPrizeLabel.SetText(m_WonPrize.Amount.ToString());

        // The won-prize panel is filled now, before the spin, and is shown during the reveal.
        switch (m_WonPrize.m_PrizeType)
        {
            case PotentialPrize.PrizeType.eResource:
                {
                    Economy.Instance().SetResourceIcon(m_WonPrizeImage, m_WonPrize.ID);
                    m_WonPrizeName.SetTextTag(m_WonPrize.ID);
                }
                break;
            case PotentialPrize.PrizeType.ePeople:
                {
                    m_WonPrizeImage.SetTexture("SVG/PNG/ResourceIcon_People.png");
                    m_WonPrizeName.SetTextTag("Person");
                }
                break;
            case PotentialPrize.PrizeType.eCoins:
                {
                    m_WonPrizeImage.SetTexture("SVG/PNG/ResourceIcon_Coins.png");
                    m_WonPrizeName.SetTextTag("Coins");
                }
                break;
            case PotentialPrize.PrizeType.ePremium:
                {
                    m_WonPrizeImage.SetTexture("SVG/PNG/ResourceIcon_Premium.png");
                    m_WonPrizeName.SetTextTag("Premium");
                }
                break;
            case PotentialPrize.PrizeType.eXP:
                {
                    m_WonPrizeImage.SetTexture("SVG/PNG/ResourceIcon_XP.png");
                    m_WonPrizeName.SetTextTag("XPSymbol");
                }
                break;
            case PotentialPrize.PrizeType.eFreeSpin:
                {
                    m_WonPrizeImage.SetTexture("SVG/PNG/CasinoIcon.png");
                    m_WonPrizeName.SetTextTag("FreeSpin");
                }
                break;
        }
    }

    /// <summary>
    /// Wedge, image and label lists are filled from index 7 down to 0, so list entry 0 is the SVG
    /// element numbered 7, and all three lists share that order.
    /// </summary>
    void GetSVGHandles()
    {
        for (int index = 7; index >= 0; --index)
        {
            m_PrizeImages.Add(GetSVGResource().FindImage("Prize_" + index));
            m_PrizeLabels.Add(GetSVGResource().FindText("PrizeLabel" + index));
            m_Wedges.Add(GetSVGResource().FindImage("SpinnerWedge" + index));
        }

        m_WonPrizeImage = GetSVGResource().FindImage("WonPrizeIcon");
        m_WonPrizeLabel = GetSVGResource().FindText("WonPrizeLabel");
        m_WonPrizeName = GetSVGResource().FindText("WonPrizeName");

        m_SpinButton = GetSVGResource().Find("SpinButton");
        m_AdvertButton = GetSVGResource().Find("AdvertButton");
        m_BuySpinButton = GetSVGResource().Find("BuySpinButton");

        SVGText spinnerText = GetSVGResource().FindText("PlaySpinner");
        spinnerText.SetTextBoxType(SVGTextBoxType.SVGTextBox_Fit);
        spinnerText.Touch();

        m_AdvertLabel = GetSVGResource().FindText("AdvertLabel");
        // The advert label's font is auto-sized inside a 510 × 120 box, so both the countdown and
        // the tag text fit.
        m_AdvertLabel.SetAutoFontSize(new Vector2(510, 120), 10.0f, 61);
        m_AdvertLabel.Touch();

        m_BuySpinLabel = GetSVGResource().FindText("BuyLabel");
        m_BuySpinLabel.SetTextBoxType(SVGTextBoxType.SVGTextBox_Fit);
        m_BuySpinLabel.Touch();
        
        m_BuyCostLabel = GetSVGResource().FindText("BuyCostLabel");

        m_Exit_Null = GetSVGResource().Find("Exit_Null");
    }

    #region PRIZES
    //class to store information about potential prizes
    class PotentialPrize
    {
        /// <summary>
        /// ePeople is handled when awarding and displaying, but PopulatePrizes never creates it.
        /// </summary>
        public enum PrizeType
        {
            eResource,
            ePeople,
            eCoins,
            ePremium,
            eXP,
            eFreeSpin
        }

        /// <summary>
        /// Set by the constructor, and set again when PopulatePrizes places the prize in a
        /// high-value wedge.
        /// </summary>
        public bool m_isHighValue;
        public PrizeType m_PrizeType;
        public string ID { get; private set; }
        int m_Amount;
        /// <summary>
        /// Setting Amount recomputes the premium cost from ID and the new amount. Loops that lower
        /// Amount to fit a cap therefore see the new cost at once.
        /// </summary>
        public int Amount
        {
            get
            {                
                return m_Amount;
            }
            set
            {
                m_Amount = value;
                m_PremiumCost = Economy.Instance().GetPremiumCostForResource(ID, Amount);
            }
        }

        public int PremiumCost
        {
            get
            {
                return m_PremiumCost;
            }
            set
            {
                m_PremiumCost = value;
            }
        }

        /// <summary>
        /// The public field and PremiumCost hold the same value, and PopulatePrizes reads both.
        /// </summary>
        public int m_PremiumCost = 0;

        public PotentialPrize(PrizeType prizeType, string id, int amount, bool isHighValue)
        {
            // ID must be set before Amount, because the Amount setter prices the prize using ID.
            ID = id;
            Amount = amount;
            m_PrizeType = prizeType;
            m_isHighValue = isHighValue;
        }
    }
    #endregion
}
