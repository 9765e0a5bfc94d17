/*
 * Steps through the character database one entry at a time, building the entry's seasonal prefab
 * and material under this object and holding it in its idle pose for a camera to capture. Update
 * runs a small state machine: a pending database ID rebuilds the asset, the next frame restarts
 * the idle animation and hides prop bones, and once the animation has stopped and a frame
 * countdown runs out the pose counts as stable. In render mode a stable pose is rendered to a
 * 1024x1024 PNG named after the database ID, then NextAsset moves on. The debug menu's NEXT and
 * PREV items browse entries by hand.
 */
using UnityEngine;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using System.IO;

public class CharacterRenderTool : MonoBehaviour 
{
    /// <summary>
    /// Bones that carry held props; HidePropBones shrinks any of these found in the asset to zero
    /// scale so the props do not show.
    /// </summary>
    internal static string[] s_PropBoneNames =
        {
            "BucketBone02",
            "BucketBone",
            "CrateBone",
            "FishingrodBone",
            "HammerBone",
            "LogBone",
            "OarBone",
            "ScytheBone",
            "SpadeBone"
        };

    /// <summary>
    /// Frame countdown shared by two phases: waiting for a stopped animation to count as stable,
    /// then waiting before each snapshot.
    /// </summary>
    private int m_WaitFrames = 10;
    public Camera m_Camera = null;

    private bool m_RenderMode = false;
    private string m_RenderDirectory = string.Empty;
    private string m_DatabaseID = string.Empty;
    private int m_CharacterIndex = 0;
    private float m_PropsVisible = 0.1f;

    private List<Transform> m_AnimationProps = new List<Transform>();
    private bool m_AnimationInvalid = false;
    private bool m_AnimationStable = false;

    protected bool m_AssetsInvalid = false;
    public WeatherManager.Season m_Season = WeatherManager.Season.eSummer;

    protected JToken m_CharacterDatabaseObject = null;
    protected GameObject m_RenderAsset = null;
    protected SkinnedCharacterAnimation m_SkinnedAnimation = null;

    private void Start()
    {
        Jet.Singleton<CharacterDatabase>.Instance().LoadDatabase();
        // Setting the first ID marks the asset for rebuilding on the next Update.
        SetDatabaseID( Jet.Singleton<CharacterDatabase>.Instance().GetCharacterID(m_CharacterIndex));

        // Game time runs 100 times faster, so animations reach their end and stop in far fewer
        // real frames.
        Time.timeScale = 100.0f;
        m_RenderDirectory = Application.persistentDataPath;
        RegisterDebugMenu();

        if (m_Camera == null)
        {
            m_Camera = Camera.main;
        }
    }

    private void Update()
    {
        if (m_AssetsInvalid)
        {
            // If the rebuild fails, m_AssetsInvalid stays set and the rebuild is retried every
            // frame.
            RefreshAssets();
            m_AnimationInvalid = true;
        }
        else if (m_AnimationInvalid)
        {
            m_AnimationInvalid = false;
            PlayAnimation(AnimationMappings.AnimationID.Idle);
            HidePropBones();
            m_AnimationStable = false;
        }
        else if (m_SkinnedAnimation.GetComponent<Animation>().isPlaying)
        {
            // Any frame on which the animation is still playing cancels stability, so the
            // countdown below only runs once it has stopped.
            m_AnimationStable = false;
        }
        else if (!m_AnimationStable)
        {
            m_WaitFrames--;

            if (m_WaitFrames <= 0)
            {
                // Reaching stability leaves 5 frames for the snapshot countdown.
                m_WaitFrames = 5;
                m_AnimationStable = true;
                Debug.Log("OK");
            }
        }

        // m_AnimationStable is only cleared on the frame after a rebuild, so the frame that
        // rebuilds the next asset still counts this down once.
        if (m_AnimationStable && m_RenderMode)
        {
            m_WaitFrames--;

            if (m_WaitFrames <= 0)
            {
                Texture2D snapShot = new Texture2D(1024, 1024);

                // The camera draws into an offscreen texture with a 16-bit depth buffer;
                // ReadPixels copies from whichever render texture is active, so it is made active
                // first.
                RenderTexture rt = new RenderTexture(snapShot.width, snapShot.height, 16);
                m_Camera.targetTexture = rt;
                m_Camera.Render();
                
                RenderTexture.active = rt;
                snapShot.ReadPixels(new Rect(0, 0, snapShot.width, snapShot.height), 0, 0);
                
                byte[] imgFile = snapShot.EncodeToPNG();
                // Writes persistentDataPath/<database ID>.png, overwriting any earlier render of
                // the same entry.
                File.WriteAllBytes(m_RenderDirectory + "/" + m_DatabaseID + ".png", imgFile);
                
                // Clearing the camera target and the active render texture sends rendering back to
                // the screen before the temporary textures are destroyed.
                m_Camera.targetTexture = null;
                RenderTexture.active = null;

                DestroyImmediate(snapShot);
                DestroyImmediate(rt);

                NextAsset();

                m_WaitFrames = 10;
            }
        }

        // Debug menu input is not processed while rendering.
        if (Jet.Singleton<Jet.DebugMenu>.IsInstanced() && !m_RenderMode)
        {
            Jet.Singleton<Jet.DebugMenu>.Instance().Update();
        }
    }

