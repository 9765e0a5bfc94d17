/*
 * Exercises the UI engine directly: views are loaded from an .svg and a .uit, text and numbers are
 * set and measured, an animation built from inline XML is stepped frame by frame, and taps and
 * menu events are driven through the menu root. Most tests share the game that GameRunner has
 * already started. The tap test starts afresh on a new data folder and hands the HUD back in its
 * finally block. The popup test leaves MenuEvent at 0 and waits until neither popup layer is still
 * showing, so a later test meets an idle menu root.
 */
using System.Xml;
using Jet.Menus;
using Jet.SVG;
using UnityEngine;
using Xunit;

namespace GameTests
{
	/// <summary>
	/// The Jet UI engine: views from .svg and .uit, phrase and number text, animation, taps on
	/// options, popups.
	/// </summary>
	public class UiTests
	{
		[Fact]
		public void ViewsLoadFromSvgAndUit()
		{
			GameRunner.EnsureStarted();
			SVGResource svg = new SVGResource();
			svg.Load("UiTest.svg");
			Assert.False(svg.IsUIT());
			Assert.IsType<SVGGroup>(svg.Find("Panel"));
			Assert.Equal("Store", svg.FindText("Title").GetText());
			// A text element is not a hit box, so looking it up as one gives null.
			Assert.Null(svg.FindHitBox("Title"));
			// The hit box lies in its group, which sits at (100, 50).
			svg.FindHitBox("HitBox_Panel").GetBounds(out Vector2 tl, out Vector2 br);
			Assert.Equal(new Vector2(100, 50), tl);
			Assert.Equal(new Vector2(300, 130), br);

			SVGResource uit = new SVGResource();
			uit.Load("HUD.uit");
			Assert.True(uit.IsUIT());
			Assert.NotNull(uit.Find("TaskMenuButton"));
			Assert.Equal("EditMode", uit.FindText("EditMode").GetText());
			// The button exists but is not a text, so the typed lookup gives null.
			Assert.Null(uit.FindText("TaskMenuButton"));
			Assert.NotNull(uit.GetAnimationResource().FindSequence("NotificationAlert_In"));
		}

		/// <summary>
		/// Width is taken from the rendered bounds, so a text can be compared by what it draws and
		/// not by the string it was given.
		/// </summary>
		static float Width(SVGText text)
		{
			text.GetBounds(out Vector2 tl, out Vector2 br);
			return br.x - tl.x;
		}

		[Fact]
		public void TextShowsTheEnglishPhraseAndFormatsNumbers()
		{
			GameRunner.EnsureStarted();
			SVGText tagged = new SVGText();
			tagged.SetTextTag("Store");
			SVGText phrase = new SVGText();
			phrase.SetText("Storehouse");
			SVGText tag = new SVGText();
			tag.SetText("Store");
			// A tag shows its English phrase: tagging with Store draws Storehouse, so it matches
			// that phrase's width and not the bare word's.
			Assert.Equal(Width(phrase), Width(tagged));
			Assert.NotEqual(Width(tag), Width(tagged));

			// One text is reused and each SetNumber replaces its string. For Longest2, 100000 s is
			// 1d plus 13600 s, which is 3h 46m 40s; only the two largest units show, so the result
			// is 1d 3h. An exact 3600 drops the zero minutes, and 44.2 s shows as 45s. For 3725 s,
			// which is 1h 2m 5s, minutes and seconds are padded to two digits.
			SVGText number = new SVGText();
			(float, SVGTextNumberFormat, string)[] cases =
			{
				(12.5f, SVGTextNumberFormat.SVGTextNumberFormat_General, "12.5"),
				(100000f, SVGTextNumberFormat.SVGTextNumberFormat_dD_hH_mM_sS_Longest2, "1d 3h"),
				(3600f, SVGTextNumberFormat.SVGTextNumberFormat_dD_hH_mM_sS_Longest2, "1h"),
				(44.2f, SVGTextNumberFormat.SVGTextNumberFormat_dD_hH_mM_sS_Longest2, "45s"),
				(3725f, SVGTextNumberFormat.SVGTextNumberFormat_hHH_mMM_sSS, "1:02:05"),
				(3725f, SVGTextNumberFormat.SVGTextNumberFormat_hHmMsS, "1h 2m 5s"),
				(125f, SVGTextNumberFormat.SVGTextNumberFormat_hHmMsS, "2m 5s"),
				(5f, SVGTextNumberFormat.SVGTextNumberFormat_hHmMsS, "5s"),
			};
			foreach (var (value, format, expected) in cases)
			{
				number.SetNumber(value, format);
				Assert.Equal(expected, number.GetText());
			}
		}

