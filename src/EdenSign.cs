/*
 * Writes m_DesiredText onto a 512 by 512 texture over a background image and shows the renderer
 * once a write succeeds.
 */
using UnityEngine;

public class EdenSign : MonoBehaviour 
{
	private Renderer m_Renderer;
	private Texture2D m_Texture;
	
	public string m_DesiredText = "EDEN";
	public bool m_StretchHeight = true;
	private Color m_Colour = Color.gray;
	private string m_CurrentText = string.Empty;

	// Use this for initialization
	void Start () 
	{
		m_Renderer = GetComponent<Renderer>();
		m_Renderer.enabled = false;
	}
	
	// Update is called once per frame
	void Update () 
	{
		// Created on the first Update; clearing m_CurrentText makes the text be written onto the
		// new texture.
		if(m_Texture == null)
		{
			m_Texture = new Texture2D(512,512);
			for(int i = 0; i < m_Texture.width; i++)
			{
				for(int j = 0; j < m_Texture.height; j++)
				{
					m_Texture.SetPixel(i,j,Color.black);
				}
			}
			m_Texture.Apply();
			m_Texture.wrapMode = TextureWrapMode.Clamp;

			GetComponent<Renderer>().material.mainTexture = m_Texture;
			
			m_CurrentText = string.Empty;
		}
		
		if(m_DesiredText != m_CurrentText)
		{
			Texture2D backgroundTexture = Resources.Load<Texture2D>("WorldEffects/signbg");

			// On failure nothing is recorded, so the write is tried again next frame; the
			// background is loaded and unloaded on each attempt.
			if(TextToTexture.WriteText(m_DesiredText,m_Texture,"YZBody",m_StretchHeight,m_Colour,backgroundTexture, new Vector2(5,2), true))
			{
				m_CurrentText =m_DesiredText;
				
				m_Renderer.material.mainTexture = m_Texture;
				
				m_Renderer.enabled = true;
			}
			
			if(backgroundTexture != null)
			{
				Resources.UnloadAsset(backgroundTexture);
				backgroundTexture = null;
			}
		}
	}
}
