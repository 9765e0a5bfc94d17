/*
 * Shows a modal popup with a title, a message and zero to three option buttons, all described by a
 * PopupData object. Callers fill PopupData, add options with AddOption, then either queue it with
 * QueuePopup or show it at once with ForceShowPopup. The static m_PopupData, queue and
 * s_ForceShown are shared by every call. EnterPage takes the next queued data unless a forced show
 * is pending, and UpdatePopup draws it with the layout chosen by the option count. Process runs
 * the update callback each focused frame and turns button events into option callbacks before
 * removing the popup. ExitPage asks for the popup again while queued data remains.
 */
using System.Collections.Generic;
using UnityEngine;
using Jet.SVG;
//
public class MenuLayerGenericPopup : Jet.Menus.MenuLayerMessageBox{
	/// <summary>
	/// One popup's contents. AddOption keeps the three option lists the same length, so index i in
	/// each list describes button i.
	/// </summary>
	public class PopupData{
		/// <summary>
		/// Callbacks receive the same PopupData that is on screen, so they can read it or change
		/// it.
		/// </summary>
		public delegate void GenericPopupCallback( PopupData data );
		public Building m_Building;
		public string m_ResourceID = string.Empty;
		public string m_Title = string.Empty;
		public string m_Message = string.Empty;
		public bool m_ShowBackgroundGradient = true;
		public int m_MessageFontSize = 60;
		public int m_TitleFontSize = 80;
		public List<GenericPopupCallback> m_OptionCallbacks = new List<GenericPopupCallback>();
		public List<string> m_OptionLabels = new List<string>();
		public List<string> m_OptionBackgrounds = new List<string>();
		public bool m_HasDimissButton;
		/// <summary>
		/// When set, Process calls this on every focused frame and then redraws, so it can change
		/// the text or set m_ForceClosed while the popup is open.
		/// </summary>
		public GenericPopupCallback m_UpdateCallback;
		/// <summary>
		/// UpdatePopup checks this before drawing; when true the popup removes itself instead of
		/// drawing.
		/// </summary>
		public bool m_ForceClosed = false;
		/// <summary>
		/// The label is treated as a dictionary key and falls back to the raw text when no phrase
		/// is found. All three lists get one entry, so AddOption("Cancel") stores a null callback
		/// and that button only closes the popup.
		/// </summary>
		public void AddOption( string label, GenericPopupCallback callback = null, string backgroundImg = "SVG/PNG/Lozenge_Button.png" ){
			string localisedPhrase = Jet.SVG.DictionaryManager.Instance().GetDictionary().GetPhrase( label );
			//
			if( localisedPhrase != null ){
				m_OptionLabels.Add( localisedPhrase );
			}
			else{
				m_OptionLabels.Add( label );
			}
			//
			m_OptionCallbacks.Add( callback );
			m_OptionBackgrounds.Add( backgroundImg );
		}
	}
	/// <summary>
	/// Values run 0 to 3, so UpdatePopup casts the option count straight to a layout.
	/// </summary>
	enum Layout{
		eZeroButtons,
		eOneButtons,
		eTwoButtons,
		eThreeButtons,
	}
	/// <summary>
	/// MenuEvent values written by the SVG buttons: 10000 for exit, then 10001 to 10003 for buttons
	/// one to three.
	/// </summary>
	enum MenuAction{
		eExit = 10000,
		eButtonOne,
		eButtonTwo,
		eButtonThree,
	}
	//
	private static MenuLayerGenericPopup.PopupData m_PopupData;
	private static Queue<MenuLayerGenericPopup.PopupData> s_QueuedPopupData = new Queue<MenuLayerGenericPopup.PopupData>();
	/// <summary>
	/// Tells the next EnterPage to keep the data set by ForceShowPopup instead of dequeuing over
	/// it; EnterPage clears it again.
	/// </summary>
	private static bool s_ForceShown = false;

	private SVGEntity m_LayoutOneButtons;
	private SVGEntity m_LayoutTwoButtons;
	private SVGEntity m_LayoutThreeButtons;
	private SVGEntity m_ExitButton;
	private SVGText m_Title;
	private SVGText m_Message;
	private SVGEntity m_creditsGradient;
	private Layout m_CurrentLayout = Layout.eOneButtons;
	private SVGText[] m_OneButtonsText = new SVGText[1];
	private SVGText[] m_TwoButtonsText = new SVGText[2];
	private SVGText[] m_ThreeButtonsText = new SVGText[3];
	private SVGImage[] m_OneButtonsBG = new SVGImage[1];
	private SVGImage[] m_TwoButtonsBG = new SVGImage[2];
	private SVGImage[] m_ThreeButtonsBG = new SVGImage[3];

