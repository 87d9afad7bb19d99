/*
 * Spends and grants the player's currencies and boosts stored in SaveData, and drives the purchase
 * flows built on them. Charge is the shared gate: it deducts only when the balance covers the cost
 * and, on failure, can send the player toward a store panel; Award reuses it with a negated cost.
 * Most purchase methods call Charge, then on success add the goods, report through UpsightJalrovex
 * and close their panel. BuffedRetry resumes a lost round with extra time, turns or health,
 * depending on the segment.
 */
using System;
using System.Collections.Generic;
using ZaldaRen;
using CustomUtils;
using DataField;
using SomaSimulator;
using UnityEngine;
using UnityEngine.UI;

public class Store : MonoSingleton<Store>
{
	public Button storeButton;
	public int purchaseGemsBigAmount;
	public int purchaseGemsSmallAmount;
	public int purchasePaperBigAmount;
	public int purchasePaperSmallAmount;
	public CurrencyCost gatchaCost;

	public int buffedRetryCost = 12;

	/// <summary>
	/// Rebuilt from the 'paper_refill' database record on every read: priced in gems at costGems,
	/// with quantity as amountPurchased.
	/// </summary>
	public CurrencyCost EnergyRefillCost
	{
		get
		{
			var stockData = PurchaseHandlerDatabase.database["paper_refill"];
			return new CurrencyCost(Currency.Gems, stockData.costGems, stockData.quantity);
		}
	}

	/// <summary>
	/// One CurrencyList per boost type, indexed in BuyBoosts by the numeric value of Boosts.Type;
	/// each list holds that boost's price tiers.
	/// </summary>
	public static List<CurrencyList> BoostPurchaseCosts { get; set; }

	/// <summary>
	/// Pushes the four configured pack sizes to their text hookups.
	/// </summary>
	void Start()
	{
		UiHookup<TextField.DataField, Text, string>.UpdateUiElement(TextField.DataField.Meta_PurchaseGemsBigAmount, purchaseGemsBigAmount.ToString());
		UiHookup<TextField.DataField, Text, string>.UpdateUiElement(TextField.DataField.Meta_PurchaseGemsSmallAmount, purchaseGemsSmallAmount.ToString());
		UiHookup<TextField.DataField, Text, string>.UpdateUiElement(TextField.DataField.Meta_PurchasePaperBigAmount, purchasePaperBigAmount.ToString());
		UiHookup<TextField.DataField, Text, string>.UpdateUiElement(TextField.DataField.Meta_PurchasePaperSmallAmount, purchasePaperSmallAmount.ToString());
	}

	/// <summary>
	/// Adds the configured amount directly, with no charge.
	/// </summary>
	public void PurchaseGemsBig()
	{
		SaveData.Gems += purchaseGemsBigAmount;
	}

	public void PurchaseGemsSmall()
	{
		SaveData.Gems += purchaseGemsSmallAmount;
	}

	public void PurchasePaperBig()
	{
		SaveData.Paper += purchasePaperBigAmount;
	}

	public void PurchasePaperSmall()
	{
		SaveData.Paper += purchasePaperSmallAmount;
	}

	/// <summary>
	/// Grants by charging the negated cost with no store redirect: with 20 coins and a cost of 50,
	/// the check 20 &gt;= -50 passes, and 20 - (-50) leaves 70.
	/// </summary>
	public void Award(CurrencyCost currencyCost)
	{
		Charge(currencyCost.currency, -currencyCost.cost, false);
	}

	public bool Charge(CurrencyCost currencyCost, bool showStoreOnFail = true, bool showFullStore = false)
	{
		return Charge(currencyCost.currency, currencyCost.cost, showStoreOnFail);
	}