		[Fact]
		public void AnimationMovesAnElementOverItsFrames()
		{
			GameRunner.EnsureStarted();
			SVGResource view = new SVGResource();
			view.Load("HUD.uit");
			SVGEntity button = view.Find("TaskMenuButton");
			XmlDocument doc = new XmlDocument();
			// At 30 fps the button goes from (900, 600) to (800, 600) by frame 10, then to (800,
			// 700) by frame 30. The element name binds to the view's TaskMenuButton because the
			// XML is parsed against that view's hierarchy.
			doc.LoadXml("<uit><animations fps=\"30\"><anim name=\"Slide\" length=\"30\"><e name=\"TaskMenuButton\">"
				+ "<k t=\"0\" dx=\"900\" dy=\"600\"/><k t=\"10\" dx=\"800\" dy=\"600\"/><k t=\"30\" dx=\"800\" dy=\"700\"/></e></anim></animations></uit>");
			SVGAnimationResource animations = new SVGAnimationResource();
			animations.ParseUIT(doc.DocumentElement, view.GetHierarchy());

			SVGAnimationPlayer player = new SVGAnimationPlayer();
			player.SetAnimationResource(animations);
			player.BindToHierarchy(view.GetHierarchy());
			Assert.True(player.PlaySequence("Slide"));
			// Positions change on the entity only after UpdateHierarchy, so it runs after each
			// batch of frames.
			void Frames(int count)
			{
				for (int i = 0; i < count; i++)
				{
					player.Animate(1f / 30f);
				}
				player.UpdateHierarchy();
			}

			// Frame 5 is halfway through the first key pair, so x is 850. At frame 20, halfway
			// from frame 10 to 30, y is 650. After 40 frames the 30-frame sequence has ended,
			// holding y at 700.
			Frames(5);
			Assert.Equal(850f, button.GetPosition().x, 1);
			Assert.Equal(600f, button.GetPosition().y, 1);
			Frames(15);
			Assert.Equal(800f, button.GetPosition().x, 1);
			Assert.Equal(650f, button.GetPosition().y, 1);
			Assert.False(player.IsComplete());
			Frames(20);
			Assert.Equal(700f, button.GetPosition().y, 1);
			Assert.True(player.IsComplete());
		}

