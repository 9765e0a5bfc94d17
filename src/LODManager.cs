/*
 * Keeps render-quality settings behind a singleton: the render buffer size taken from the screen
 * at construction, an anti-aliasing sample count, a post-processing flag and a game-object screen
 * culling flag. Init creates the debug menu entries, and SetPostEnabled and DBGToggleGOCulling
 * write the titles of those entries without a null check, so Init must run before either is
 * called. The debug entries cycle or toggle these values and fire the "loddisall" and "refall"
 * events through EventManager. Other code reads the values through the getters.
 */
using UnityEngine;
using Jet;

public class LODManager : Singleton<LODManager>
{
	// Debug/Dev items
	private bool m_DoGameObjectScreenCulling = false;

	private DebugMenu.DebugMenuEntry m_DebugMenuEntryTogglePost;
	private DebugMenu.DebugMenuEntry m_DebugMenuEntryGameObjectScreenCulling;
	private DebugMenu.DebugMenuEntry m_AADebugOption;

    // Current Render buffer size
    private int m_renderBufferWidth;
    private int m_renderBufferHeight;

    // Post Processing
    private bool m_PostEnabled = true;

    private int m_AntiRenderTargetAALevel = 1;

	private LODManager()
	{
        // Running this in the constructor means the buffer size is set before Init or any getter
        // is called.
        InitQualityDefaults();
	}
	
	public void Init()
	{
		m_DebugMenuEntryTogglePost = Singleton<DebugMenu>.Instance().AddDebugMenuItem("PERFORMANCE/LOD", "POST", DBGTogglePost);
		
		m_DebugMenuEntryGameObjectScreenCulling = Singleton<DebugMenu>.Instance().AddDebugMenuItem("PERFORMANCE/DEBUG", "GO CULLING", DBGToggleGOCulling);
		m_DebugMenuEntryGameObjectScreenCulling.Title = "GO Culling:" + this.m_DoGameObjectScreenCulling;

		Singleton<DebugMenu>.Instance().AddDebugMenuItem("PERFORMANCE/DEBUG", "Killl Building Render", DBGKillBuildingRender);
		Singleton<DebugMenu>.Instance().AddDebugMenuItem("PERFORMANCE/DEBUG", "Reset Buildings", DBGResetBuildings);
		
		m_AADebugOption = Singleton<DebugMenu>.Instance().AddDebugMenuItem("PERFORMANCE/LOD","AA",DBGCycleAA);
		
        SetPostEnabled(true);
	}
	
	public int GetRenderTargetAntiAliasing()
	{
		return m_AntiRenderTargetAALevel;
	}
	
	public void DBGCycleAA()
	{
		// Cycles 1 to 2, 2 to 4, then back to 1. Any other stored value, such as 8 set through
		// SetRenderTargetAntiAliasing, also resets to 1.
		int level = m_AntiRenderTargetAALevel;
		
		switch(level)
		{
			case (1):
				level = 2;
				break;
			
			case (2):
				level = 4;
				break;
			
			default:
				level = 1;
				break;
		}
		
		SetRenderTargetAntiAliasing(level);
	}

	
	
	public void SetRenderTargetAntiAliasing(int level)
	{
		// The level is stored unchecked. The title is updated only when the AA entry exists, so
		// this can be called before Init.
		m_AntiRenderTargetAALevel = level;//1,2or4
		if(m_AADebugOption != null)
		{
			m_AADebugOption.Title = "AA Samples: " + level;
		}
	}
	
	public void Update()
	{
	}
	
	public bool GetPostEnabled()
	{
		return m_PostEnabled;
	}
	
	public void SetPostEnabled(bool enabled)
	{
		m_PostEnabled = enabled;
		m_DebugMenuEntryTogglePost.Title = "PostProcess:" + m_PostEnabled;
	}
	
	public void DBGKillBuildingRender()
	{
		EventManager.Instance().TriggerEvent("loddisall",null);
	}
	
	public void DBGResetBuildings()
	{
		EventManager.Instance().TriggerEvent("refall",null);
	}
	
	public void DBGTogglePost()
	{
		SetPostEnabled(!m_PostEnabled);
	}
	
	public float GetCloudShadowRenderTargetScale()
	{
		// Quarter size gives a reasonable result
		return 0.25f;
	}


    private void InitQualityDefaults()
    {
        // Get resolution range
        int screenWidth = UnityEngine.Screen.width;
        int screenHeight = UnityEngine.Screen.height;

        // Disable texture LOD drop
        UnityEngine.QualitySettings.masterTextureLimit = 0;

        // get device mem
        int iOS_Mem = UnityEngine.SystemInfo.systemMemorySize;
        iOS_Mem += UnityEngine.SystemInfo.graphicsMemorySize;

        // Debug
        UnityEngine.Debug.Log("InitQualityDefaults :  Screen.width=" + UnityEngine.Screen.width + " Screen.height=" + UnityEngine.Screen.height + " Device memory= " + iOS_Mem);

        // Is this memory lower than 750Mb?
        if (iOS_Mem < 750)
        {
            UnityEngine.Debug.Log("Detected memory < 750mb , Forcing a mipmap drop");
        }
 
        // Store values
        m_renderBufferWidth = screenWidth;
        m_renderBufferHeight = screenHeight;

        // Debug
        UnityEngine.Debug.Log("InitQualityDefaults :  m_renderBufferWidth=" + m_renderBufferWidth + " m_renderBufferHeight=" + m_renderBufferHeight);

    }

    public int GetRenderBufferWidth()
    {
        return m_renderBufferWidth;
    }

    public int GetRenderBufferHeight()
    {
        return m_renderBufferHeight;
    }

	public bool DoGameObjectScreenCulling()
	{
		return m_DoGameObjectScreenCulling;
	}

	 /// <summary>
	 /// The refall event fires only when culling is switched off. Switching it on sends no event.
	 /// </summary>
	 public void DBGToggleGOCulling()
	 {
		//toggle it 
		m_DoGameObjectScreenCulling = !m_DoGameObjectScreenCulling;
		
		//update dev menu item 
		m_DebugMenuEntryGameObjectScreenCulling.Title = "GO Culling:" + this.m_DoGameObjectScreenCulling;

		//force a reset 
		if(!m_DoGameObjectScreenCulling)
		{
			DBGResetBuildings();
		}
	 }

}