	/// <summary>
	/// Resolves each named SVG element once and sizes each button's text to fit inside its button.
	/// </summary>
	public override bool Instance(){
		bool ret = base.Instance();
		//
		m_LayoutOneButtons = GetSVGResource().Find("Buttons_1");
		m_LayoutTwoButtons = GetSVGResource().Find("Buttons_2");
		m_LayoutThreeButtons = GetSVGResource().Find("Buttons_3");
		m_ExitButton = GetSVGResource().Find("Exit_Null");
		m_Title = GetSVGResource().FindText("Var:Title");
		m_Message = GetSVGResource().FindText("Var:Message");
		m_creditsGradient = GetSVGResource().Find("creditsGradient");
		//
		m_OneButtonsText[0] = GetSVGResource().FindText("Buttons_1.1_Text");
		SetAutoFontSize( m_OneButtonsText[0], GetSVGResource().Find("Button") );
		//
		m_TwoButtonsText[0] = GetSVGResource().FindText("Buttons_2.1_Text");
		m_TwoButtonsText[1] = GetSVGResource().FindText("Buttons_2.2_Text");
		SetAutoFontSize( m_TwoButtonsText[0], GetSVGResource().Find("Button01_001") );
		SetAutoFontSize( m_TwoButtonsText[1], GetSVGResource().Find("Button01_002") );
		//
		m_ThreeButtonsText[0] = GetSVGResource().FindText("Buttons_3.1_Text");
		m_ThreeButtonsText[1] = GetSVGResource().FindText("Buttons_3.2_Text");
		m_ThreeButtonsText[2] = GetSVGResource().FindText("Buttons_3.3_Text");
		SetAutoFontSize( m_ThreeButtonsText[0], GetSVGResource().Find("Button01_003") );
		SetAutoFontSize( m_ThreeButtonsText[1], GetSVGResource().Find("Button01_004") );
		SetAutoFontSize( m_ThreeButtonsText[2], GetSVGResource().Find("Button01_005") );
		//
		m_OneButtonsBG[0] = GetSVGResource().FindImage("Button");
		//
		m_TwoButtonsBG[0] = GetSVGResource().FindImage("Button01_001");
		m_TwoButtonsBG[1] = GetSVGResource().FindImage("Button01_002");
		//
		m_ThreeButtonsBG[0] = GetSVGResource().FindImage("Button01_003");
		m_ThreeButtonsBG[1] = GetSVGResource().FindImage("Button01_004");
		m_ThreeButtonsBG[2] = GetSVGResource().FindImage("Button01_005");
		//
		return ret;
	}
	/// <summary>
	/// The text box is fitted to the button bounds shrunk by boundsScale, with a font size between
	/// 1 and 50. For example, a 200 by 80 button gives a 170 by 68 box.
	/// </summary>
	private void SetAutoFontSize( SVGText textBox, SVGEntity button, float boundsScale = 0.85f ){
		Vector2 minAnchor, maxAnchor;
		button.GetBounds( out minAnchor, out maxAnchor );
		//
		Vector2 boundsSize = maxAnchor - minAnchor;
		boundsSize *= boundsScale;
		//
		textBox.SetAutoFontSize( boundsSize, 1f, 50f );
		textBox.Touch();
	}
	public override void EnterPage(){
		base.EnterPage();
		//
		if( s_ForceShown ){
			s_ForceShown = false;
		}
		else if( s_QueuedPopupData.Count > 0 ){
			// Only queued data advances here; a forced popup keeps m_PopupData as ForceShowPopup
			// left it.
			m_PopupData = s_QueuedPopupData.Dequeue();
		}
		//
		UpdatePopup();
	}
	public override bool ExitPage(Jet.Menus.eMenuAction action = Jet.Menus.eMenuAction.eAction_Select) {
		// When the base layer refuses to exit, nothing is re-queued.
		if(!base.ExitPage(action)){
			return false;
		}
		// The menus hold a popup once by its name, so it is queued again for the data still waiting.
		if( s_QueuedPopupData.Count > 0 ){
			MenuRoot.Instance().QueuePopup( typeof( MenuLayerGenericPopup ).Name );
		}
		//
		return true;
	}
	public override void Process(){
		base.Process();
		//
		if(HasFocus() == false){
			return;
		}
		//
		CameraController.GetInstance().SetMenusHasTouch();
		//
		if( m_PopupData.m_UpdateCallback != null ){
			m_PopupData.m_UpdateCallback( m_PopupData );
			//
			UpdatePopup();
		}
		//
		int menuEvent = MenuRoot.Instance().GetMenuVars().MenuEvent;
		if(menuEvent != 0){
			MenuAction eventAction = (MenuAction)menuEvent;
			//
			switch( eventAction ){
			case MenuAction.eExit:
				MenuRoot.Instance().RemovePopup( typeof( MenuLayerGenericPopup ).Name );
				//
				MenuRoot.Instance().GetMenuVars().MenuEvent = 0;
				break;
			case MenuAction.eButtonOne:
				// The callback runs before the popup is removed, so it can queue another popup or
				// act on the data while it is still current.
				FireOptionCallback( 0 );
				//
				MenuRoot.Instance().RemovePopup( typeof( MenuLayerGenericPopup ).Name );
				//
				MenuRoot.Instance().GetMenuVars().MenuEvent = 0;
				break;
			case MenuAction.eButtonTwo:
				FireOptionCallback( 1 );
				//
				MenuRoot.Instance().RemovePopup( typeof( MenuLayerGenericPopup ).Name );
				//
				MenuRoot.Instance().GetMenuVars().MenuEvent = 0;
				break;
			case MenuAction.eButtonThree:
				FireOptionCallback( 2 );
				//
				MenuRoot.Instance().RemovePopup( typeof( MenuLayerGenericPopup ).Name );
				//
				MenuRoot.Instance().GetMenuVars().MenuEvent = 0;
				break;
			}
		}
	}
	/// <summary>
	/// An index past the option count, or a null callback, does nothing.
	/// </summary>
	private void FireOptionCallback( int index ){
		if( m_PopupData.m_OptionCallbacks.Count > index ){
			if( m_PopupData.m_OptionCallbacks[ index ] != null ){
				m_PopupData.m_OptionCallbacks[ index ]( m_PopupData );
			}
		}
	}
	private void UpdatePopup(){
		// Forced closing skips all drawing.
		if( m_PopupData.m_ForceClosed == true ){
			MenuRoot.Instance().RemovePopup( typeof( MenuLayerGenericPopup ).Name );
			return;
		}
		m_creditsGradient.SetVisible( m_PopupData.m_ShowBackgroundGradient );
		//
		m_CurrentLayout = (Layout)m_PopupData.m_OptionLabels.Count;
		//
		m_LayoutOneButtons.SetVisible( ( m_CurrentLayout == Layout.eOneButtons ) );
		m_LayoutTwoButtons.SetVisible( ( m_CurrentLayout == Layout.eTwoButtons ) );
		m_LayoutThreeButtons.SetVisible( ( m_CurrentLayout == Layout.eThreeButtons ) );
		//
		string localiseTitle = Jet.SVG.DictionaryManager.Instance().GetDictionary().GetPhrase( m_PopupData.m_Title );
		string localiseMessage = Jet.SVG.DictionaryManager.Instance().GetDictionary().GetPhrase( m_PopupData.m_Message );
		if( localiseTitle != null ){
			m_Title.SetText( localiseTitle );
		}
		else{
			m_Title.SetText( m_PopupData.m_Title );
		}
		//
		if( localiseMessage != null ){
			m_Message.SetText( localiseMessage );
		}
		else{
			m_Message.SetText( m_PopupData.m_Message );
		}
		//
		m_Message.SetFontSize( m_PopupData.m_MessageFontSize );
		m_Title.SetFontSize( m_PopupData.m_TitleFontSize );
		//
		m_ExitButton.SetVisible( m_PopupData.m_HasDimissButton );
		//
		switch( m_CurrentLayout ){
		case Layout.eZeroButtons:
			break;
		case Layout.eOneButtons:
			m_OneButtonsText[0].SetText( m_PopupData.m_OptionLabels[0] );
			//
			m_OneButtonsBG[0].SetTexture( m_PopupData.m_OptionBackgrounds[0] );
			break;
		case Layout.eTwoButtons:
			m_TwoButtonsText[0].SetText( m_PopupData.m_OptionLabels[0] );
			m_TwoButtonsText[1].SetText( m_PopupData.m_OptionLabels[1] );
			//
			m_TwoButtonsBG[0].SetTexture( m_PopupData.m_OptionBackgrounds[0] );
			m_TwoButtonsBG[1].SetTexture( m_PopupData.m_OptionBackgrounds[1] );
			break;
		case Layout.eThreeButtons:
			m_ThreeButtonsText[0].SetText( m_PopupData.m_OptionLabels[0] );
			m_ThreeButtonsText[1].SetText( m_PopupData.m_OptionLabels[1] );
			m_ThreeButtonsText[2].SetText( m_PopupData.m_OptionLabels[2] );
			//
			m_ThreeButtonsBG[0].SetTexture( m_PopupData.m_OptionBackgrounds[0] );
			m_ThreeButtonsBG[1].SetTexture( m_PopupData.m_OptionBackgrounds[1] );
			m_ThreeButtonsBG[2].SetTexture( m_PopupData.m_OptionBackgrounds[2] );
			break;
		}
	}
	public static void QueuePopup( PopupData data ){
		// More than three options has no layout, which is why counts of 4 or more are asserted
		// against.
		Jet.Debug.Assert ( data.m_OptionLabels.Count < 4, "Too many options added" );
		//
		s_QueuedPopupData.Enqueue( data );
		//
		MenuRoot.Instance().QueuePopup( typeof( MenuLayerGenericPopup ).Name );
	}
	/// <summary>
	/// Replaces the current data at once. s_ForceShown is set only when the popup is not already
	/// shown, so the EnterPage that opens it keeps this data instead of dequeuing.
	/// </summary>
	public static void ForceShowPopup( PopupData data ){
		Jet.Debug.Assert ( data.m_OptionLabels.Count < 4, "Too many options added" );
		//
		m_PopupData = data;
		s_ForceShown = !MenuRoot.Instance().IsPopupShown( typeof( MenuLayerGenericPopup ).Name );
		//
		MenuRoot.Instance().ShowPopup( typeof( MenuLayerGenericPopup ).Name );
	}
};