	/// <summary>
	/// Deducts only when the balance is at least the cost, so an exact balance drops to zero. On
	/// failure nothing is deducted and false is returned; a currency value outside the switch
	/// always fails.
	/// </summary>
	public bool Charge(Currency currency, int cost, bool showStoreOnFail = true)
	{
		switch (currency)
		{
			case Currency.Coins:
				if (SaveData.Coins >= cost)
				{
					SaveData.Coins -= cost;
					return true;
				}
				break;

			case Currency.Gems:
				if (SaveData.Gems >= cost)
				{
					SaveData.Gems -= cost;
					return true;
				}
				break;
			
			case Currency.Notes:
				if (SaveData.Notes >= cost)
				{
					SaveData.Notes -= cost;
					return true;
				}
				break;

			case Currency.Paper:
				if (SaveData.Paper >= cost)
				{
					SaveData.Paper -= cost;
					return true;
				}
				break;

			case Currency.Eggs:
				if (SaveData.Eggs >= cost)
				{
					SaveData.Eggs -= cost;
					return true;
				}
				break;
		}

		// Paper failures go to NUF.Inst.CheckOutOfPaperTut; Coins and Gems open their store panel
		// and play a voice line. Notes and Eggs only return false.
		if (showStoreOnFail)
		{
			if (currency == Currency.Paper)
			{
				NUF.Inst.CheckOutOfPaperTut();
			}
			else
			{
				switch (currency)
				{
					case Currency.Coins:
						PanelManager.Inst.Transition(PanelID.StoreCoins, "On");
						VOHandler.Inst.NeedCoins();
						break;

					case Currency.Gems:
						PanelManager.Inst.Transition(PanelID.StoreGems, "On");
						VOHandler.Inst.NeedGems();
						break;

					case Currency.Paper:
						PanelManager.Inst.Transition(PanelID.RefillEnergy, "On");
						VOHandler.Inst.NeedPaper();
						break;
				}
			}
		}

		return false;
	}

	public void AwardItem(Item item)
	{
		// Origami rewards open the capture results panel before the grant below.
		if (item.IsOrigami)
		{
			PanelManager.Inst.Transition(PanelID.CaptureResults, "On");
		}

		switch (item.type)
		{
			case RewardType.Coins:
			case RewardType.PerformanceCoins:
				SaveData.Coins += item.quantity;
				break;

			case RewardType.Gems:
				SaveData.Gems += item.quantity;
				break;

			case RewardType.Paper:
				SaveData.Paper += item.quantity;
				break;

			case RewardType.Sword:
				SaveData.Swords += item.quantity;
				break;

			case RewardType.Helmet:
				SaveData.Helmets += item.quantity;
				break;

			case RewardType.Blast:
				SaveData.Blasts += item.quantity;
				break;

			case RewardType.Box_Common:
				// The second argument is 0 for the common box and 1 for the premium box.
				Gatcha.Inst.CaptureFromStore(UpsightJalrovex.OrigamiCaptureSource.DailyStore, 0);
				break;
				
			case RewardType.Box_Premium:
				Gatcha.Inst.CaptureFromStore(UpsightJalrovex.OrigamiCaptureSource.DailyStore, 1);
				break;

			case RewardType.Origami_Common:
			case RewardType.Origami_Rare:
			case RewardType.Origami_Epic:
			case RewardType.Origami_Legendary:
				UpsightJalrovex.OrigamiCaptured(item.OrigamiCode, UpsightJalrovex.OrigamiCaptureSource.DailyStore);
				Gatcha.Inst.Capture(item.OrigamiCode);
				break;
		}
	}

	/// <summary>
	/// Ignored while Game.BuffedRetry is set. The attempt is reported whether or not the gems
	/// charge succeeds, but spending is reported only on success.
	/// </summary>
	public void BuyBuffedRetry(PanelNotifier successfulTransition = null)
	{
		if (Game.BuffedRetry) return;

		var success = Charge(Currency.Gems, buffedRetryCost);
		UpsightJalrovex.PurchaseAttemptCoins("boostedRetry", success ? UpsightJalrovex.PurchaseResult.Success : UpsightJalrovex.PurchaseResult.CantAfford);

		if (success)
		{
			UpsightJalrovex.SpendResources("boostedRetry", JalrovexUtils.ToUpsightCurrency(Currency.Gems), buffedRetryCost);

			BuffedRetry(); 
			AudioController.Play("Purchase");
		}
	}

