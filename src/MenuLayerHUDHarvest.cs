/*
 * Drives the HUD harvest panel, where the player picks how many people to send from a selected
 * harvestable building or, in coloniser mode, picks an expedition size from a selected boat house.
 * Instance binds the SVG elements once, EnterPage reads the world selection, chooses the mode and
 * fills the panel, and Process polls menu events each frame and routes them to the selection or
 * start methods. Starting checks people and resources, then hands the cost to
 * Economy.SpendResources with a callback that allocates people, starts the work and returns to the
 * HUD menu. The selected count, the available people and the current action are shared across
 * these steps.
 */
using UnityEngine;
using System.Collections.Generic;
using Jet;


public class MenuLayerHUDHarvest : MenuLayerSlideOutMenu
{
	/// <summary>
	/// Number of the season's tool that StartHarvest requires the player to own. The tool is only
	/// checked with HasResources and is not added to the bundle that gets spent.
	/// </summary>
	private const int c_RequiredNumberOfTools = 1;

	/// <summary>
	/// True when the selection is a boat house and not a harvestable building. EnterPage sets it,
	/// and the update and selection methods read it to choose between per-slot people counts from
	/// settings and the plain counts 1 to 5.
	/// </summary>
	private bool m_ColoniserMode = false;
	/// <summary>
	/// These two containers are toggled against each other: the coloniser group is shown only in
	/// coloniser mode, and the requirements group only outside it.
	/// </summary>
	private Jet.SVG.SVGEntity m_Colonizer_NULL = null, m_Requires_NULL = null;


	/// <summary>
	/// Event codes read from the shared MenuEvent variable in Process. eOne to eFive must stay
	/// consecutive, because the slot index is found by subtracting eOne; for example, 605 minus 603
	/// gives slot 2.
	/// </summary>
	public enum MenuAction
	{
		eExit = 601,
		eHarvest = 602,
		eOne = 603,
		eTwo = 604,
		eThree = 605,
		eFour = 606,
		eFive = 607,
		eEquip = 608,
		eConsumable = 609
	}

	/// <summary>
	/// Wraps one item card found by naming convention: the root name plus a suffix, such as
	/// Reward_Icon or Reward_Count.
	/// </summary>
	private class HarvestItem
	{
		public Jet.SVG.SVGEntity m_Root;

		public Jet.SVG.SVGText m_Title;
		public Jet.SVG.SVGText m_Quantity;
		public Jet.SVG.SVGImage m_Icon;
		public Jet.SVG.SVGText m_ResourceName;

		public HarvestItem(Jet.SVG.SVGResource svgResource, string rootName)
		{
			m_Root = svgResource.Find(rootName);
			m_Icon = svgResource.FindImage(string.Format("{0}_Icon", rootName));
			m_Title = svgResource.FindText(string.Format("{0}_Title", rootName));
			m_Quantity = svgResource.FindText(string.Format("{0}_Count", rootName));

			m_ResourceName = svgResource.FindText(string.Format("{0}_Name", rootName));
			// Fit mode keeps long resource names inside the card's text box.
			m_ResourceName.SetTextBoxType(Jet.SVG.SVGTextBoxType.SVGTextBox_Fit);
		}

		public void SetVisible(bool visible)
		{
			m_Root.SetVisible(visible);
		}

		/// <summary>
		/// Zero or negative amounts hide the count text instead of showing 0.
		/// </summary>
		public void SetQuantity(int amount)
		{
			if (amount > 0)
			{
				m_Quantity.SetText(amount.ToString());
				m_Quantity.SetVisible(true);
			}
			else
			{
				m_Quantity.SetVisible(false);
			}
		}

		/// <summary>
		/// Sets the text without touching visibility, so a count hidden by the int overload stays
		/// hidden.
		/// </summary>
		public void SetQuantity(string amount)
		{
			m_Quantity.SetText(amount);
		}

		public void SetName(string name)
		{
			// The id is passed as a text tag. GetName returns the text the element shows, and that
			// text is what eConsumable hands to ShowResourceSourcePopup.
			m_ResourceName.SetTextTag(name);
		}

		public string GetName()
		{
			return m_ResourceName.GetText();
		}

		public void SetIcon(string resourceID)
		{
			Economy.Instance().SetResourceIcon(m_Icon, resourceID);
		}
	}

	/// <summary>
	/// One of the five people-count slots. It has a portrait that is dimmed when unavailable and a
	/// button overlay shown while the slot is chosen. The flags mirror the visual state so the
	/// selection code can query it.
	/// </summary>
	private class PersonItem
	{
		public Jet.SVG.SVGEntity m_Root;

		public Jet.SVG.SVGImage m_Image;
		public Jet.SVG.SVGImage m_Button;
		public Jet.SVG.SVGText m_Time;
		public Jet.SVG.SVGText m_Amount;

		private bool m_IsChosen = false;
		private bool m_IsActive = true;

		public PersonItem(Jet.SVG.SVGResource svgResource, string rootName)
		{
			m_Root = svgResource.Find(rootName);
			m_Button = svgResource.FindImage(string.Format("{0}_Button", rootName));
			m_Image = svgResource.FindImage(string.Format("{0}_Image", rootName));
			m_Time = svgResource.FindText(string.Format("{0}_Time", rootName));
			m_Amount = svgResource.FindText(string.Format("{0}_Amount", rootName));
		}

