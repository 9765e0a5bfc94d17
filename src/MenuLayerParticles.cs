/*
 * Plays the reward fly-in effect: an awarded coin or premium amount is split into icons that wait,
 * accelerate towards the HUD counter and credit the Economy only when each one arrives. AwardCoins
 * and AwardPremium queue the icons and add a floating "+amount" text. Process moves the queue on
 * each frame, triggers an arrival particle effect and fades the texts. Icons and texts come from
 * per-type pools and go back to them when done. Finished particle systems are detached and
 * destroyed. GetInstance returns the layer that last ran Instance.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Jet;
using Jet.SVG;
using Jet.Menus;


public class MenuLayerParticles : MenuLayer
{
	//-----------------------------------------------------------------------------------------
	// Data:
	//-----------------------------------------------------------------------------------------

	private static MenuLayerParticles s_Instance = null;

	/// <summary>
	/// Pools of hidden icons and texts that can be reused. An item is returned when its animation
	/// ends and is taken from the front by GetCoin, GetPremium or GetText before a new one is
	/// created.
	/// </summary>
	List<SVGImage> m_CoinsPool = new List<SVGImage>();
	List<SVGImage> m_PremiumPool = new List<SVGImage>();
	List<SVGText> m_SVGTextPool = new List<SVGText>();
	/// <summary>
	/// Size of every reward icon. GetCoin and GetPremium also set the anchor to minus half this
	/// size, so an icon is centred on the position it is given.
	/// </summary>
	Vector2 m_CoinSize= new Vector2(85.0f, 85.0f);

	/// <summary>
	/// Rewards that are still animating and have not yet been added to the Economy. GetPendingCoins
	/// and GetPendingPremium sum this list.
	/// </summary>
	List<PendingReward> m_PendingRewards = new List<PendingReward>();

	/// <summary>
	/// Particle systems started by TriggerParticleSystem. Process destroys them once they have no
	/// live particles.
	/// </summary>
	List<SVGParticleSystem> m_ActiveParticleSystems = new List<SVGParticleSystem>();

	class PendingReward
	{
		/// <summary>
		/// AwardCoins sets only m_Coins and AwardPremium sets only m_Premium, so each entry carries
		/// one currency.
		/// </summary>
		public int m_Coins;
		public int m_Premium;
		public SVGImage m_Image;
		/// <summary>
		/// Seconds left before the icon is shown and starts moving. Entries queued together get
		/// increasing delays so they leave one after another.
		/// </summary>
		public float m_Delay;
		/// <summary>
		/// Current speed in units per second. Process adds 1500 per second and clamps the result to
		/// the range 0 to 7000.
		/// </summary>
		public float m_Speed;
		/// <summary>
		/// Position of the icon this frame. It starts at a random point around the spawn position
		/// and steps towards the HUD icon.
		/// </summary>
		public Vector2 m_CurrentPos = new Vector2();
	}
	//-----------------------------------------------------------------------------------------
	// Methods:
	//-----------------------------------------------------------------------------------------
	public MenuLayerParticles()
	{
	}

	//-----------------------------------------------------------------------------------------
	// 
	//-----------------------------------------------------------------------------------------
	public static MenuLayerParticles GetInstance()
	{
		// Returns null until Instance has run on a MenuLayerParticles.
		return s_Instance;
	}

	//-----------------------------------------------------------------------------------------
	// 
	//-----------------------------------------------------------------------------------------
	public override bool Instance()
	{
		bool bRes = base.Instance();
		// Stores this layer as the static instance only after the base setup has run.
		s_Instance = this;
		return bRes;
	}

	//-----------------------------------------------------------------------------------------
	// 
	//-----------------------------------------------------------------------------------------
	public override void EnterPage()
	{
		base.EnterPage();
	}

	//-----------------------------------------------------------------------------------------
	// 
	//-----------------------------------------------------------------------------------------
	public override bool ExitPage(eMenuAction action = eMenuAction.eAction_Select)
	{
		if (!base.ExitPage(action))
		{
			return false;
		}
		return true;
	}

	//-----------------------------------------------------------------------------------------
	// 
	//-----------------------------------------------------------------------------------------
	public override void Process()
	{
		base.Process();

		// pop up is in front of this!!
		if (MenuRoot.Instance().IsPopupShown())
		{
			// While a popup is shown, none of the updates below run. Delays stop counting down,
			// icons freeze, rewards are not credited and texts stop fading.
			return;
		}



		float distPerSec = 1500.0f;
		// Speed gain for this frame. At 60 fps, deltaTime is about 0.0167, so speed rises by about
		// 25 per frame and reaches the 7000 cap after about 4.7 seconds.
		float dist = distPerSec * Time.deltaTime;
		// The loop runs backwards so that RemoveAt on an arrived entry does not skip the next one.
		for (int p=m_PendingRewards.Count-1; p>=0; --p)
		{
			var pendingReward = m_PendingRewards[p];

			// Speed builds up even while the entry is still in its delay. An icon that waited 0.2
			// s therefore starts at about 300 units per second instead of 0.
			pendingReward.m_Speed += dist;
			pendingReward.m_Speed = Mathf.Clamp(pendingReward.m_Speed, 0.0f, 7000.0f);
			
			float frameDist = pendingReward.m_Speed * Time.deltaTime;

			// While the delay is running, the icon stays hidden and does not move. The delay may
			// go slightly negative on its last frame, which only ends the wait.
			if (pendingReward.m_Delay > 0.0f)
			{
				pendingReward.m_Delay -= Time.deltaTime;
				pendingReward.m_Image.SetVisible(false);
				continue;
			}

			pendingReward.m_Image.SetVisible(true);
			Vector2 targetWorldPos = new Vector2();
			// The target is chosen by whether the entry carries coins, otherwise the premium icon.
			// The HUD positions are read every frame, so a moving HUD icon is still followed.
			if (pendingReward.m_Coins > 0)
			{
				targetWorldPos = MenuLayerHUD.s_CoinIconPos;
			} else {
				targetWorldPos = MenuLayerHUD.s_PremiumIconPos;
			}
			Vector2 sep = targetWorldPos - pendingReward.m_CurrentPos;
			// The icon counts as arrived when it is closer than this frame's step. This stops it
			// from passing the target and moving back and forth around it.
			if (sep.magnitude < frameDist)
			{
				// arrived!

				if (pendingReward.m_Coins > 0)
				{
					// return to pool
					pendingReward.m_Image.SetVisible(false);
					// The arrived icon is hidden and returned to its pool for the next award.
					m_CoinsPool.Add(pendingReward.m_Image);
				} else if (pendingReward.m_Premium > 0)
				{
					// return to pool
					pendingReward.m_Image.SetVisible(false);
					m_PremiumPool.Add(pendingReward.m_Image);
				}
				// The currency is credited only at arrival, so Economy totals lag behind during
				// the animation.
				Singleton<Economy>.Instance().Coins += pendingReward.m_Coins;
				Singleton<Economy>.Instance().Premium += pendingReward.m_Premium;

				// The entry is removed after crediting, so GetPendingCoins and GetPendingPremium
				// no longer count it.
				m_PendingRewards.RemoveAt(p);

				AudioManager.Instance().PlaySFX("SFX_StorePop");

				// The arrival burst plays at the HUD icon position, not at the icon's last step.
				TriggerParticleSystem("2DVFX/CoinFly_Arrive", targetWorldPos);

			} else
			{
				// step
				pendingReward.m_CurrentPos +=  sep.normalized * frameDist;
				// The icon has moved one frame step along the normalised direction to the target.
				pendingReward.m_Image.SetPosition(pendingReward.m_CurrentPos);
			}
		}

		// remove complete particle systems
		for (int i=m_ActiveParticleSystems.Count-1; i>=0; --i)
		{
			// A system is detached from its parent and destroyed once all of its particles are
			// gone. A one-shot burst is therefore cleaned up without anyone having to track it.
			if (!m_ActiveParticleSystems[i].HasActiveParticles())
			{
				m_ActiveParticleSystems[i].Parent().RemoveChild(m_ActiveParticleSystems[i]);
				m_ActiveParticleSystems[i].Destroy();
				m_ActiveParticleSystems.RemoveAt(i);
			}
		}

		// fade out floating texts
		for (int p=m_FloatingTexts.Count-1; p>=0; --p)
		{
			var floatingText = m_FloatingTexts[p];
			// The text stays hidden until its delay reaches zero, which matches the hidden start
			// that AddText sets for a positive delay.
			floatingText.m_text.SetVisible(floatingText.m_Delay <= 0.0f);
			if (floatingText.m_Delay > 0.0f)
			{
				floatingText.m_Delay -= Time.deltaTime;
				if (floatingText.m_Delay < 0.0f)
				{
					// The delay is clamped so that the next frame's check sees exactly zero and
					// the text becomes visible.
					floatingText.m_Delay = 0.0f;
				}

				continue;
			}

			float alpha = floatingText.m_text.GetOpacity();
			// Opacity drops by 0.5 per second, so a text that starts at 1.0 fades out in about 2
			// seconds.
			alpha -= (Time.deltaTime * 0.5f);
			if (alpha > 0.0f)
			{
				floatingText.m_text.SetOpacity(alpha);
			}
			else
			{
				floatingText.m_text.SetVisible(false);
				// A fully faded text is hidden and pooled. AddText resets its opacity to 1 when
				// the text is reused.
				m_SVGTextPool.Add(floatingText.m_text);
				m_FloatingTexts.RemoveAt(p);
			}
		}

	}

	//-----------------------------------------------------------------------------------------
	// 
	//-----------------------------------------------------------------------------------------
	public int GetPendingCoins()
	{
		// Total coins still in flight and not yet added to the Economy. Adding this to the Economy
		// balance gives the amount the player will end up with.
		int coins = 0;
		foreach(var pendingReward in m_PendingRewards)
		{
			coins += pendingReward.m_Coins;
		}
		return coins;
	}

	//-----------------------------------------------------------------------------------------
	// 
	//-----------------------------------------------------------------------------------------
	public int GetPendingPremium()
	{
		int gems = 0;
		foreach(var pendingReward in m_PendingRewards)
		{
			gems += pendingReward.m_Premium;
		}
		return gems;
	}

	//-----------------------------------------------------------------------------------------
	// 
	//-----------------------------------------------------------------------------------------
	public void AwardPremium(int amount, Vector2 worldPositionAnimateFrom, float spawnRadius = 75.0f)
	{
		// The number of premium units per icon grows with the award: 10 up to 100, 20 above 100,
		// 50 above 1000. For example, 250 gives 12 icons of 20 and one of 10, so 13 icons with
		// delays from 0 to 0.6 s. An amount of zero or less queues no icons but still shows its
		// text.
		int maxPerRewardImage = 10;
		if (amount > 100)
		{
			maxPerRewardImage = 20;
		}

		if (amount > 1000)
		{
			maxPerRewardImage = 50;
		}

		int amountToAward = amount;
		float delay = 0.0f;

		// The floating text shows the full amount once, at the spawn point, whatever number of
		// icons carries it.
		AddText(worldPositionAnimateFrom, "+" + amount.ToString(), 0.1f);

		while (amountToAward > 0)
		{
			int amt = maxPerRewardImage;
			if (amt > amountToAward)
			{
				// The last icon takes only the remainder, so the icon amounts add up exactly to
				// the awarded amount.
				amt = amountToAward;
			}
			amountToAward -= amt;

			PendingReward pendingReward = new PendingReward();
			pendingReward.m_Premium = amt;
			pendingReward.m_Image = GetPremium();
			pendingReward.m_Image.SetVisible(false);
			// The spawn position is a random point inside a square extending spawnRadius from the
			// origin on each axis.
			pendingReward.m_CurrentPos = worldPositionAnimateFrom + new Vector2(UnityEngine.Random.Range(-spawnRadius, spawnRadius), UnityEngine.Random.Range(-spawnRadius, spawnRadius));
			pendingReward.m_Image.SetPosition(pendingReward.m_CurrentPos);

			pendingReward.m_Delay = delay;
			m_PendingRewards.Add(pendingReward);

			// Each further premium icon leaves 0.05 s after the one before it.
			delay += 0.05f;

		}
	}

	//-----------------------------------------------------------------------------------------
	// 
	//-----------------------------------------------------------------------------------------
	public void AwardCoins(int amount, Vector2 worldPositionAnimateFrom, float spawnRadius = 75.0f)
	{
		// The number of coins per icon is 25 up to 500, 75 above 500 and 250 above 3000. For
		// example, 1000 gives 13 icons of 75 plus one of 25, so 14 icons. With the 0.04 s stagger,
		// the last one starts moving after 0.52 s.
		int maxPerRewardImage = 25;
		if (amount > 500)
		{
			maxPerRewardImage = 75;
		}

		if (amount > 3000)
		{
			maxPerRewardImage = 250;
		}

		int amountToAward = amount;
		float delay = 0.0f;

		AddText(worldPositionAnimateFrom, "+" + amount.ToString(), 0.1f);

		while (amountToAward > 0)
		{
			int amt = maxPerRewardImage;
			if (amt > amountToAward)
			{
				amt = amountToAward;
			}
			amountToAward -= amt;

			PendingReward pendingReward = new PendingReward();
			pendingReward.m_Coins = amt;
			pendingReward.m_Image = GetCoin();
			pendingReward.m_Image.SetVisible(false);
			pendingReward.m_CurrentPos = worldPositionAnimateFrom + new Vector2(UnityEngine.Random.Range(-spawnRadius, spawnRadius), UnityEngine.Random.Range(-spawnRadius, spawnRadius));
			pendingReward.m_Image.SetPosition(pendingReward.m_CurrentPos);

			pendingReward.m_Delay = delay;
			m_PendingRewards.Add(pendingReward);

			delay += 0.04f;

		}
	}

	//-----------------------------------------------------------------------------------------
	// 
	//-----------------------------------------------------------------------------------------
	SVGImage GetPremium()
	{
		// Reuses the oldest pooled premium icon. Only when the pool is empty is a new one created
		// and attached to this layer's root, where it stays for later reuse.
		if (m_PremiumPool.Count > 0)
		{
			var im = m_PremiumPool[0];
			m_PremiumPool.RemoveAt(0);
			return im;
		}		

		SVGImage newImage = new SVGImage();
		newImage.SetTexture("SVG/PNG/HUDResourceIcons/HUDResourceIcon_Premium.png");
		newImage.SetSize(m_CoinSize);
		newImage.SetAnchor(-m_CoinSize*0.5f);
		newImage.SetScale(1.0f);
		GetSVGResource().GetHierarchy().GetRoot().AddChild(newImage);

		return newImage;
	}

	//-----------------------------------------------------------------------------------------
	// 
	//-----------------------------------------------------------------------------------------
	SVGImage GetCoin()
	{
		// Same pooling as GetPremium, but for the coin icon and the coin pool.
		if (m_CoinsPool.Count > 0)
		{
			var im = m_CoinsPool[0];
			m_CoinsPool.RemoveAt(0);
			return im;
		}
		SVGImage newImage = new SVGImage();
		newImage.SetTexture("SVG/PNG/HUDResourceIcons/HUDResourceIcon_Coins.png");
		newImage.SetSize(m_CoinSize);
		newImage.SetAnchor(-m_CoinSize*0.5f);
		newImage.SetScale(1.0f);
		GetSVGResource().GetHierarchy().GetRoot().AddChild(newImage);
		return newImage;
	}

	//-----------------------------------------------------------------------------------------
	// 
	//-----------------------------------------------------------------------------------------
	class FloatingText
	{
		public SVGText m_text;
		public float m_Delay;
	}

	/// <summary>
	/// Texts that are waiting or fading. Process advances them and returns them to m_SVGTextPool.
	/// </summary>
	List<FloatingText> m_FloatingTexts = new List<FloatingText>();

	//-----------------------------------------------------------------------------------------
	// 
	//-----------------------------------------------------------------------------------------
	public void AddText(Vector2 pos, string text, float delay = 0.1f)
	{
		var svgText = GetText();
		// The text is drawn 100 units above the given position along y.
		svgText.SetPos(pos + new Vector2(0.0f, 100.0f));
		svgText.SetText(text);
		// A text with a positive delay starts hidden. Process shows it once the delay has counted
		// down.
		svgText.SetVisible(delay <= 0.0f);
		svgText.SetOpacity(1.0f);

		FloatingText floatingText = new FloatingText();
		floatingText.m_Delay = delay;
		floatingText.m_text = svgText;
		m_FloatingTexts.Add(floatingText);
	}

	//-----------------------------------------------------------------------------------------
	// 
	//-----------------------------------------------------------------------------------------
	SVGText GetText()
	{
		// Reuses a pooled text if one exists. Otherwise it creates a centred 1000 by 1000 text box
		// and attaches it to the layer root.
		if (m_SVGTextPool.Count > 0)
		{
			var txt = m_SVGTextPool[0];
			m_SVGTextPool.RemoveAt(0);
			return txt;
		}

		SVGText newText = new SVGText();

		Vector2 textBoxSize = new Vector2(1000.0f, 1000.0f);

		newText.SetTextBoxSize(textBoxSize);
		newText.SetAlignment(SVGTextAlignmentHorz.SVGTextAlignmentHorz_Centre);
		newText.SetAlignment(SVGTextAlignmentVert.SVGTextAlignmentVert_Middle);
		newText.SetFont("YZHeader");
		newText.SetFontSize(100.0f);
		newText.SetScale(1.0f);
		GetSVGResource().GetHierarchy().GetRoot().AddChild(newText);

		return newText;
	}

	//-----------------------------------------------------------------------------------------
	// 
	//-----------------------------------------------------------------------------------------
	public void TriggerParticleSystem(string effect, Vector2 pos)
	{
		// Each call creates a new particle system on the layer root. It is added to
		// m_ActiveParticleSystems so that Process destroys it after it finishes.
		SVGParticleSystem ps = new SVGParticleSystem();
		GetSVGResource().GetHierarchy().GetRoot().AddChild(ps);
		ps.SetPosition(pos);
		ps.LoadSystem(effect);
		ps.Trigger();

		m_ActiveParticleSystems.Add(ps);
	}


}
