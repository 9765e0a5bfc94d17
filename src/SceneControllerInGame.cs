/*
 * Runs the in-game scene. On entry it loads the player's default save, starts a menu texture-load
 * transition, enables every camera that FindObjectsOfType returns and opens the HUD. While
 * loading, it keeps the loading screen up whenever the game world or quest manager asks for it,
 * and for a short grace period after entry, before falling back to the base check for a pending
 * scene change.
 */
using System;
using UnityEngine;

public class SceneControllerInGame : SceneController
{
    private static SceneControllerInGame ms_This;
    private int m_LoadingGraceFrames = 5;

    static SceneControllerInGame()
    {
    }

    // SceneControllerInGame constructor
    public SceneControllerInGame()
    {
        // Each new instance replaces the static reference, so Instance returns the most recently
        // constructed controller, or null before any exists.
        ms_This = this;
    }

    public static SceneControllerInGame Instance()
    {
        return ms_This;
    }


    //=================================================================================================================================
    //=========================================================== PUBLIC METHODS ======================================================
    //=================================================================================================================================

    // Initialises Scene Controller variables - Overridden functions must call base.Begin() to ensure common initialisation succeeds
    public override void Begin()
    {
        base.Begin();
        GameWorld.GetInstance().LoadPlayersDefaultSaveGame();
        m_LoadingGraceFrames = 5;

        string[] LoadSceneArray = new string[1];
        LoadSceneArray[0] = "Menus";
        MenuRoot.Instance().TextureLoadTransition(LoadSceneArray, "Intro", string.Empty);
        
        var cams = (Camera[])UnityEngine.Object.FindObjectsOfType(typeof(Camera));
        foreach(Camera cam in cams)
        {
            cam.enabled = true;
        }

        // Load HUD
        MenuRoot.Instance().StartMenu("HUD", false);
    }
    /// <summary>
    /// Should loading screen be displayed?
    /// </summary>
    public override bool ShouldShowLoading()
    {
        if (GameWorld.GetInstance().ShouldShowLoading())
        {
            return true;
        }

        if (QuestManager.Instance().ShouldShowLoading())
        {
            return true;
        }
        // The counter only drops on calls that get past the two checks above. Starting from 5,
        // four such calls return true and the fifth reaches zero and falls through.
        if (m_LoadingGraceFrames > 0)
        {
            m_LoadingGraceFrames--;
        }
        if (m_LoadingGraceFrames > 0)
        {
            return true;
        }
        

        return base.ShouldShowLoading();
    }

    // Called each frame
    public override void Process()
    {
        base.Process();
    }
    
    // Called each frame after the Process functions have run
    public override void LateProcess()
    {
        base.LateProcess();
    }   
}