		/// <summary>
		/// Inactive slots are drawn grey at 75 percent opacity. This is only visual: Process checks
		/// availability itself before selecting.
		/// </summary>
		public void SetActive(bool isActive)
		{
			m_IsActive = isActive;
			if (isActive)
			{
				m_Image.SetOpacity(1.0f);
				m_Image.SetColour(Color.white);
			}
			else
			{
				m_Image.SetOpacity(0.75f);
				m_Image.SetColour(Color.grey);
			}
		}

		public bool IsActive()
		{
			return m_IsActive;
		}

		/// <summary>
		/// The chosen flag is what the start methods and callbacks scan for, and the first chosen
		/// slot in list order is the one used.
		/// </summary>
		public void SetChosen(bool isChosen)
		{
			m_IsChosen = isChosen;
			if (isChosen)
				m_Button.SetVisible(true);
			else
				m_Button.SetVisible(false);
		}

		public bool IsChosen()
		{
			return m_IsChosen;
		}
	}

	/// <summary>
	/// One of four cost rows in the coloniser view. Instance assigns its elements directly instead
	/// of looking them up in a constructor.
	/// </summary>
	private class ExpeditionRequirement
	{
		public Jet.SVG.SVGImage m_Icon;
		public Jet.SVG.SVGText m_Name;
		public Jet.SVG.SVGText m_Amount;
		public Jet.SVG.SVGEntity m_Frame;

		public ExpeditionRequirement()
		{
		}

		/// <summary>
		/// Shows the row and writes owned/required for a named resource. The count turns to the
		/// warning colour when owned is below required; for example, owning 3 of a required 5 shows
		/// 3/5 in the warning colour.
		/// </summary>
		public void Set(string resource, int amount)
		{
			m_Amount.SetVisible(true);
			m_Frame.SetVisible(true);
			m_Icon.SetVisible(true);
			m_Name.SetVisible(true);

			int haveAmount = Economy.Instance().GetResourceAmount(resource);
			if (haveAmount >= amount)
				m_Amount.SetFillColour(Color.white);
			else
				m_Amount.SetFillColour(GameConfig.COLOR_WARNING);

			m_Amount.SetText(haveAmount + "/" + amount);

			m_Name.SetTextTag(resource);
			Economy.Instance().SetResourceIcon(m_Icon, resource);
		}

		/// <summary>
		/// Same layout and colour rule as Set, but reads the coin balance and uses Coins as both
		/// the name tag and the icon id.
		/// </summary>
		public void SetCoins(int amount)
		{
			m_Amount.SetVisible(true);
			m_Frame.SetVisible(true);
			m_Icon.SetVisible(true);
			m_Name.SetVisible(true);

			int haveAmount = Economy.Instance().Coins;
			if (haveAmount >= amount)
				m_Amount.SetFillColour(Color.white);
			else
				m_Amount.SetFillColour(GameConfig.COLOR_WARNING);

			m_Amount.SetText(haveAmount + "/" + amount);


			m_Name.SetTextTag("Coins");
			Economy.Instance().SetResourceIcon(m_Icon, "Coins");
		}

		/// <summary>
		/// Same as SetCoins, but reads the premium balance and uses the Premium tag and icon.
		/// </summary>
		public void SetPremium(int amount)
		{
			m_Amount.SetVisible(true);
			m_Frame.SetVisible(true);
			m_Icon.SetVisible(true);
			m_Name.SetVisible(true);

			int haveAmount = Economy.Instance().Premium;
			if (haveAmount >= amount)
				m_Amount.SetFillColour(Color.white);
			else
				m_Amount.SetFillColour(GameConfig.COLOR_WARNING);

			m_Amount.SetText(haveAmount + "/" + amount);

			m_Name.SetTextTag("Premium");
			Economy.Instance().SetResourceIcon(m_Icon, "Premium");
		}
	}

	public delegate void OnCommitHarvest();


	public MenuLayerHUDHarvest()
		: base()
	{
	}

