/*
 * A store entry view that, on every FixedUpdate, re-reads its product record (and an optional
 * full-price record) from PurchaseHandlerDatabase and writes quantity, price, name, icons and
 * badges into its UI references. PurchaseItem charges real money, gems or coins according to the
 * record's currency type. On success PurchaseComplete grants goods by store category and game ID,
 * records the purchase in SaveData and clears the shared Purchasing flag. IAP purchases disable
 * every button tagged StoreButton while the platform purchase runs and re-enable them in its
 * callback. SendAnalytics runs after a successful IAP callback.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using UnityEngine.UI;
using CustomUtils;

public class StoreItem : MonoBehaviour {
	public string productID;
	/// <summary>
	/// Reloaded every FixedUpdate. PurchaseItem and PurchaseComplete read it without a null check,
	/// so a FixedUpdate must have found the product before any purchase call.
	/// </summary>
	PurchaseHandlerDatabase.CSVEntry data;

	public Text itemCost;
	public Text itemQuantity;
	public Image currencyIcon;
	public Image currencyImage;
	public Text itemName;

	public GameObject coinStore, gemStore;

	public GameObject saleItemLabel;
	public GameObject popularItemLabel;

	public bool isPurchasing = false;
	/// <summary>
	/// Static, so it is shared by every StoreItem. It is set at the start of any purchase and
	/// cleared when PurchaseComplete runs or the purchase fails.
	/// </summary>
	public static bool Purchasing { get; private set; }
	/// <summary>
	/// Starts true, is set false by PurchaseItem and is reset to true at the end of
	/// PurchaseComplete. A PurchaseComplete call that does not come through PurchaseItem therefore
	/// counts as free, which changes the capture source reported for origami boxes.
	/// </summary>
	private bool freePurchase = true;

	public int gatchaRarity;

	/// <summary>
	/// Cached so the IAP callback re-enables the same set of buttons it disabled.
	/// </summary>
	private Button[] storeButtons;	//All store buttons go here.

	public string fullPriceProductId;
	public Text itemFullCost;
	PurchaseHandlerDatabase.CSVEntry fullPriceData;

	public Text[] additionalItemNames;	//Additional items that need their price updated.

	bool spriteSet = false;
	Sprite currencySprite;

	/// <summary>
	/// Set by the PurchaseItem(EnableSwitch) overload and refreshed, then cleared, only by
	/// PurchaseComplete. After a failed purchase it stays set and is refreshed on the next
	/// successful one.
	/// </summary>
	EnableSwitch switchRefreshOnSuccess;

	/// <summary>
	/// Runs every fixed step rather than once, so the labels follow changes to the database record
	/// without a separate refresh call. It also overwrites any text set on these labels elsewhere.
	/// </summary>
	public void FixedUpdate () {
		data = PurchaseHandlerDatabase.GetProductInformation(productID);

		if (!string.IsNullOrEmpty(fullPriceProductId)) {
			fullPriceData = PurchaseHandlerDatabase.GetProductInformation(fullPriceProductId);
		}

		if (data != null) {
			if(itemQuantity)
				itemQuantity.text = data.quantity.ToString();

			if (itemCost) {
				// The three currency checks are independent. A currency type other than "iap",
				// "gem" or "coin" leaves itemCost untouched, so Update may later fill it with the
				// IAP price.
				if (data.currencyType == "iap") {

					itemCost.text = data.iapLocalisedPrice;

					if (fullPriceData != null) {
						itemFullCost.text = fullPriceData.iapLocalisedPrice;
					}
				}
				if (data.currencyType == "gem") {

					itemCost.text = data.costGems.ToString();
				}
				if (data.currencyType == "coin") {
					itemCost.text = data.costCoins.ToString();
				}
			}

			// These extra labels always get the IAP localised price, whatever the product's
			// currency type.
			foreach (var additionalText in additionalItemNames) {
				if (additionalText) {
					additionalText.text = data.iapLocalisedPrice;
				}
			}

			StoreSpriteSwapper.SwapSmallIcon(data.currencyType, currencyIcon);

			if (itemName) {
				itemName.text = Localisation.Inst.GetLocalisedString(data.itemName, name).ToUpper();
			}

			if (currencyImage) {
				// The sprite is fetched once and cached, so a later change to spriteName in the
				// record is not picked up by this item.
				if (!currencySprite) {
					currencySprite = RemoteOTA.GetSprite(data.spriteName, false);
				}
				currencyImage.sprite = currencySprite;
				// The invariant culture makes a value like "1.5" parse the same under locales that
				// use a comma as the decimal separator. A value float.Parse cannot read throws
				// here, every fixed step.
				if (data.spriteScale != string.Empty) {
					currencyImage.transform.localScale = CustomUtils.EdUtils.Vec3(float.Parse(data.spriteScale, CultureInfo.InvariantCulture));
				}
			}

			if (saleItemLabel)
				saleItemLabel.SetActive(data.isOnSale);

			if (popularItemLabel)
				popularItemLabel.SetActive(data.isPopular);
		}
	}

	/// <summary>
	/// Fills a cost label that is still blank once a FixedUpdate has found the product.
	/// </summary>
	public void Update() {
    if (itemCost && itemCost.text == string.Empty && data != null) {
      itemCost.text = data.iapLocalisedPrice;
    }
    if (itemFullCost && itemFullCost.text == string.Empty && fullPriceData != null) {
      itemFullCost.text = fullPriceData.iapLocalisedPrice;
    }
  }

	/// <summary>
	/// Buys only when the player's current promo level equals the given level. For example, with
	/// requiredPromoLevel 2 and CurrentPromoLevel 3, nothing happens.
	/// </summary>
	public void PurchaseItem(int requiredPromoLevel) {
		if (SaveData.CurrentPromoLevel == requiredPromoLevel) {
			PurchaseItem();
		}
	}

	public void PurchaseItem(EnableSwitch switchRefreshOnSuccess) {
		this.switchRefreshOnSuccess = switchRefreshOnSuccess;
		PurchaseItem();
	}

	/// <summary>
	/// Nothing happens at all while Gatcha.Inst.isCapturing is true.
	/// </summary>
	public void PurchaseItem() {
		if (!Gatcha.Inst.isCapturing) {
			// The shared flag is raised before the currency branch. Each failure path below clears
			// it itself, and success clears it through PurchaseComplete.
			Purchasing = true;
			freePurchase = false;			
			if (data.currencyType == "iap") {
				PanelManager.Inst.Transition(PanelID.PopupConnecting, "On");

				// Collects every Button of that type in the scene and keeps only the tagged ones
				// affected, so other UI stays usable while the connecting popup shows.
				storeButtons = FindObjectsOfType(typeof(Button)) as Button[];

				foreach (Button storeButton in storeButtons) {
					if (storeButton.tag == "StoreButton")
						storeButton.interactable = false;
				}

        // In the editor, the goods are granted at once without going through the platform store.
        // SendAnalytics is not called on this path.
        if (Application.isEditor) {
          this.PurchaseComplete();
          PanelManager.Inst.Transition(PanelID.PopupConnecting, "Off");
        } else {
          // The callback handles both outcomes. On success it hides the popup, grants the goods,
          // sends analytics and re-enables the buttons. On failure it hides the popup, re-enables
          // the buttons, shows an error and clears Purchasing.
          PurchaseHandler.BuyConsumable(data.appleID, success=> {
            if (success) {
              PanelManager.Inst.Transition(PanelID.PopupConnecting, "Off");
              this.PurchaseComplete();
              SendAnalytics();
              isPurchasing = false;
              foreach (Button storeButton in storeButtons) {
                if(storeButton.tag == "StoreButton")
                  storeButton.interactable = true;
              }
            } else {
              PanelManager.Inst.Transition(PanelID.PopupConnecting, "Off");
              isPurchasing = false;
              foreach (Button storeButton in storeButtons) {
                if(storeButton.tag == "StoreButton")
                  storeButton.interactable = true;
              }
              PopupGeneric.Trigger(Localisation.Inst.GetLocalisedString("Error", name),
                Localisation.Inst.GetLocalisedString("Purchase Unsuccessful", name));

              Purchasing = false;
            }
            // The attempt is reported for both outcomes, after the branch.
            UpsightJalrovex.PurchaseAttemptIAP(data.appleID, success ? UpsightJalrovex.PurchaseResult.Success : UpsightJalrovex.PurchaseResult.Failed);
          });
        }
			}

			if (data.currencyType == "gem") {
				// Affordability uses >=. With 60 gems and a cost of 60, the purchase succeeds and
				// leaves 0. With 50 gems, it opens the gem store, shows the popup and clears
				// Purchasing.
				bool success = SaveData.Gems >= data.costGems;
				if (success) {
					SaveData.Gems -= data.costGems;
					PurchaseComplete();
					UpsightJalrovex.SpendResources(data.gameID, UpsightJalrovex.ResourceType.Gems, data.costGems);
				} else {
					PanelManager.Inst.EnableScreen(PanelID.StoreGems);
					PopupGeneric.Trigger(Localisation.Inst.GetLocalisedString("Need More Gems", name),
						Localisation.Inst.GetLocalisedString("You need more gems before you can get this!", name));

					VOHandler.Inst.NeedGems();
					Purchasing = false;
				}
				UpsightJalrovex.PurchaseAttemptGems(data.gameID, success ? UpsightJalrovex.PurchaseResult.Success : UpsightJalrovex.PurchaseResult.CantAfford);
			}

			if (data.currencyType == "coin") {
				bool success = SaveData.Coins >= data.costCoins;

				if (success) {
					// The coins are deducted before PurchaseComplete, so the balance is already
					// reduced when the goods are granted and reported.
					SaveData.Coins -= data.costCoins;
					PurchaseComplete();
					UpsightJalrovex.SpendResources(data.gameID, UpsightJalrovex.ResourceType.Coins, data.costCoins);
				} else {
					PanelManager.Inst.EnableScreen(PanelID.StoreCoins);
					PopupGeneric.Trigger(Localisation.Inst.GetLocalisedString("Need More Coins", name),
						Localisation.Inst.GetLocalisedString("You need more coins before you can get this!", name));
					VOHandler.Inst.NeedCoins();
					Purchasing = false;
				}
				UpsightJalrovex.PurchaseAttemptCoins(data.gameID, success ? UpsightJalrovex.PurchaseResult.Success : UpsightJalrovex.PurchaseResult.CantAfford);
      }
		}
	}

	public void PurchaseItemWithConfirmation() {
		// The parameterless PurchaseItem is handed to the yes/no popup as its action, together
		// with the product's localised confirmation prompt.
		UI.Inst.TriggerYesNoPopup(PurchaseHandlerDatabase.database[productID].LocalisedConfirmationPrompt, PurchaseItem);
	}

	/// <summary>
	/// Grants are chosen first by storeCategory and then by gameID. A combination matched by no
	/// branch grants nothing, but it is still recorded by ItemPurchased, and the flags are still
	/// reset.
	/// </summary>
	public void PurchaseComplete() {
    AudioController.Play("Purchase");
    if (data.storeCategory == "OrigamiBoxes") {
      // Free purchases are tagged RewardsPopupButton. Paid ones are tagged StoreCoins if the
      // record has any coin cost, and StoreGems otherwise. For example, a box costing 0 coins and
      // 40 gems is tagged StoreGems, and so is an IAP-priced box whose coin cost is 0.
      UpsightJalrovex.OrigamiCaptureSource upsightCaptureSource = freePurchase ? UpsightJalrovex.OrigamiCaptureSource.RewardsPopupButton : (data.costCoins > 0 ? UpsightJalrovex.OrigamiCaptureSource.StoreCoins : UpsightJalrovex.OrigamiCaptureSource.StoreGems);
      Gatcha.Inst.captureSource = upsightCaptureSource;

			if (data.gameID == "origami_simple") {
				// The index passed runs 0 to 3, for simple, crafted, ornate and legendary boxes in
				// that order.
				Gatcha.Inst.CaptureFromStorePlaceholder(0);
        UpsightJalrovex.OpenChest(UpsightJalrovex.ChestType.Simple, upsightCaptureSource);
        UpsightJalrovex.GainResources("store", UpsightJalrovex.ResourceType.BoxTier1, 1);
			}
			if (data.gameID == "origami_crafted") {
				Gatcha.Inst.CaptureFromStorePlaceholder(1);
        UpsightJalrovex.OpenChest(UpsightJalrovex.ChestType.Crafted, upsightCaptureSource);
        UpsightJalrovex.GainResources("store", UpsightJalrovex.ResourceType.BoxTier2, 1);
			}
			if (data.gameID == "origami_ornate") {
				Gatcha.Inst.CaptureFromStorePlaceholder(2);
        UpsightJalrovex.OpenChest(UpsightJalrovex.ChestType.Ornate, upsightCaptureSource);
        UpsightJalrovex.GainResources("store", UpsightJalrovex.ResourceType.BoxTier3, 1);
			}
			if (data.gameID == "origami_legendary") {
				Gatcha.Inst.CaptureFromStorePlaceholder(3);
        UpsightJalrovex.OpenChest(UpsightJalrovex.ChestType.Epic, upsightCaptureSource);
        UpsightJalrovex.GainResources("store", UpsightJalrovex.ResourceType.BoxTier4, 1);
			}
		}

		if (data.storeCategory == "Coins") {
			// The record's quantity is both the amount granted and the number shown in the popup,
			// replacing the "[X]" placeholder.
			SaveData.Coins += data.quantity;
			PopupGeneric.Trigger(Localisation.Inst.GetLocalisedString("Success", name),
				Localisation.Inst.GetLocalisedString("[X] Coins Purchased.", name).Replace("[X]", data.quantity.ToString()));
			UpsightJalrovex.GainResources("store", UpsightJalrovex.ResourceType.Coins, data.quantity);
    }

		if (data.storeCategory == "Gems") {
			SaveData.Gems += data.quantity;
			PopupGeneric.Trigger(Localisation.Inst.GetLocalisedString("Success", name),
				Localisation.Inst.GetLocalisedString("[X] Gems Purchased.", name).Replace("[X]", data.quantity.ToString()));
			UpsightJalrovex.GainResources("store", UpsightJalrovex.ResourceType.Gems, data.quantity);
    }

		if (data.storeCategory == "Power-Ups") {
			if (data.gameID == "boost_sword") {
				SaveData.Swords++;
				UpsightJalrovex.GainResources("store", UpsightJalrovex.ResourceType.PowerUp1, 1);
			}
			if (data.gameID == "boost_helmet") {
				SaveData.Helmets++;
				UpsightJalrovex.GainResources("store", UpsightJalrovex.ResourceType.Powerup2, 1);
			}
			if (data.gameID == "boost_armour") {
				SaveData.Blasts++;
				UpsightJalrovex.GainResources("store", UpsightJalrovex.ResourceType.Powerup3, 1);
      }
		}

		if (data.storeCategory == "StarterPack") {
			if (data.gameID == "starter_pack") {
        int gemQuantity = 120;
        string[] allys = { "A08F", "A10W" };
        int coins = 200;
        int swords = 2;
				Debug.Log("FPPReward");
				SaveData.Gems += gemQuantity;
				// The listed allies are granted only from story level 10. An ally already captured
				// gets its level progress raised by one instead.
				if (SaveData.StoryLevel >= 10) {
					foreach (var ally in allys) {
						if (SaveData.IsCaptured(ally)) {
							SaveData.SetAllyLevelProgress(ally, SaveData.GetAllyLevelProgress(ally) + 1);
						} else {
							SaveData.SetCaptured(ally, true);
						}
					}
				}
				SaveData.Coins += coins;
				SaveData.Swords += swords;
				// Each Common chest added here is matched by an increment of
				// S_OutstandingCommonBoxes.
				Gatcha.Inst.AddChest(Rarity.Common);
				PromoLadder.S_OutstandingCommonBoxes++;
        UpsightJalrovex.ClaimedStarterPack(gemQuantity, allys, coins, swords);
        PopupGeneric.Trigger("Success", "Starter Pack Purchased.");
			}

			if (data.gameID == "beetle_pack") {
        int gemQuantity = 170;
        string[] allys = { "A08F", "A10W" };
        int coins = 500;
        int swords = 3;
				Debug.Log("FPPReward");
				SaveData.Gems += gemQuantity;
        if (SaveData.StoryLevel >= 10) {
          foreach (var ally in allys) {
            if (SaveData.IsCaptured(ally)) {
              SaveData.SetAllyLevelProgress(ally, SaveData.GetAllyLevelProgress(ally) + 1);
            } else {
              SaveData.SetCaptured(ally, true);
            }
          }
        }
        SaveData.Coins += coins;
				SaveData.Swords += swords;
				Gatcha.Inst.AddChest(Rarity.Common);
				PromoLadder.S_OutstandingCommonBoxes++;
        UpsightJalrovex.ClaimedBeetlePack(gemQuantity, allys, coins, swords);
        PopupGeneric.Trigger("Success", "Beetle Pack Purchased.");
			}

			if (data.gameID == "monkey_pack") {
        int gemQuantity = 250;
        string[] allys = { "A08F", "A10W" };
        int coins = 1000;
        int swords = 3;
				Debug.Log("FPPReward");
				SaveData.Gems += gemQuantity;
				if (SaveData.StoryLevel >= 10) {
					foreach (var ally in allys) {
						if (SaveData.IsCaptured(ally)) {
							SaveData.SetAllyLevelProgress(ally, SaveData.GetAllyLevelProgress(ally) + 1);
						} else {
							SaveData.SetCaptured(ally, true);
						}
					}
				}
				SaveData.Coins += coins;
				SaveData.Swords += swords;
				Gatcha.Inst.AddChest(Rarity.Common);
				PromoLadder.S_OutstandingCommonBoxes++;
        UpsightJalrovex.ClaimedMonkeyPack(gemQuantity, allys, coins, swords);
        PopupGeneric.Trigger("Success", "Monkey Pack Purchased.");
      }

			if (data.gameID == "adventure_pack") {
				int gemQuantity = 200;
				string[] possibleAllies = { "A11W", "A12S" };
				// In this block, the randomly chosen ally is passed only to the analytics call.
				string ally = EdUtils.GetRandom(possibleAllies);
        int coins = 400;
        int bomb = 2;
				SaveData.Gems += gemQuantity;
				SaveData.Coins += coins;
				SaveData.Blasts += bomb;
				Gatcha.Inst.AddChest(Rarity.Rare);
				PromoLadder.S_OutstandingPremiumBoxes++;
				// Only the Rare chest is counted in S_OutstandingPremiumBoxes. This Epic chest,
				// like the Legendary chests in the packs below, is added without a counter
				// increment.
				Gatcha.Inst.AddChest(Rarity.Epic);    //Extra Special line for adventure pack. 
        UpsightJalrovex.ClaimedAdventurePack(gemQuantity, ally, coins, bomb);
        PopupGeneric.Trigger("Success", "Adventure Pack Purchased.");
			}

			if (data.gameID == "legendary_pack") {
        int gemQuantity = 550;
        string[] possibleAllies = { "A04W", "A04S" };
        string ally = EdUtils.GetRandom(possibleAllies);
        int coins = 1000;
        int helmet = 3;
        SaveData.Gems += gemQuantity;
        SaveData.Coins += coins;
        SaveData.Helmets += helmet;
        Gatcha.Inst.AddChest(Rarity.Rare);
        Gatcha.Inst.AddChest(Rarity.Rare);
        PromoLadder.S_OutstandingPremiumBoxes += 2;
        Gatcha.Inst.AddChest(Rarity.Legendary);
        UpsightJalrovex.ClaimedLegendaryPack(gemQuantity, ally, coins, helmet);
        PopupGeneric.Trigger("Success", "Legendary Pack Purchased.");
      }

			if (data.gameID == "destiny_pack") {
        int gemQuantity = 950;
        int coins = 3000;
        // blasts is reported to analytics but not added to save data.
        int blasts = 2;
        SaveData.Gems += gemQuantity;
        SaveData.Coins += coins;
        Gatcha.Inst.AddChest(Rarity.Rare);
        Gatcha.Inst.AddChest(Rarity.Rare);
        Gatcha.Inst.AddChest(Rarity.Rare);
        Gatcha.Inst.AddChest(Rarity.Rare);
        PromoLadder.S_OutstandingPremiumBoxes += 4;
        Gatcha.Inst.AddChest(Rarity.Legendary);
        Gatcha.Inst.AddChest(Rarity.Legendary);
        UpsightJalrovex.ClaimedDestinyPack(gemQuantity, coins, blasts);
        PopupGeneric.Trigger("Success", "Destiny Pack Purchased.");
      }

			// These steps run for any StarterPack-category purchase, whatever the gameID: the
			// promo panel closes, the map promo hides, the promo ladder advances and FppPurchase
			// is set.
			PanelManager.Inst.Transition(PromoLadder.PromoPackPanelId, "Off");
			Map.Inst.HideMapFpp();
			PromoLadder.Inst.PromoPurchased();
      SaveData.FppPurchase = true;
		}

		if (data.storeCategory == "SpecialOffer") {
			// Special offers grant allies with no story-level gate. An ID that appears in both
			// offers, if already captured, just gains one level of progress.
			if (data.gameID == "easter_offer_1") {
        int gemQuantity = 100;
        string[] allies = { "A31N", "A30S" };
        SaveData.Gems += gemQuantity;
        foreach (var ally in allies) {
          if (SaveData.IsCaptured(ally)) {
            SaveData.SetAllyLevelProgress(ally, SaveData.GetAllyLevelProgress(ally) + 1);
          } else {
            SaveData.SetCaptured(ally, true);
          }
        }
        UpsightJalrovex.ClaimedEasterOffer(1, gemQuantity, allies);
			}
			if (data.gameID == "easter_offer_2") {
        int gemQuantity = 250;
        string[] allies = { "A29F", "A31N", "A30S", "A32W" };
        SaveData.Gems += gemQuantity;
        foreach (var ally in allies) {
          if (SaveData.IsCaptured(ally)) {
            SaveData.SetAllyLevelProgress(ally, SaveData.GetAllyLevelProgress(ally) + 1);
          } else {
            SaveData.SetCaptured(ally, true);
          }
        }
        UpsightJalrovex.ClaimedEasterOffer(2, gemQuantity, allies);
			}
			if (data.gameID == "starter_pack_kicker") {
        int gemQuantity = 120;
        SaveData.Gems += gemQuantity;
        UpsightJalrovex.ClaimedKickerOffer("Starter", gemQuantity);
			}
			if (data.gameID == "beetle_pack_kicker") {
        int gemQuantity = 170;
        SaveData.Gems += gemQuantity;
        UpsightJalrovex.ClaimedKickerOffer("Beetle", gemQuantity);
      }
			if(data.gameID == "monkey_pack_kicker") {
        int gemQuantity = 250;
        SaveData.Gems += gemQuantity;
        UpsightJalrovex.ClaimedKickerOffer("Monkey", gemQuantity);
      }
		}

    // Every completed purchase is recorded by gameID, whatever its category.
    SaveData.ItemPurchased(data.gameID);

		// Unity's overloaded bool check also treats a destroyed switch as absent.
		if (switchRefreshOnSuccess) {
			switchRefreshOnSuccess.Refresh();
			switchRefreshOnSuccess = null;
		}
		
		// Resetting here makes the next call that does not come through PurchaseItem count as free
		// again.
		freePurchase = true;
		Purchasing = false;
	}

	public void SendAnalytics() {
		var tagValues = new Dictionary<string, string>();
		tagValues.Add(AFInAppEvents.CURRENCY, data.iapCurrencyCode);
		// The revenue sent to AppsFlyer is the record's tier value as a string, and the same tier
		// is added to TotalSpend below.
		tagValues.Add(AFInAppEvents.REVENUE, data.tier.ToString());
		tagValues.Add(AFInAppEvents.QUANTITY, data.quantity.ToString());
		AppsFlyer.trackRichEvent(AFInAppEvents.PURCHASE, tagValues);


    // The pre-increment stores the new count and sends it. For example, a TotalPurchases of 4
    // becomes 5, and 5 is reported.
    Upsight.setUserAttributeInt("player_lifetime_purchase_events", ++SaveData.TotalPurchases);
    // Uses local time, not UTC.
    SaveData.LastIapPurchase = System.DateTime.Now;
    SaveData.TotalSpend += data.tier;
	}
}