    public void PlayAnimation(AnimationMappings.AnimationID id, bool restart = true)
    {
        PlayAnimationByName(AnimationMappings.GetAnimationName(id), restart);
    }

    protected void PlayAnimationByName(string anim, bool restart = true)
    {
        if (m_SkinnedAnimation != null)
        {
            m_SkinnedAnimation.PlayAnimation(anim, restart);
        }
    }

    public void SetDatabaseID(string id)
    {
        m_DatabaseID = id;
        m_AssetsInvalid = true;
    }

    public void RefreshAssets()
    {
        if (m_RenderAsset != null)
        {
            Destroy(m_RenderAsset);
            m_RenderAsset = null;
        }

        m_AnimationProps.Clear();
        m_SkinnedAnimation = null;

        m_CharacterDatabaseObject = Jet.Singleton<CharacterDatabase>.Instance().GetCharacterObject(m_DatabaseID);
        if (m_CharacterDatabaseObject == null)
        {
            // Returning here leaves m_AssetsInvalid set, so Update repeats the lookup and this
            // error every frame.
            Debug.LogError("Missing data for " + m_DatabaseID);

            return;
        }

		// Seasonal Asset Prefab
		string assetPrefabName = string.Empty;
		// Picks the prefab key for the current season; a missing seasonal key leaves the name
		// empty and the base AssetPrefab is used instead.
		switch (m_Season)
		{
		case WeatherManager.Season.eSummer:
			if (m_CharacterDatabaseObject["AssetPrefabSummer"] != null)
				assetPrefabName = m_CharacterDatabaseObject["AssetPrefabSummer"].ToString();
			break;
		case WeatherManager.Season.eWinter:
			if (m_CharacterDatabaseObject["AssetPrefabWinter"] != null)
				assetPrefabName = m_CharacterDatabaseObject["AssetPrefabWinter"].ToString();
			break;
		case WeatherManager.Season.eSpring:
			if (m_CharacterDatabaseObject["AssetPrefabSpring"] != null)
				assetPrefabName = m_CharacterDatabaseObject["AssetPrefabSpring"].ToString();
			break;
		case WeatherManager.Season.eAutumn:
			if (m_CharacterDatabaseObject["AssetPrefabAutumn"] != null)
				assetPrefabName = m_CharacterDatabaseObject["AssetPrefabAutumn"].ToString();
			break;
		}
		
		if (assetPrefabName.Length <= 0)	// Default to base
			assetPrefabName = m_CharacterDatabaseObject["AssetPrefab"].ToString();


		// Seasonal Material
		string materialName = string.Empty;
		// The material follows the same seasonal-then-base lookup, but the base key is optional;
		// with no name at all the prefab keeps its own materials.
		switch (m_Season)
		{
		case WeatherManager.Season.eSummer:
			if (m_CharacterDatabaseObject["MaterialSummer"] != null)
				materialName = m_CharacterDatabaseObject["MaterialSummer"].ToString();
			break;
		case WeatherManager.Season.eWinter:
			if (m_CharacterDatabaseObject["MaterialWinter"] != null)
				materialName = m_CharacterDatabaseObject["MaterialWinter"].ToString();
			break;
		case WeatherManager.Season.eSpring:
			if (m_CharacterDatabaseObject["MaterialSpring"] != null)
				materialName = m_CharacterDatabaseObject["MaterialSpring"].ToString();
			break;
		case WeatherManager.Season.eAutumn:
			if (m_CharacterDatabaseObject["MaterialAutumn"] != null)
				materialName = m_CharacterDatabaseObject["MaterialAutumn"].ToString();
			break;
		}
		
		if (materialName.Length <= 0 && m_CharacterDatabaseObject["Material"] != null)	// Default to base
			materialName = m_CharacterDatabaseObject["Material"].ToString();

		Material mat = null;
        if (materialName.Length > 0)
        {
			mat = Resources.Load(materialName) as Material;
        }
        
        GameObject g = PlatformUtils.LoadResource(assetPrefabName, typeof(GameObject)) as GameObject;
        if (g != null)
        {
            m_RenderAsset = Instantiate(g) as GameObject;

            // Placed at this object's origin so the camera framing is the same for every entry.
            m_RenderAsset.transform.parent = this.transform;
            m_RenderAsset.transform.localPosition = new Vector3();


            m_SkinnedAnimation = m_RenderAsset.GetComponent<SkinnedCharacterAnimation>();

            if (mat != null)
            {
                Renderer[] rends = m_RenderAsset.GetComponentsInChildren<Renderer>();
                foreach (Renderer r in rends)
                {
                    r.material = mat;
                }
            }


            HidePropBones();
            // Only a successful build clears the flag, which lets the next frame restart the idle
            // animation.
            m_AssetsInvalid = false;
        }
    }