	/// <summary>
	/// Binds every SVG element the page uses. It must run before EnterPage, which uses these fields
	/// without null checks.
	/// </summary>
	public override bool Instance()
	{
		bool isInstanced = base.Instance();

		// The same panel is also stored in m_HarvestButtonImage. The selection methods change
		// opacity through this field and swap textures through the other.
		m_ButtonBG = GetSVGResource().Find("Button01_006") as Jet.SVG.SVGPanel;
		m_ButtonText = GetSVGResource().FindText("Harvest");
		m_Title = GetSVGResource().FindText("VAR:HarvestTitle");

		// Setup harvest items.
		m_Reward = new HarvestItem(GetSVGResource(), "Reward");
		m_Equip = new HarvestItem(GetSVGResource(), "Equip");
		m_Consumable = new HarvestItem(GetSVGResource(), "Consumable");

		// Coloniser
		m_ColoniserMode = false;
		m_Colonizer_NULL = GetSVGResource().Find("Colonizer_NULL");
		m_Requires_NULL = GetSVGResource().Find("Requires_NULL");
		m_Colonizer_NULL.SetVisible(m_ColoniserMode);
		m_Requires_NULL.SetVisible(!m_ColoniserMode);

		// People
		for (int p = 0; p < 5; p++)
		{
			// Slots are named People1 to People5, so list index p maps to SVG slot p+1.
			m_People.Add(new PersonItem(GetSVGResource(), "People" + (p + 1)));
		}

		// Expedition requirements
		for (int i = 1; i <= 4; i++)
		{
			// Rows are named Item01 to Item04. This count of four limits how many expedition costs
			// UpdateItemsColonizer can show.
			ExpeditionRequirement req = new ExpeditionRequirement();

			req.m_Amount = GetSVGResource().FindText("Item0" + i + "_Amount");
			// Fit mode keeps owned/required strings such as 120/500 inside the box.
			req.m_Amount.SetTextBoxType(Jet.SVG.SVGTextBoxType.SVGTextBox_Fit);
			req.m_Name = GetSVGResource().FindText("Item0" + i + "_Name");
			req.m_Icon = GetSVGResource().FindImage("Item0" + i + "_Icon");
			req.m_Frame = GetSVGResource().Find("Item0" + i + "_Frame");
			m_ExpeditionRequirements.Add(req);
		}

		m_ExitButton = GetSVGResource().Find("Exit_Null");
		
		m_Root = GetSVGResource().GetHierarchy().GetRoot();
		
		m_HarvestButtonImage = GetSVGResource().Find("Button01_006") as Jet.SVG.SVGPanel;

		return isInstanced;
	}

	public override void EnterPage()
	{
		if (MenuRoot.Instance().IsIPadAspect())
		{
			// On iPad-aspect screens the window is scaled down before the base class enters the
			// page.
			GetSVGResource().Find("Window_Null").SetScale(0.86f);
		}

		base.EnterPage();

		// The consumable card starts hidden. Later steps show it only when the action needs a
		// consumable or water.
		m_Consumable.SetVisible(false);

		// Without a world the HUD is started and the page stops here, so the GameWorld calls
		// below do not run.
		if (GameWorld.GetInstance() == null)
		{
			MenuRoot.Instance().StartMenu("HUD");
			return;
		}

		// Settings
		for (int i = 0; i < 5; i++)
		{
			// Expedition people counts and durations per slot come from settings keys suffixed 0
			// to 4, matching the five slots.
			m_PeopleRequiredColoniser[i] = SettingsDatabase.Instance().GetIntSetting("COLONISER_PEOPLE_SLOT_" + i);
			m_TimeRequiredColoniser[i] = SettingsDatabase.Instance().GetIntSetting("COlONISER_TIME_SLOT_" + i);
		}

		m_HarvestTarget = GameWorld.GetInstance().GetSelectedBuilding() as HarvestableBuilding;
		m_BoatHouse = GameWorld.GetInstance().GetSelectedBuilding() as BoatHouse;
		
		// Coloniser mode applies only when the selection is a boat house and not a harvestable
		// building.
		if (m_HarvestTarget == null && m_BoatHouse != null)
		{
			m_ColoniserMode = true;
		}
		else
		{
			m_ColoniserMode = false;
		}		

		m_AvailablePeople = GameWorld.GetInstance().GetPeopleManager().GetAvailablePeopleCount();
		if (!m_ColoniserMode)
		{
			// In harvest mode, slot i needs i+1 people, so the count is capped at the slot count;
			// for example, 8 available people become 5. Coloniser mode keeps the full count
			// because its slots compare against required counts from settings.
			if (m_AvailablePeople > m_People.Count)
				m_AvailablePeople = m_People.Count;
		}
		
		m_Colonizer_NULL.SetVisible(m_ColoniserMode);
		m_Requires_NULL.SetVisible(!m_ColoniserMode);

		Jet.Debug.Assert(m_HarvestTarget != null || m_BoatHouse != null, "Can't harvest if no harvestable building is selected");
		// With neither building type selected, the selection is cancelled and the HUD menu is
		// restored instead of showing an empty panel.
		if (m_HarvestTarget == null && m_BoatHouse == null)
		{
			GameWorld.GetInstance().CancelCurrentSelection();
			MenuRoot.Instance().StartMenu("HUD");
			return;
		}

		if (m_ColoniserMode)
		{
			// Coloniser mode works without a harvest action and reads its data from the boat house
			// and settings instead.
			m_HarvestAction = null;

			UpdateItemsColonizer();

			for (int p = 0; p < m_People.Count; p++)
				m_People[p].m_Image.SetTexture("SVG/PNG/1Person.png");
			m_Title.SetTextTag("TradeExpedition");
		}
		else
		{

			// The action is looked up by the id the building currently wants harvested. A missing
			// action cancels the selection, just as a missing building does.
			m_HarvestAction = HarvestDatabase.Instance().GetAction(m_HarvestTarget.GetDesiredHarvestAction());
			Jet.Debug.Assert(m_HarvestAction != null, "Can't harvest if no DesiredHarvestAction is selected");
			if (m_HarvestAction == null)
			{
				GameWorld.GetInstance().CancelCurrentSelection();
				MenuRoot.Instance().StartMenu("HUD");
				return;
			}

			for (int p = 0; p < m_People.Count; p++)
			{
				// Slot 0 uses the single-person image. The other slots use files named by people
				// count, such as 3People.png for slot 2.
				if (p == 0)
				{
					m_People[p].m_Image.SetTexture("SVG/PNG/1Person.png");
				}
				else
				{
					m_People[p].m_Image.SetTexture("SVG/PNG/" + (p + 1) + "People.png");
				}
			}

			// A dictionary phrase keyed by the action id takes priority. Otherwise the title falls
			// back to the tag of the season's resource id.
			string phrase = Jet.SVG.DictionaryManager.GetPhraseFromDefultDictionary(m_HarvestAction.ActionId);
			if (phrase != null)
			{
				m_Title.SetText(phrase);
			}
			else
			{
				m_Title.SetTextTag(m_HarvestAction.GetResourceId(WeatherManager.Instance().GetCurrentSeason()));
			}
			UpdateItems();

			// Raises an event with the building's database id when a harvest panel opens; the
			// coloniser path raises none.
			EventManager.Instance().TriggerEvent("opnhvst",m_HarvestTarget.GetDatabaseID());
		}

		m_Reward.m_Title.SetVisible(false);

		// Each entry starts with nothing selected, which dims the start button and shows a
		// no-people message.
		SetPeopleSelected(0);

		

	}