		[Fact]
		public void TapInsideAnOptionRaisesItsEventAndOutsideDoesNot()
		{
			// A fresh start, so the first start's tutorial is at a known step: it opens the language
			// menu once the load screen has gone, and then waits; the test takes the HUD back.
			GameRunner.NewDataFolder();
			GameRunner.Start();
			MenuRoot root = MenuRoot.Instance();
			Assert.True(GameRunner.StepUntilPage("LanguageSelect", 300));
			root.StartMenu("HUD");
			MenuLayer hud = root.GetMenuLayer("MenuLayerHUD");
			SVGEntity button = hud.GetSVGResource().Find("CoinStoreButton");
			Assert.True(GameRunner.StepUntil(() => hud.HasFocus() && button.IsVisible(), 300));
			button.GetBounds(out Vector2 tl, out Vector2 br);
			// These points come out as fractions of the screen, which is why the taps scale them
			// by Screen.width and Screen.height. The outside point is 10 units left of the button,
			// at its vertical centre.
			Vector3 inside = hud.SVGSpaceToScreenSpace((tl + br) * 0.5f);
			Vector3 outside = hud.SVGSpaceToScreenSpace(new Vector2(tl.x - 10f, (tl.y + br.y) * 0.5f));
			try
			{
				GameRunner.Tap(outside.x * Screen.width, outside.y * Screen.height);
				Assert.Equal(0, root.GetMenuVars().MenuEvent);
				Assert.False(root.IsChangingMenu());

				// The HUD takes the coin store event in the frame the option raises it.
				GameRunner.Tap(inside.x * Screen.width, inside.y * Screen.height);
				Assert.Equal("CoinStore", root.IsChangingMenu() ? root.GetNextMenuName() : root.GetCurrentMenuName());
				Assert.Equal(0, root.GetMenuVars().MenuEvent);
			}
			finally
			{
				// The HUD is restored even when an assert fails, so later tests find it.
				root.StartMenu("HUD");
				GameRunner.StepUntilPage("HUD", 300);
			}
		}

		[Fact]
		public void PopupsShowQueueAndGoInTurn()
		{
			GameRunner.EnsureStarted();
			MenuRoot root = MenuRoot.Instance();
			// Nothing takes input while the load screen is up.
			Assert.True(GameRunner.StepUntil(() => root.IsVisible() && !root.IsPopupShown() && !root.IsPopupQueued(), 300));
			MenuLayerGenericPopup.PopupData data = new MenuLayerGenericPopup.PopupData();
			data.m_Title = "Store";
			data.AddOption("OK");
			MenuLayerGenericPopup.QueuePopup(data);
			root.QueuePopup("MenuLayerSeasonChangedPopup");
			// The first popup shows at once because none is up; the second waits in the queue.
			Assert.True(root.IsPopupShown("MenuLayerGenericPopup"));
			Assert.False(root.IsPopupShown("MenuLayerSeasonChangedPopup"));
			Assert.True(root.IsPopupQueued());

			// The generic popup's first button closes it; the queued popup then shows. A popup still
			// playing out (as one another test removed may be) must not take the event.
			root.GetMenuVars().MenuEvent = 10001;
			GameRunner.Step(1);
			Assert.False(root.IsPopupShown("MenuLayerGenericPopup"));
			Assert.True(root.IsPopupShown("MenuLayerSeasonChangedPopup"));
			Assert.False(root.IsPopupQueued());

			// Two generic popups queued behind it show in turn, each with its own text and option.
			string chosen = null;
			foreach (string title in new[] { "First", "Second" })
			{
				MenuLayerGenericPopup.PopupData queued = new MenuLayerGenericPopup.PopupData();
				queued.m_Title = title;
				// The option's callback gets the popup's data, so the recorded title shows which
				// popup was closed.
				queued.AddOption("OK", popup => chosen = popup.m_Title);
				MenuLayerGenericPopup.QueuePopup(queued);
			}
			root.GetMenuVars().MenuEvent = 10000;
			GameRunner.Step(1);
			foreach (string title in new[] { "First", "Second" })
			{
				Assert.True(root.IsPopupShown("MenuLayerGenericPopup"));
				Assert.Equal(title, root.GetMenuLayer("MenuLayerGenericPopup").GetSVGResource().FindText("Var:Title").GetText());
				root.GetMenuVars().MenuEvent = 10001;
				GameRunner.Step(1);
				Assert.Equal(title, chosen);
			}
			Assert.False(root.IsPopupShown());
			// A popup may still be playing out after IsPopupShown turns false, so the test waits
			// until both layers are no longer shown.
			Assert.True(GameRunner.StepUntil(() => !root.GetMenuLayer("MenuLayerGenericPopup").IsShown() && !root.GetMenuLayer("MenuLayerSeasonChangedPopup").IsShown(), 120));
			Assert.Equal(0, root.GetMenuVars().MenuEvent);
		}
	}
}
