/*
 * Runs the egg-hunt reward track. Eggs found during a round are held in static lists until
 * AwardEggs saves each egg's level and grid position in PlayerPrefs, adds the round's value to the
 * egg balance and sends one analytics event per egg. When the reward panel is enabled, it loads
 * the reward list through RemoteOTA. It then sets each button's animation from the saved index of
 * the next reward to claim. ClaimReward spends eggs on that reward, grants it and moves the saved
 * index on, so the following button becomes active.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class EasterHunt : MonoSingleton<EasterHunt>
{
	//efficient cache of rewards
	static public List<Item> RewardsLookup { get; private set; }
	static public int CurrentRoundCollectedValue { get; set; }
	static public List<CustomUtils.GridPos> CurrentRoundCollectedPositions { get; set; }
	static public List<Dictionary<string, object>> CurrentRoundCollectedAnalytics { get; set; }
	
	/// <summary>
	/// Kept in PlayerPrefs so progress survives restarts; it starts at 0 and only rises, by one per
	/// successful claim.
	/// </summary>
	public static int S_NextEasterRewardToClaim
	{
		get { return PlayerPrefs.GetInt("S_NextEasterRewardToClaim", 0); }
		set { PlayerPrefs.SetInt("S_NextEasterRewardToClaim", value); }
	}

	public TextAsset rewardsList;

	public RewardButton[] buttons;
	public float claimClosePopupDelay;

	bool initialised = false;

	void OnEnable () 
	{
		Refresh();
	}

	void Refresh()
	{
		StartCoroutine(RefreshCr());
	}

	IEnumerator RefreshCr()
	{
		RewardsLookup = RemoteOTA.Inst.GetRewards(rewardsList);
		
		for (int i = 0; i < buttons.Length; i++)
		{	
			// Waits frame by frame until this button's Animator is active and enabled before
			// setting a trigger; a button that never activates stalls the loop here.
			while (!buttons[i].anim.isActiveAndEnabled)
			{
				yield return null;
			}

			// With a next index of 2, buttons 0 and 1 get CLAIMED, button 2 gets ACTIVE, and
			// buttons 3 onwards get INACTIVE.
			if (i == S_NextEasterRewardToClaim) { buttons[i].anim.SetTrigger("ACTIVE"); }
			else if (i <= S_NextEasterRewardToClaim) { buttons[i].anim.SetTrigger("CLAIMED"); }
			else if (i > S_NextEasterRewardToClaim) { buttons[i].anim.SetTrigger("INACTIVE"); }
			
			// The reward list needs at least as many entries as there are buttons.
			buttons[i].SetItem(RewardsLookup[i]);
		}
	}


	
	static public void S_LogEggCollected(CustomUtils.GridPos gp)
	{
		// The key combines the level number with the grid row and column, so the same cell in
		// another level is tracked separately.
		string key = "EggCollected_" + Levels.Inst.CurrentLevel.number + "_" + gp.r + "_" + gp.c;
		PlayerPrefs.SetInt(key, 1);
	}

	static public bool S_IsEggCollected(CustomUtils.GridPos gp)
	{
		string key = "EggCollected_" + Levels.Inst.CurrentLevel.number + "_" + gp.r + "_" + gp.c;
		return PlayerPrefs.GetInt(key, 0) == 1;
	}


	static public void AwardEggs()
	{
		foreach (CustomUtils.GridPos gp in CurrentRoundCollectedPositions)
		{
			S_LogEggCollected(gp);
		}

		// Save our eggs
		SaveData.Eggs += CurrentRoundCollectedValue;

		foreach (var data in CurrentRoundCollectedAnalytics)
		{
			Upsight.recordCustomEvent("event.eggCollected", data);
		}
	}

	public void ClaimReward()
	{
		// The next reward's cost is charged in eggs; if the charge fails, nothing else happens.
		if (Store.Inst.Charge(Currency.Eggs, RewardsLookup[S_NextEasterRewardToClaim].cost, true))
		{
			PopupGeneric.Trigger("Congratulations", "Prize Collected", null, true, true);

			Item item = buttons[S_NextEasterRewardToClaim].CurrentItem;
			AudioController.Play("Block_Egg");

			Upsight.recordCustomEvent("event.rewardClaimed", new Dictionary<string, object>()
			{
				{ "reward_num", S_NextEasterRewardToClaim },
				{ "reward_type", item.type.ToString() },
				{ "reward_qty", item.quantity.ToString() },
				{ "reward_origami_code", item.IsOrigami ? item.OrigamiCode : string.Empty }
			});

			Store.Inst.AwardItem(RewardsLookup[S_NextEasterRewardToClaim]);

			buttons[S_NextEasterRewardToClaim].anim.SetTrigger("On");
			// The post-increment checks the reward just claimed, then saves the advanced index;
			// origami rewards leave the popup open.
			if (!RewardsLookup[S_NextEasterRewardToClaim++].IsOrigami)
			{
				StartCoroutine(CustomUtils.EdUtils.Delay(claimClosePopupDelay, ClosePopup));
			}

			// Once the final reward is claimed, the index equals the button count and no button is
			// activated.
			if (buttons.Length > S_NextEasterRewardToClaim)
			{
				buttons[S_NextEasterRewardToClaim].anim.SetTrigger("ACTIVE");
			}

		}
	}

	public void ClosePopup()
	{
		PanelManager.Inst.Transition(PanelID.SpecialEventHunt, "Off");
	}
}