	/// <summary>
	/// Clears the harvest target only when the base class allows leaving. A false result leaves the
	/// state untouched.
	/// </summary>
	public override bool ExitPage(Jet.Menus.eMenuAction action)
	{
		if (!base.ExitPage(action))
		{
			return false;
		}

		m_HarvestTarget = null;
		return true;
	}

	public override bool Animate()
	{
		bool isAnimating = base.Animate();
		return isAnimating;
	}

	/// <summary>
	/// Runs after Economy has taken the expedition cost. It uses the first chosen slot to find the
	/// people count and duration from settings, allocates that many people to the boat house,
	/// starts the expedition and returns to the HUD.
	/// </summary>
	public void PaidForExpeditionCallback()
	{
		int chosen = -1;
		int peopleRequired = 0;
		for (int h = 0; h < m_People.Count; h++)
		{
			if (m_People[h].IsChosen())
			{
				chosen = h;
				peopleRequired = m_PeopleRequiredColoniser[h];
				break;
			}
		}
		
		List<PeopleManager.Person> persons = GameWorld.GetInstance().GetPeopleManager().AllocatePeople(peopleRequired, m_BoatHouse,
			PeopleManager.Person.BuildingAllocationReason.eHarvesting);

		m_BoatHouse.StartExpedition(persons, m_TimeRequiredColoniser[chosen]);

		GameWorld.GetInstance().CancelCurrentSelection();
		MenuRoot.Instance().StartMenu("HUD");
	}

	/// <summary>
	/// Runs after the harvest bundle has been spent, and slot index h means h+1 people. Allocation
	/// and StartHarvesting are skipped if the target has been cleared, but the selection is still
	/// cancelled and the HUD restored.
	/// </summary>
	public void PaidForHarvestCallback()
	{
		int chosen = -1;
		int peopleRequired = 0;
		for (int h = 0; h < m_People.Count; h++)
		{
			if (m_People[h].IsChosen())
			{
				chosen = h;
				peopleRequired = h + 1;
				break;
			}
		}

		if (m_HarvestTarget != null)
		{
			List<PeopleManager.Person> persons = GameWorld.GetInstance().GetPeopleManager().AllocatePeople(peopleRequired, m_HarvestTarget,
				PeopleManager.Person.BuildingAllocationReason.eHarvesting);

			m_HarvestTarget.StartHarvesting(persons);
		}

		GameWorld.GetInstance().CancelCurrentSelection();
		MenuRoot.Instance().StartMenu("HUD");
	}

	/// <summary>
	/// Checks the chosen slot against available people before charging. If no slot is chosen, or
	/// the slot needs more people than are available, a not-enough-people popup is queued and
	/// nothing is spent.
	/// </summary>
	public void StartExpedition()
	{
		int chosen = -1;
		int peopleRequired = 0;
		for (int h = 0; h < m_People.Count; h++)
		{
			if (m_People[h].IsChosen())
			{
				chosen = h;
				peopleRequired = m_PeopleRequiredColoniser[h];
				break;
			}
		}


		BoatHouse.ExpeditionData data = m_BoatHouse.GetExpeditionData();

		ResourceBundle bundle = new ResourceBundle();

		if (chosen < 0 || peopleRequired > m_AvailablePeople)
		{

			MenuLayerGenericPopup.PopupData popupData = new MenuLayerGenericPopup.PopupData();
			popupData.AddOption("OK", null, "SVG/PNG/Lozenge_Button.png");
			popupData.m_Title = "Harvest_NotEnoughPeople_Title";
			popupData.m_Message = "Harvest_NotEnoughPeople_Msg";
			MenuLayerGenericPopup.QueuePopup(popupData);
		}
		else
		{
			// The cost comes from the boat house's expedition data. People are allocated only
			// through the callback passed here.
			Economy.Instance().SpendResources(data.m_Data.m_Costs, PaidForExpeditionCallback);
		}
	}

