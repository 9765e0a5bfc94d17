/*
 * A scrolling credits screen. Instance measures three SVG text templates for titles, headers and
 * body lines, then builds every credit line as a copy of one of them under a scroll root, each
 * spaced from the last. While open, the scene camera is saved, parked and disabled, and a static
 * flag and a camera override mark the credits as showing; ExitPage restores both. Process moves
 * the scroll root at a fixed rate each frame and sends it back to its start once the whole list
 * has passed the top of the screen.
 */
using Jet.SVG;
using Jet.Menus;

public class MenuLayerCredits : MenuLayer
{

    /// <summary>
    /// Selects the template and line spacing AddCredit uses.
    /// </summary>
    private enum CreditType
    { 
        eTitle,
        eHeader,
        eBody
    }

    // Credit items
    private SVGText m_bodyTemplate;

    private SVGText m_headerTemplate;

    private SVGText m_titleTemplate;

    private SVGEntity m_ScrollRoot;

    /// <summary>
    /// Spacing per type: 1.5 times the height of that template's bounds.
    /// </summary>
    private float m_bodyHeight;
    private float m_headerHeight;
    private float m_titleHeight;

    private UnityEngine.Quaternion m_OldCameraRot = UnityEngine.Quaternion.identity;
    private UnityEngine.Vector3 m_OldCameraPos = new UnityEngine.Vector3();
    private float m_OldCameraFov = 1.0f;
    /// <summary>
    /// Running y for the next line; after InitCredits it is the start offset plus the list's total
    /// height, which Process uses to tell when the list has scrolled past.
    /// </summary>
    private float m_ContentOffset;

    /// <summary>
    /// Static so other code can tell the credits are showing; set in EnterPage, cleared in
    /// ExitPage.
    /// </summary>
    public static bool s_open = false;

    public override bool Instance()
    {
        bool res = base.Instance();

        m_bodyTemplate = GetSVGResource().FindText("bodyTemplate");
        m_headerTemplate = GetSVGResource().FindText("headerTemplate");
        m_titleTemplate = GetSVGResource().FindText("titleTemplate");

        m_ScrollRoot = GetSVGResource().Find("Scroll_Null");

        InitCredits();

        return res;
    }

    private void InitCredits()
    {
        UnityEngine.Vector2 max, min;

        m_bodyTemplate.GetBounds(out max, out min);
        // For example a template 20 units tall gives 30 units of spacing.
        m_bodyHeight = UnityEngine.Mathf.Abs(max.y - min.y) * 1.5f;

        m_headerTemplate.GetBounds(out max, out min);
        m_headerHeight = UnityEngine.Mathf.Abs(max.y - min.y) * 1.5f;

        m_titleTemplate.GetBounds(out max, out min);
        m_titleHeight = UnityEngine.Mathf.Abs(max.y - min.y) * 1.5f;
        // The first line sits 150 units from the scroll root's origin in the negative direction.
        m_ContentOffset = -150.0f;

        AddCredit("CREDITS", CreditType.eTitle);
        // Empty strings act as spacer lines, and the type chosen sets the gap height.
        AddCredit(string.Empty, CreditType.eHeader);
        AddCredit("NORTHFELL STUDIO", CreditType.eTitle);
        AddCredit(string.Empty, CreditType.eHeader);

        AddCredit("CREATIVE DIRECTION", CreditType.eHeader);
        AddCredit("Alex Carter", CreditType.eBody);
        AddCredit(string.Empty, CreditType.eBody);

        AddCredit("TECHNICAL DIRECTOR", CreditType.eHeader);
        AddCredit("Sam Holloway", CreditType.eBody);
        AddCredit(string.Empty, CreditType.eBody);

        AddCredit("LEAD DESIGN / PRODUCER", CreditType.eHeader);
        AddCredit("Morgan", CreditType.eBody);
        AddCredit(string.Empty, CreditType.eBody);

        AddCredit("LEAD PROGRAMMER", CreditType.eHeader);
        AddCredit("Jamie Trent", CreditType.eBody);
        AddCredit(string.Empty, CreditType.eBody);

        AddCredit("PROGRAMMER", CreditType.eHeader);
        AddCredit("Robin Hale", CreditType.eBody);
        AddCredit(string.Empty, CreditType.eBody);

        AddCredit("LEAD ART", CreditType.eHeader);
        AddCredit("Casey Moore", CreditType.eBody);
        AddCredit(string.Empty, CreditType.eBody);

        AddCredit("ART", CreditType.eHeader);
        AddCredit("Jordan Pike ", CreditType.eBody);

        AddCredit(string.Empty, CreditType.eBody);
        AddCredit(string.Empty, CreditType.eHeader);

        AddCredit("BRIGHTWATER PICTURES", CreditType.eTitle);
        AddCredit(string.Empty, CreditType.eHeader);

        AddCredit("HEAD OF DIGITAL", CreditType.eHeader);
        AddCredit("Taylor Quinn", CreditType.eBody);
        AddCredit(string.Empty, CreditType.eBody);

        AddCredit("EDEN SERIES EDITOR", CreditType.eHeader);
        AddCredit("Avery Lane", CreditType.eBody);
        AddCredit(string.Empty, CreditType.eBody);

        AddCredit(string.Empty, CreditType.eHeader);

        AddCredit("HARBOUR TV", CreditType.eTitle);
        AddCredit(string.Empty, CreditType.eHeader);

        AddCredit("EXECUTIVE PRODUCER", CreditType.eHeader);
        AddCredit("Riley Stone", CreditType.eBody);
        AddCredit(string.Empty, CreditType.eBody);

        AddCredit("PR & MARKETING MANAGER", CreditType.eHeader);
        AddCredit("Parker Reed", CreditType.eBody);
        AddCredit(string.Empty, CreditType.eBody);

        AddCredit("GAMES COMMISSIONER", CreditType.eHeader);
        AddCredit("Drew Ellison", CreditType.eBody);
        AddCredit(string.Empty, CreditType.eBody);

        AddCredit(string.Empty, CreditType.eBody);
        AddCredit(string.Empty, CreditType.eBody);
        AddCredit(string.Empty, CreditType.eBody);
        AddCredit(string.Empty, CreditType.eBody);

        AddCredit("THANKS TO:", CreditType.eHeader);
        // The whole list is one body line and gets a single body height of spacing.
        AddCredit("Anna Field, Ben Ashdown, Cara Whitlow, Dana Rook, Eve Marston, Finn Calder, Gus Penrose, Hank Ridley, Iris Tamworth, Jack Ormsby-Vale, Kit Brannock, Leo Farrow-Dene, Mia Corben, Ned Harlow, Oscar Lindqvist, Pia Westcott, Rae Dunmore, Seth Varley, Tess Abara, Ugo Pemberton, Vic Andreou, Wes Kilbride, Yara Fenwick, Zoe Hartigan, Abe Lorrimer, Bea Cranston, Cal Denholm, Dot Evering, Mia Corben, Eli Gresham, Fay Hollis, Guy Ingram, Hal Jessop, Ivy Kendrick", CreditType.eBody);

        AddCredit(string.Empty, CreditType.eBody);

    }