    private void HidePropBones()
    {
        // With no cached prop transforms the bones are found by name; otherwise the cached
        // transforms are scaled instead.
        if (m_AnimationProps.Count <= 0)
        {
            for (int i = 0; i < s_PropBoneNames.Length; i++)
            {
                Transform t = m_RenderAsset.transform.FindRecursive(s_PropBoneNames[i]);
                if (t != null)
                {
                    t.localScale = new Vector3(0.0f, 0.0f, 0.0f);
                }
            }
        }

        else
        {

            for (int i = 0; i < m_AnimationProps.Count; i++)
            {
                m_AnimationProps[i].localScale = new Vector3(0.0f, 0.0f, 0.0f);
            }
        }
    }

    private void RegisterDebugMenu()
    {
        Jet.Singleton<Jet.DebugMenu>.Instance().AllowSecretTaps(true);
        Jet.Singleton<Jet.DebugMenu>.Instance().AddDebugMenuItem(string.Empty, "NEXT", NextAsset);
        Jet.Singleton<Jet.DebugMenu>.Instance().AddDebugMenuItem(string.Empty, "PREV", PrevAsset);
        Jet.Singleton<Jet.DebugMenu>.Instance().AddDebugMenuItem(string.Empty, "Star Render", StartRender);
    }

    public void NextAsset()
    {
        m_CharacterIndex++;
        // Passing the last entry wraps to index 0 and ends render mode, so a render pass stops
        // after the last entry; with 4 IDs, index 3 advances to 4 and becomes 0.
        if (m_CharacterIndex >= Jet.Singleton<CharacterDatabase>.Instance().GetNumCharacterIDS())
        {
            m_CharacterIndex = 0;
            m_RenderMode = false;
        }
        SetDatabaseID(Jet.Singleton<CharacterDatabase>.Instance().GetCharacterID(m_CharacterIndex));
    }

    public void PrevAsset()
    {
        m_CharacterIndex--;
        if (m_CharacterIndex < 0)
        {
            // Stepping back from index 0 wraps to the last entry.
            m_CharacterIndex = Jet.Singleton<CharacterDatabase>.Instance().GetNumCharacterIDS() - 1;
        }
        SetDatabaseID(Jet.Singleton<CharacterDatabase>.Instance().GetCharacterID(m_CharacterIndex));
    }

    public void StartRender()
    {
    }

    private void OnGUI()
    {
        // The debug menu is not drawn while rendering.
        if (m_RenderMode)
        {
            return;
        }

        Jet.Singleton<Jet.DebugMenu>.Instance().RenderOnGUI();
    }
}