	/// <summary>
	/// Checks people, then the season's tool, then the XP level, and stops at the first failure;
	/// only the first two failures show a popup. The bundle that gets spent holds water and the
	/// consumable, not the tool.
	/// </summary>
	public void StartHarvest()
	{
		int chosen = -1;
		int peopleRequired = 0;
		for (int h = 0; h < m_People.Count; h++)
		{
			if (m_People[h].IsChosen())
			{
				chosen = h;
				peopleRequired = h + 1;
				break;
			}
		}

		ResourceBundle bundle = new ResourceBundle();

		if (chosen < 0 || peopleRequired > m_AvailablePeople)
		{
			MenuLayerGenericPopup.PopupData popupData = new MenuLayerGenericPopup.PopupData();
			popupData.AddOption("OK", null, "SVG/PNG/Lozenge_Button.png");
			popupData.m_Title = "Harvest_NotEnoughPeople_Title";
			popupData.m_Message = "Harvest_NotEnoughPeople_Msg";
			MenuLayerGenericPopup.QueuePopup(popupData);

			return;
		}
		else if (!Economy.Instance().HasResources(new ResourceBundle(m_HarvestAction.GetToolId(WeatherManager.Instance().GetCurrentSeason()), c_RequiredNumberOfTools)))
		{
			MenuLayerGenericPopup.PopupData popupData = new MenuLayerGenericPopup.PopupData();
			popupData.AddOption("OK", null, "SVG/PNG/Lozenge_Button.png");
			popupData.m_Title = "Harvest_MissingRequirement_Title";
			popupData.m_Message = "Harvest_MissingRequirement_Msg";
			MenuLayerGenericPopup.QueuePopup(popupData);

			return;
		}
		else
		{
			// Below the action's unlock level, the request returns silently with no popup.
			if (Economy.Instance().XpLevelTruncated < m_HarvestAction.UnlocksAtXpLevel)
			{
				return;
			}

			// Water scales with the people count through GetWaterRequired and is added only when
			// positive.
			int water = m_HarvestAction.GetWaterRequired(peopleRequired);
			if (water > 0)
			{
				bundle.SetResource("Water", water);
			}

			if (m_HarvestAction.ConsumableAmount > 0)
			{
				bundle.SetResource(m_HarvestAction.ConsumableId, m_HarvestAction.ConsumableAmount);
			}

			Economy.Instance().SpendResources(bundle, PaidForHarvestCallback);
		}
	}


	/// <summary>
	/// Runs each frame and returns early while the page lacks focus.
	/// </summary>
	public override void Process()
	{
		base.Process();

		if (!HasFocus())
		{
			return;
		}

		// Polls the live available-people count and reshades the slots whenever it differs from
		// the value stored on entry.
		int availablePeople = GameWorld.GetInstance().GetPeopleManager().GetAvailablePeopleCount();
		if (availablePeople != m_AvailablePeople)
		{
			UpdatePeople();
		}

		// MenuEvent is shared menu state. Each handled case resets it to 0 so the same event is
		// not processed again next frame.
		int events = MenuRoot.Instance().GetMenuVars().MenuEvent;

		if (events != 0)
		{
			var action = events;

			// A non-empty whitelist restricts input: any other action is consumed and dropped. An
			// empty list allows every action.
			if (m_MenuActionWhitelist.Count > 0 && !m_MenuActionWhitelist.Contains((MenuAction)action))
			{
				MenuRoot.Instance().GetMenuVars().MenuEvent = 0;
				return;
			}

			switch((MenuAction)action)
			{
				case MenuAction.eExit:
				{
					MenuRoot.Instance().StartMenu("HUD");
					MenuRoot.Instance().GetMenuVars().MenuEvent = 0;

				}	break;

				case MenuAction.eHarvest:
				{

					// Start is ignored while no people are selected, and the event is cleared
					// either way.
					if (m_ColoniserMode)
					{
						if (m_PeopleSelected > 0)
							StartExpedition();

					}
					else
					{
						if (m_PeopleSelected > 0)
							StartHarvest();

					}
					MenuRoot.Instance().GetMenuVars().MenuEvent = 0;
				}	break;

				case MenuAction.eOne:
				case MenuAction.eTwo:
				case MenuAction.eThree:
				case MenuAction.eFour:
				case MenuAction.eFive:
				{

				// Slot index taken from the event code: 0 for eOne up to 4 for eFive.
				int people = MenuRoot.Instance().GetMenuVars().MenuEvent - (int)MenuAction.eOne;
					if (m_ColoniserMode)
					{
						// In coloniser mode, the slot is chosen only if its required people fit
						// the available count; for example, if slot 2 needs 4 and 3 are available,
						// nothing changes.
						int reqPeople = m_PeopleRequiredColoniser[people];
						if (reqPeople <= m_AvailablePeople)
							SetPeopleSelectedColoniser(reqPeople);

					}
					else
					{
						// In harvest mode, index people needs people+1 persons; with 2 available,
						// eThree (index 2) is ignored.
						if (people < m_AvailablePeople)
							SetPeopleSelected(people + 1);
					}

					// Items are refreshed after any slot press, even when the selection did not
					// change.
					UpdateItems();
					MenuRoot.Instance().GetMenuVars().MenuEvent = 0;
				} break;
				case MenuAction.eEquip:
				{
					// Opens the source popup for the season's tool only when the action names one.
					if(!string.IsNullOrEmpty(m_HarvestAction.GetToolId(WeatherManager.Instance().GetCurrentSeason())))
					{
						TechTree.Instance().ShowResourceSourcePopup(m_HarvestAction.GetToolId(WeatherManager.Instance().GetCurrentSeason()));    
					}
					 
					MenuRoot.Instance().GetMenuVars().MenuEvent = 0;
				}	break;

				case MenuAction.eConsumable:
				{
					// Uses the name shown on the consumable card, which may be water or the
					// action's consumable.
					TechTree.Instance().ShowResourceSourcePopup(m_Consumable.GetName());
					MenuRoot.Instance().GetMenuVars().MenuEvent = 0;
				}	break;
			}
		}
	}