	public void HelmetBuffedRetry(PanelNotifier successfulTransition = null)
	{
		if (Game.BuffedRetry) return;

		BuffedRetry();

		// One helmet is spent in place of gems.
		SaveData.Helmets--;
	}

	/// <summary>
	/// Setting Game.BuffedRetry first makes both retry entry points ignore repeats until
	/// ResetBuffedRetry clears it through a delayed call on Game's coroutine runner. It then closes
	/// the level-complete panel, unlocks input and lifts the board darkening.
	/// </summary>
	void BuffedRetry()
	{
		Game.BuffedRetry = true;
		PanelManager.Inst.Transition(PanelID.LevelComplete, "Off");
		Game.Inst.EndOfRound = Game.EorScreenOn = false;
		Game.SelectionLocked = false;
		Game.State = GameState.WaitingForInput;
		Board.Inst.SetDarken(DarkenatorType.Board, false);

		if (Levels.Inst.CurrentSegment is TimeAttackSegment)
		{
			Game.Inst.StartTimer(((TimeAttackSegment)Levels.Inst.CurrentSegment).additionalRetryTime, 10);
		}
		else if (Levels.Inst.CurrentSegment is TurnAttackSegment)
		{
			var segment = ((TurnAttackSegment)Levels.Inst.CurrentSegment);
			// Each retry raises the match limit again: a limit of 20 with 5 additional turns
			// becomes 25.
			segment.MatchLimit += segment.additionalRetryTurns;
			Game.Turn = Game.Turn;
		}
		else if (Levels.Inst.CurrentSegment is CombatSegment)
		{
			// Heals a share of max health, rounded up: 100 at 0.333 gives 33.3, so 34 is healed.
			// The attack queue is then reinitialised.
			Player.Inst.HealAmount(Mathf.CeilToInt(Player.MaxHealth * Game.Inst.healRetryPercentage));
			AttackQueue.Inst.Init();
		}


		// Tested on its own rather than in the chain above; the fog is moved to
		// UI.Inst.fogCatchupDist along x and restarts.
		if (Levels.Inst.CurrentSegment is ExplorationSegment)
		{
			var segment = ((ExplorationSegment)Levels.Inst.CurrentSegment);
			UI.Inst.explSisterPopup.SetActive(false);
			Board.Inst.ResetDarkenators();
			segment.FogT.localPosition = segment.FogT.localPosition.SetX(UI.Inst.fogCatchupDist);
			segment.ExpEnv.StartFogMovement();
		}

		Map.Inst.HideMainCurrencyUi();
		Map.Inst.HideMapCurrencyUi();

		Levels.Inst.CurrentSegment.PlayMusic();
		AudioController.Stop("Lose");
		if (Player.Character) Player.Character.characterAnim.Play("Idle", 0, 0);

		Game.Inst.StartCoroutine(EdUtils.Delay(1, ResetBuffedRetry));
	}

	void ResetBuffedRetry()
	{
		Game.BuffedRetry = false;
	}

	/// <summary>
	/// The FPPFacebook / FPPFandango panels' claim: the offer of the source the install was
	/// attributed to, granted once.
	/// </summary>
	public void ClaimFppReward()
	{
		string source = PlayerPrefs.GetString("RewardSource");
		bool facebook = source == "Facebook";
		// Grants once, tracked by the RewardRecieved flag, and only when RewardSource is exactly
		// Facebook or Fandango; any other value, including none, returns with nothing granted.
		if (PlayerPrefs.GetInt("RewardRecieved") != 0 || (!facebook && source != "Fandango")) return;
		string ally = facebook ? "A08W" : "A08F";
		SaveData.Coins += 300;
		SaveData.Gems += 100;
		SaveData.Swords += 3;
		// An ally that is already captured gains level progress instead.
		if (SaveData.IsCaptured(ally)) SaveData.IncrementAllyLevelProgress(ally);
		else SaveData.SetCaptured(ally);
		if (facebook) UpsightJalrovex.ClaimedFacebook();
		else UpsightJalrovex.ClaimedFandango();
		PlayerPrefs.SetInt("RewardRecieved", 1);
		PanelManager.Inst.Transition(facebook ? PanelID.FPPFacebook : PanelID.FPPFandango, "Off");
	}

