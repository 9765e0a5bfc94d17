using UnityEngine;

/// <summary>
/// Base class for all scene controllers
/// </summary>
public class SceneController
{
    //=================================================================================================================================
    //======================================================= PROTECTED VARIABLES =====================================================
    //=================================================================================================================================

    protected SceneID m_SceneID;
    /// <summary>
    /// eNone means no change is pending; any other value makes IsUnloadingScene true and triggers
    /// the sub-scene load on the next Process.
    /// </summary>
    protected SceneID m_NextScene;
    protected int m_EnterSceneCount;
    protected int m_ProcessCount;
    protected SceneInfo m_SceneInfo;
    protected GameObject m_SceneRoot;


    //=================================================================================================================================
    //=========================================================== PUBLIC METHODS ======================================================
    //=================================================================================================================================

    public SceneController()
    {

    }

    /// <summary>
    /// Initialises Scene Controller variables
    /// </summary>
    public virtual void Begin()
    {
        // Counts every Begin on this controller object, so it keeps rising across repeated visits
        // to the same scene.
        m_EnterSceneCount++;
        m_ProcessCount = 0;
        // Cleared on each entry so a change requested during a previous visit does not fire again
        // straight away.
        m_NextScene = SceneID.eNone;

        // Cache Scene Info
        m_SceneInfo = Game.GetSceneInfo(m_SceneID);
        // Null if no object carries the sub-scene root name when Begin runs.
        m_SceneRoot = GameObject.Find(Game.Instance().GetSubSceneRootName());
    }


    public GameObject GetSceneRoot()
    {
        return m_SceneRoot;
    }


    public virtual void End()
    {
    }


    /// <summary>
    /// Can make some logic checks and request a scene change when leaving the scene
    /// </summary>
    public virtual void Process()
    {
        m_ProcessCount++;
        // A requested change is passed on every frame until Begin clears m_NextScene, so the load
        // call repeats while the scene stays active.
        if (IsUnloadingScene())
        {
            Game.Instance().LoadSubScene(m_NextScene, false);
        }
    }
    public virtual void LateProcess()
    {
    }
    /// <summary>
    /// Should loading screen be displayed?
    /// </summary>
    public virtual bool ShouldShowLoading()
    {
        // The base controller shows loading only while a scene change is pending.
        return IsUnloadingScene();
    }

    public virtual void DrawUnityOnGUI()
    {

    }


    //=================================================================================================================================
    //======================================================= PROTECTED METHODS =======================================================
    //=================================================================================================================================

    /// <summary>
    /// Requests Scene Change
    /// </summary>
    /// <param name="nextScene">Scene to change to</param>
    protected void RequestSceneChange(SceneID nextScene)
    {
        // Only records the request; the load itself happens in the next Process call.
        m_NextScene = nextScene;
    }


    protected bool IsUnloadingScene()
    {
        return m_NextScene != SceneID.eNone;
    }
}