	/// <summary>
	/// Fills the coloniser view: slot times and people counts from settings, then the cost rows
	/// taken from the boat house's expedition data.
	/// </summary>
	private void UpdateItemsColonizer()
	{
		m_ExitButton.SetVisible(true);

		if (m_AvailablePeople > 0)
			m_Reward.SetVisible(true);
		else
			m_Reward.SetVisible(false);

		UpdatePeople();

		for (int i = 0; i < m_People.Count; i++)
		{
			float time = (float)m_TimeRequiredColoniser[i];
			// Durations are shown in a day/hour/minute/second format limited to the two largest
			// units.
			m_People[i].m_Time.SetNumber((int)time, Jet.SVG.SVGTextNumberFormat.SVGTextNumberFormat_dD_hH_mM_sS_Longest2);

			m_People[i].m_Amount.SetText("" + m_PeopleRequiredColoniser[i]);
		}

		BoatHouse.ExpeditionData data = m_BoatHouse.GetExpeditionData();
		int itemIndex = 0;

		// Resource costs fill rows first, in dictionary enumeration order, then coins, then
		// premium. With four rows, three resources plus coins and premium leave premium out. Any
		// rows left over are hidden below.
		var enumerator = data.m_Data.m_Costs.m_Resources.GetEnumerator();
		while (enumerator.MoveNext())
		{
			var current = enumerator.Current;
			if (itemIndex < m_ExpeditionRequirements.Count)
			{
				ExpeditionRequirement r = m_ExpeditionRequirements[itemIndex];
				r.Set(current.Key, current.Value);
				itemIndex++;
			}
		}
			
		int coins = data.m_Data.m_Costs.m_Coins;
		if (coins > 0 && itemIndex < m_ExpeditionRequirements.Count)
		{
			ExpeditionRequirement r = m_ExpeditionRequirements[itemIndex];
			r.SetCoins(coins);
			itemIndex++;
		}
		
		int premium = data.m_Data.m_Costs.m_Premium;
		if (premium > 0 && itemIndex < m_ExpeditionRequirements.Count)
		{
			ExpeditionRequirement r = m_ExpeditionRequirements[itemIndex];
			r.SetPremium(premium);
			itemIndex++;
		}

		while (itemIndex < m_ExpeditionRequirements.Count)
		{
			ExpeditionRequirement r = m_ExpeditionRequirements[itemIndex];
			r.m_Amount.SetVisible(false);
			r.m_Frame.SetVisible(false);
			r.m_Icon.SetVisible(false);
			r.m_Name.SetVisible(false);
			itemIndex++;
		}
	}

	/// <summary>
	/// Harvest-mode refresh of the tool, slot times, consumable and people; it hands off to the
	/// coloniser version in coloniser mode.
	/// </summary>
	private void UpdateItems()
	{
		if (m_ColoniserMode)
		{
			UpdateItemsColonizer();
			return;
		}

		m_ExitButton.SetVisible(true);

		// The reward card is hidden when nobody is available.
		if (m_AvailablePeople > 0)
			m_Reward.SetVisible(true);
		else
			m_Reward.SetVisible(false);

		m_Equip.SetIcon(m_HarvestAction.GetToolId(WeatherManager.Instance().GetCurrentSeason()));
		m_Equip.SetName(m_HarvestAction.GetToolId(WeatherManager.Instance().GetCurrentSeason()));
		// An empty tool id hides the icon, and a zero-length id hides the whole tool card.
		m_Equip.m_Icon.SetVisible(!string.IsNullOrEmpty(m_HarvestAction.GetToolId(WeatherManager.Instance().GetCurrentSeason())));
		m_Equip.m_Quantity.SetVisible(false);
		m_Equip.SetVisible(m_HarvestAction.GetToolId(WeatherManager.Instance().GetCurrentSeason()).Length > 0);

		for (int i = 0; i < m_People.Count; i++)
		{
			// The shown time adds a penalty on top of the base time: for 60 seconds and a ratio of
			// 0.5, the penalty rounds to 30 and the slot shows 90 seconds.
			float actionTime = m_HarvestAction.GetSecondsToComplete(i + 1);
			float harvestTimeModifier = GameWorld.GetInstance().GetSelectedBuilding().GetProductionTimePenaltyRatio();
			int harvestTimeModifierInSeconds = UnityEngine.Mathf.RoundToInt(actionTime * harvestTimeModifier);

			m_People[i].m_Time.SetNumber((int)actionTime + harvestTimeModifierInSeconds, Jet.SVG.SVGTextNumberFormat.SVGTextNumberFormat_dD_hH_mM_sS_Longest2);

			// Harvest slots show the plain counts 1 to 5.
			m_People[i].m_Amount.SetText("" + (i + 1));
		}

		// The consumable card shows owned/required and is coloured OK or warning according to
		// HasResources.
		if (m_HarvestAction.ConsumableAmount > 0)
		{
			m_Consumable.SetVisible(true);

			if (Economy.Instance().HasResources(new ResourceBundle(m_HarvestAction.ConsumableId, m_HarvestAction.ConsumableAmount)))
			{
				m_Consumable.m_Quantity.SetFillColour(GameConfig.COLOR_OK);
			}
			else
			{
				m_Consumable.m_Quantity.SetFillColour(GameConfig.COLOR_WARNING);
			}

			m_Consumable.SetName(m_HarvestAction.ConsumableId);
			m_Consumable.SetIcon(m_HarvestAction.ConsumableId);
			m_Consumable.m_Quantity.SetText(Economy.Instance().GetResourceAmount(m_HarvestAction.ConsumableId) + "/" + m_HarvestAction.ConsumableAmount);
		}

		UpdatePeople();

		//hide exit button!
		if (QuestManager.Instance().IsTutorialHarvestQuestActive())
		{
			m_ExitButton.SetVisible(false);
		}
	}