	public void BuyEnergyRefill()
	{
		// Skipped only when paper exactly equals energyLimit. Otherwise a full energyLimit is
		// added on top: 3 paper with a limit of 20 becomes 23, and the reported gain is 23 - 3 =
		// 20.
		if (SaveData.Paper != Game.Inst.energyLimit)
		{
			var success = Charge(EnergyRefillCost, showStoreOnFail:true, showFullStore:false);
			UpsightJalrovex.PurchaseAttemptGems("Paper", success ? UpsightJalrovex.PurchaseResult.Success : UpsightJalrovex.PurchaseResult.CantAfford);

			if (success)
			{
				var priorPaper = SaveData.Paper;
				SaveData.Paper += Game.Inst.energyLimit;

				AudioController.Play("Purchase");
				PanelManager.Inst.Transition(PanelID.RefillEnergy, "Off");
				
				UpsightJalrovex.SpendResources("paperRefill", JalrovexUtils.ToUpsightCurrency(EnergyRefillCost.currency), EnergyRefillCost.cost);
				UpsightJalrovex.GainResources("paperRefill", UpsightJalrovex.ResourceType.Paper, SaveData.Paper - priorPaper);
			}
		}
	}

	public void BuyGatchaGame()
	{
		var success = Charge(gatchaCost, showStoreOnFail: true, showFullStore: false);

		if (success)
		{
			PanelManager.Inst.Transition(PanelID.MusicPopup, "Off");
			GachaGame.Inst.InitWithTransition();
		}
	}

	public void BuyBoosts(int amountIndex)
	{
		// amountIndex picks the price tier in the current boost's list; an index past the end of
		// items throws.
		var pricing = BoostPurchaseCosts[(int)Boosts.Inst.CurrentStoreBoost].items[amountIndex];
		var success = Charge(pricing, showStoreOnFail: true, showFullStore: false);

		if (success)
		{
			PanelManager.Inst.Transition(PanelID.RefillBoosts, "Off");
			// The boost type then decides which SaveData count grows and the analytics key, such
			// as boostSword_5 for five swords.
			Boosts.Inst.BoostStoreOpen = false;

			switch (Boosts.Inst.CurrentStoreBoost)
			{
				case Boosts.Type.Helmets:
					SaveData.Helmets += pricing.amountPurchased;
					UpsightJalrovex.SpendResources("boostHelmet_" + pricing.amountPurchased, JalrovexUtils.ToUpsightCurrency(pricing.currency), pricing.cost);
					AudioController.Play("Purchase");
					break;

				case Boosts.Type.Swords:
					SaveData.Swords += pricing.amountPurchased;
					UpsightJalrovex.SpendResources("boostSword_" + pricing.amountPurchased, JalrovexUtils.ToUpsightCurrency(pricing.currency), pricing.cost);
					AudioController.Play("Purchase");
					break;

				case Boosts.Type.Armor:
					// Armor purchases are stored as Blasts.
					SaveData.Blasts += pricing.amountPurchased;
					UpsightJalrovex.SpendResources("boostArmour_" + pricing.amountPurchased, JalrovexUtils.ToUpsightCurrency(pricing.currency), pricing.cost);
					AudioController.Play("Purchase");
					break;
			}
		}
	}

	///<summary> Shows refill for those who reach zero paper </summary>
	public void ShowPaperRefill()
	{
		if (SaveData.Paper == 0)
		{
			PanelManager.Inst.Transition(PanelID.RefillEnergy, "On");
		}
	}
}