    private void AddCredit(string text, CreditType type)
    {
        SVGText template = null;
        float creditY = 0.0f;
        switch (type)
        { 
            case CreditType.eTitle:
                template = m_titleTemplate;
                creditY = m_titleHeight;
                break;

            case CreditType.eHeader:
                template = m_headerTemplate;
                creditY = m_headerHeight;
                break;
            
            case CreditType.eBody:
                template = m_bodyTemplate;
                creditY = m_bodyHeight;
                break;
        }

        // Each line is a new text built from the template and parented to the scroll root, so
        // moving the root moves every line.
        SVGText newCredit = new SVGText(template, 0);

        m_ScrollRoot.AddChild(newCredit);

        newCredit.SetText(text);

        // Placed at the current offset, which then advances by this type's spacing, so lines stack
        // in call order.
        newCredit.SetPosition(new UnityEngine.Vector4(0, m_ContentOffset));

        m_ContentOffset += creditY;
    }

    public override void EnterPage()
    {
        // Starts two title heights from the bottom edge, the same point Process wraps back to.
        m_ScrollRoot.SetPositionY(MenuLayer.m_BotY + m_titleHeight * 2.0f);

        // Camera state is saved so ExitPage can put it back as it was.
        m_OldCameraRot = CameraController.GetInstance().transform.rotation;
        m_OldCameraPos = CameraController.GetInstance().transform.position;
        m_OldCameraFov = CameraController.GetInstance().GetCamera().fieldOfView;

        CameraController.GetInstance().transform.rotation = UnityEngine.Quaternion.identity;
        CameraController.GetInstance().transform.position = new UnityEngine.Vector3(0.0f, 100.0f, 0.0f);
        CameraController.GetInstance().GetCamera().fieldOfView = 1.0f;
        // The 3D camera stays off while the credits show.
        CameraController.GetInstance().GetCamera().enabled = false;

		s_open = true;

        CameraController.GetInstance().SetCreditsOverride(true);

        base.EnterPage();
    }

    public override bool ExitPage(eMenuAction action = eMenuAction.eAction_Select)
    {
        // The camera is restored before base.ExitPage, so it is put back even if the base refuses
        // the exit.
        CameraController.GetInstance().transform.rotation = m_OldCameraRot;
        CameraController.GetInstance().transform.position = m_OldCameraPos;
        CameraController.GetInstance().GetCamera().fieldOfView = m_OldCameraFov;
        CameraController.GetInstance().GetCamera().enabled = true;

        CameraController.GetInstance().SetCreditsOverride(false);

		s_open = false;

        if (!base.ExitPage(action))
        {
            return false;
        }
        return true;
    }

    public override bool Animate()
    {
        bool res = base.Animate();

        return res;
    }

    public override void Process()
    {
        base.Process();

        // Called before the focus check, so it runs on every tick the layer processes.
        CameraController.GetInstance().SetMenusHasTouch();

        if (!HasFocus())
            return;

        int menuAction = MenuRoot.Instance().GetMenuVars().MenuEvent;

        // Event 1600 returns to Settings.
        if (menuAction == 1600)
        {
            MenuRoot.Instance().GetMenuVars().MenuEvent = (int)eMenuAction.eAction_None;
            MenuRoot.Instance().StartMenu("Settings", false);
        }

        float yPos = m_ScrollRoot.GetPosition().y;

        // Scrolls 100 units per second regardless of frame rate.
        yPos -= UnityEngine.Time.deltaTime * 100.0f;
        // Wraps once root y plus total offset falls below m_TopY; with an offset of 2000 and
        // m_TopY of 500, that is when yPos drops below -1500.
        if (yPos + m_ContentOffset < MenuLayer.m_TopY)
        {
            yPos = MenuLayer.m_BotY + m_titleHeight * 2.0f;
        }

        m_ScrollRoot.SetPositionY(yPos);

    }

    public override void Render(float Delta)
    {
        base.Render(Delta);
    }
}