	/// <summary>
	/// Recomputes each slot's shading. Coloniser slots compare their required count with the
	/// available count, and harvest slots compare by index, so with 3 available, slots 0 to 2 are
	/// active.
	/// </summary>
	private void UpdatePeople()
	{
		for (int i = 0; i < m_People.Count; i++)
		{
			if (m_ColoniserMode)
			{
				m_People[i].SetActive(m_PeopleRequiredColoniser[i] <= m_AvailablePeople);
			}
			else
				m_People[i].SetActive(i < m_AvailablePeople);
		}
	}



	/// <summary>
	/// amount is a required people count, not a slot index. Each slot whose setting equals it is
	/// marked chosen, so two slots with the same setting are both marked, and the start methods
	/// then use the first.
	/// </summary>
	private void SetPeopleSelectedColoniser(int amount)
	{
		m_PeopleSelected = amount;
		for (int j = 0; j < m_People.Count; j++)
		{
			if (m_People[j] != null)
			{
				m_People[j].SetChosen(m_PeopleRequiredColoniser[j] == amount);
			}
		}

		// The start button is half-transparent while nothing is selected.
		if (amount > 0)
		{
			m_ButtonBG.SetOpacity(1.0f);
		}
		else
		{
			m_ButtonBG.SetOpacity(0.5f);
		}
		// In this mode the reward card always shows the trade crate with an empty count.
		m_Reward.SetName("TradeCrate");

		m_Reward.SetIcon("TradeCrate");

		m_Reward.SetQuantity(string.Empty);

		string text = string.Empty;
		// With nothing selected, the button shows a message that depends on available people.
		// Otherwise it shows a send phrase, formatted with the count when more than one person is
		// sent.
		if (amount == 0)
		{
			if (m_AvailablePeople == 0 || m_AvailablePeople < amount)
			{
				text = Jet.SVG.DictionaryManager.Instance().GetDictionary().GetPhrase("NotEnoughAvailablePeople");
			}
			else
			{
				text = Jet.SVG.DictionaryManager.Instance().GetDictionary().GetPhrase("NoPeopleSelected");
			}

			m_HarvestButtonImage.SetTexture("SVG/PNG/Large_Lozenge_Button.png");

		}
		else
		{
			if (amount > 1)
			{
				string textPhrase = Jet.SVG.DictionaryManager.Instance().GetDictionary().GetPhrase("SendXPeople");
				text = string.Format(textPhrase, amount);
			}
			else
			{
				text = Jet.SVG.DictionaryManager.Instance().GetDictionary().GetPhrase("Send1Person");
			}

			m_HarvestButtonImage.SetTexture("SVG/PNG/Large_Lozenge_Button2.png");
		}
		

		m_ButtonText.SetText(text);

		// Hands the new button text and its background panel to the shared refresh helper.
		MenuLayerHUDProgressIndicators.HarvestItem.RefreshBG(m_ButtonText, m_ButtonBG);
	}

