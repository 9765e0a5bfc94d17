/*
 * Links a scene ID to its file name and the controller that runs it. GetID returns that file name
 * as the scene's identifier.
 */
using UnityEngine;

public class SceneInfo
{
    public SceneID m_SceneID;
    public SceneController m_Controller;
    public string m_FileName;
    
    public SceneInfo(SceneID scene, string fileName, SceneController controller)
    {
        m_SceneID = scene;
        m_FileName = fileName;
        m_Controller = controller;
    }

    /// <summary>
    /// Returns scene's terrain id
    /// </summary>
    public string GetID()
    {
        return m_FileName;
    }
}