	/// <summary>
	/// amount is a people count from 0 to 5, and slot amount-1 is marked chosen; 0 marks none. In
	/// harvest mode without an action, the method does nothing.
	/// </summary>
	private void SetPeopleSelected(int amount)
	{
		if(m_ColoniserMode)
		{
			SetPeopleSelectedColoniser(amount);
			return;
		}
		else
		{
			if(m_HarvestAction == null)
			{
				return; 
			}
		}

		m_PeopleSelected = amount;
		for (int i = 0; i < m_People.Count; i++)
		{
			if (m_People[i] != null)
			{
				m_People[i].SetChosen((i == amount - 1));
			}
		}

		if (amount > 0)
		{
			m_ButtonBG.SetOpacity(1.0f);

			// Water is shown on the consumable card. An action that costs both water and a
			// consumable only logs an error and leaves the card as UpdateItems set it.
			int water = m_HarvestAction.GetWaterRequired(amount);
			if(water > 0)
			{
				if(m_HarvestAction.ConsumableAmount > 0)
				{
					Jet.Debug.LogError("HARVEST ACTION HAS BOTH CONSUMABLE AND WATER COST!!!!");
				}
				else if(water > 0)
				{
					m_Consumable.SetVisible(true);
			
					if (Economy.Instance().HasResources("Water", water))
					{
						m_Consumable.m_Quantity.SetFillColour(GameConfig.COLOR_OK);
					}
					else
					{
						m_Consumable.m_Quantity.SetFillColour(GameConfig.COLOR_WARNING);
					}

					m_Consumable.SetIcon("Water");
					m_Consumable.SetName("Water");
					m_Consumable.m_Quantity.SetText(Economy.Instance().GetResourceAmount("Water") + "/" + water);
				}
				else
				{
					m_Consumable.SetVisible(false);
				}
			}
			else
			{
				// Without water, the card's visibility follows the consumable amount.
				m_Consumable.SetVisible(m_HarvestAction.ConsumableAmount > 0);
			}
		}
		else
		{
			m_ButtonBG.SetOpacity(0.5f);
		}
		
		m_Reward.SetName(m_HarvestAction.GetResourceId(WeatherManager.Instance().GetCurrentSeason()));
	
		string text = string.Empty;
		// A zero selection shows a +0 reward and the plain button texture.
		if (amount == 0)
		{
			if (m_AvailablePeople == 0)
			{
				text = Jet.SVG.DictionaryManager.Instance().GetDictionary().GetPhrase("NoPeopleAvailable");
			}
			else
			{
				text = Jet.SVG.DictionaryManager.Instance().GetDictionary().GetPhrase("NoPeopleSelected");
			}

			m_Reward.SetIcon(m_HarvestAction.GetResourceId(WeatherManager.Instance().GetCurrentSeason()));

			m_Reward.SetQuantity("+" + 0);

			m_HarvestButtonImage.SetTexture("SVG/PNG/Large_Lozenge_Button.png");
		}
		else
		{

			if (amount > 1)
			{
				string textPhrase = text = Jet.SVG.DictionaryManager.Instance().GetDictionary().GetPhrase("SendXPeople");
				text = string.Format(textPhrase, amount);
			}
			else
			{
				text = Jet.SVG.DictionaryManager.Instance().GetDictionary().GetPhrase("Send1Person");
			}

			// The reward for the chosen count is cast to int, so 4.7 shows as +4.
			string amountText = string.Format("+{0}", (int)m_HarvestAction.GetAmountOnComplete(amount));				   
			m_Reward.SetQuantity(amountText);

			m_HarvestButtonImage.SetTexture("SVG/PNG/Large_Lozenge_Button2.png");

			m_Reward.SetIcon(m_HarvestAction.GetResourceId(WeatherManager.Instance().GetCurrentSeason()));

		}

		m_ButtonText.SetText(text);

		MenuLayerHUDProgressIndicators.HarvestItem.RefreshBG(m_ButtonText, m_ButtonBG);
	}

	public int GetPeopleSelected()
	{
		return m_PeopleSelected;
	}

	public HarvestAction GetHarvestAction()
	{
		return m_HarvestAction;
	}

	/// <summary>
	/// Process checks these entries, and they accumulate until ClearMenuActionWhitelist is called.
	/// </summary>
	public void WhitelistMenuAction(MenuAction action)
	{
		m_MenuActionWhitelist.Add(action);
	}

	public void ClearMenuActionWhitelist()
	{
		m_MenuActionWhitelist.Clear();
	}

	public override void Render(float Delta)
	{
		base.Render(Delta);
	}

	/// <summary>
	/// Set by EnterPage from the world selection; a boat house without a harvestable target
	/// switches the page to coloniser mode.
	/// </summary>
	BoatHouse m_BoatHouse = null;

	HarvestableBuilding m_HarvestTarget = null;
	/// <summary>
	/// Null in coloniser mode; set from HarvestDatabase in harvest mode.
	/// </summary>
	HarvestAction m_HarvestAction = null;

	HarvestItem m_Reward = null;

	HarvestItem m_Equip = null;
	HarvestItem m_Consumable = null;

	private List<ExpeditionRequirement> m_ExpeditionRequirements = new List<ExpeditionRequirement>();

	private Jet.SVG.SVGPanel m_ButtonBG = null;
	private Jet.SVG.SVGText m_ButtonText = null;

	private Jet.SVG.SVGText m_Title = null;

	private Jet.SVG.SVGEntity m_ExitButton = null;
	Jet.SVG.SVGPanel m_HarvestButtonImage = null;

	/// <summary>
	/// Indexed by slots 0 to 4 and loaded from settings in EnterPage. The first array holds people
	/// counts and the second holds durations.
	/// </summary>
	private int[] m_PeopleRequiredColoniser = new int[5];
	private int[] m_TimeRequiredColoniser = new int[5];

	Jet.SVG.SVGEntity m_Root = null;

	// People data
	private int m_AvailablePeople = 0;
	/// <summary>
	/// Selected people count written by the selection methods. Process starts work only when it is
	/// above zero, and the count sits next to the available count captured on entry.
	/// </summary>
	private int m_PeopleSelected = 0;
	private List<PersonItem> m_People = new List<PersonItem>();

	/// <summary>
	/// Empty means every action is allowed.
	/// </summary>
	private List<MenuAction> m_MenuActionWhitelist = new List<MenuAction>();
}
