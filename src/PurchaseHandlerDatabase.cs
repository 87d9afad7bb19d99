using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

/*
 *  This class is responsible for reading the store database CSV and storing product information.
 */

public class PurchaseHandlerDatabase : MonoSingleton<PurchaseHandlerDatabase>
{
    public class CSVEntry
    {
        public string storeCategory;            // "Coins", "Gems", or "Bundles".
        public int    quantity;                 // the amount of this product that exists e.g. 1250.
        public float  unitCost;                 // the cost of this product if it's a coin or gem product.
        public string itemName;                 // the in-game name of the item.
        public bool   visible;                  // whether this is a product that is currently visible (taking into account version, sale, and demo version).
        public string currencyType;             // what currency is used to purchase this entry, if purchaseable by in-game currency.
        public int    costCoins;                // the cost of this entry in coins (not all entries will have this).
        public int    costGems;                 // the cost of this entry in gems (not all entries will have this).
        public int    factor;                   // a factor that represents how good this entry is based on price vs amount (not all entries will have this).
        public float  tier;                     // the tier of the bundle used to determine if it's better
        public string iapLocalisedPrice;        // the localised price (e.g. GBP10.99).
        public string iapCurrencyCode;          // the currency code (e.g. GBP, EUR, USD).
        public int    unlockLevel;              // the player level required to see this store entry.
        public string description;              // the description of this product.
        public string gameID;                   // the unique identifier for this product that GameSparks uses.
        public string appleID;                  // the unique identifier for this product that Apple's iAP system uses.
        public string spriteName;               // the name of the 2D art that represents this product.
        public string spriteScale;              // the scale of the 2D art that represents this product.
        public bool isOnSale;                   // flag used to determine if we submit these items to the sale flags in GS and leaderboard.
        public bool isPopular;                  // flag used to determine if we submit these items to the popular words in GS and leaderboard.

        public string LocalisedConfirmationPrompt
        {
            get
            {
                if(0 < costCoins)
                {
                    return Localisation.Inst.GetLocalisedString("Purchase with [X] Coins?", "LocalisedConfirmationPrompt").Replace("[X]", costCoins + "");
                }

                if(0 < costGems)
                {
                    return Localisation.Inst.GetLocalisedString("Purchase with [X] Gems?", "LocalisedConfirmationPrompt").Replace("[X]", costGems + "");
                }

                Debug.LogError("Cannot get LocalisedConfirmationPrompt for PurchaseHandlerDatabase.CSVEntry of gameID [" + gameID + "]");

                return string.Empty;
            }
        }
    }

    public class FreeOrigamiUnlockValues
    {
        public float timerDuration;
        public float[] chances = new float[4];
    }


    public static Dictionary<string, CSVEntry> database { get; private set; }
    public static FreeOrigamiUnlockValues freeOrigamiUnlockValues { get; private set; }
    public static bool SaleActive { get; private set; }

    public void ReadStoreDatabase(TextAsset databaseCSV)
    {
        database = new Dictionary<string, CSVEntry>();
        Store.BoostPurchaseCosts = new List<CurrencyList>();
        PromoLadder.StarterPackProbabilities = new List<float>();
        bool firstPass = true;
        bool secondPass = true;
        bool thirdPass = true;
        bool fouthPass = true;

        // Lines are read in file order and the four pass flags act as a section state machine:
        // product rows come first, then rows after #OrigamiTimerDuration, #BoostPrices,
        // #EnergyDisabled and #StarterPackChances in that order. A section marker seen out of
        // order moves later rows into whichever section the flags now select, not the one named.
        foreach (string line in databaseCSV.text.Split('\n'))
        {
            string[] values = line.Trim().Split(',');

            for(int i = 0; i < values.Length; ++i)
            {
                values[i] = values[i].Trim();
            }

            // Blank lines and lines whose first cell is empty are skipped, so a row with an empty
            // first column is dropped even in data sections.
            if(0 == values.Length || string.Empty == values[0])
            {
                continue;
            }
            else if('#' == values[0][0])
            {
                if("#OrigamiTimerDuration" == values[0])
                {
                    firstPass = false;
                }

                if("#BoostPrices" == values[0])
                {
                    secondPass = false;
                }

                if("#EnergyDisabled" == values[0])
                {
                    thirdPass = false;
                }

                if("#StarterPackChances" == values[0])
                {
                    fouthPass = false;
                }
            }
            else if(true == firstPass)
            {
                // Product rows need at least 18 columns; a shorter row throws
                // IndexOutOfRangeException and a non-numeric cell throws FormatException, stopping
                // the whole load before PurchaseHandler is initialised.
                CSVEntry entry       = new CSVEntry();
                entry.storeCategory  = values[0];
                entry.quantity       = int.Parse(values[1]);
                entry.unitCost       = float.Parse(values[2], CultureInfo.InvariantCulture);
                entry.itemName       = values[3];
                entry.visible        = (0 == int.Parse(values[4])) ? (false) : (true);
                entry.currencyType   = values[5];
                entry.costCoins      = int.Parse(values[6]);
                entry.costGems       = int.Parse(values[7]);
                entry.factor         = int.Parse(values[8]);
                entry.tier           = float.Parse(values[9], CultureInfo.InvariantCulture);
                entry.iapLocalisedPrice = string.Empty; // set this at runtime from Apple's IAP system
                entry.unlockLevel    = int.Parse(values[10]);
                entry.description    = values[11];
                entry.gameID         = values[12];
                entry.appleID        = values[13];
                entry.spriteName     = values[14];
                entry.spriteScale    = values[15];
                // Any non-empty text in column 16 marks a sale, not only "1" or "Y". One sale item
                // turns SaleActive on; it is never reset to false here, so a reload keeps an
                // earlier true.
                if(string.Empty != values[16].Trim())
                {
                    entry.isOnSale   = true;
                    SaleActive       = true;
                }
                else
                {
                    entry.isOnSale   = false;
                }

                if(string.Empty != values[17].Trim())
                {
                    entry.isPopular   = true;
                }
                else
                {
                    entry.isPopular   = false;
                }

                // gameID is the dictionary key; the first row with a given id wins and later
                // duplicates are only logged.
                if(true == database.ContainsKey(entry.gameID))
                {
                    Debug.Log("[PurchaseHandlerDatabase] duplicate productID: " + entry.gameID);
                }
                else
                {
                    database.Add(entry.gameID, entry);
                }
            }
            else if(true == secondPass)
            {
                // Every row in this section replaces the previous object, so only the last row's
                // timer and four chances are kept.
                freeOrigamiUnlockValues = new FreeOrigamiUnlockValues();
                freeOrigamiUnlockValues.timerDuration = float.Parse(values[0], CultureInfo.InvariantCulture);
                freeOrigamiUnlockValues.chances[0]    = float.Parse(values[1], CultureInfo.InvariantCulture);
                freeOrigamiUnlockValues.chances[1]    = float.Parse(values[2], CultureInfo.InvariantCulture);
                freeOrigamiUnlockValues.chances[2]    = float.Parse(values[3], CultureInfo.InvariantCulture);
                freeOrigamiUnlockValues.chances[3]    = float.Parse(values[4], CultureInfo.InvariantCulture);
            }
            else if(true == thirdPass)
            {
                // -- Boosts
                CurrencyList costsList = new CurrencyList();
                costsList.items = new CurrencyCost[3];
                // Each boost row holds three triples starting at column 1 (amount, currency,
                // cost), e.g. columns 1-3, 4-6, 7-9; column 0 is not read. Currency names must
                // match the Currency enum exactly, case included, or Enum.Parse throws.
                for(int i = 0; i < 3; ++i)
                {
                    costsList.items[i] = new CurrencyCost();
                    costsList.items[i].amountPurchased = int.Parse(values[(i * 3) + 1]);
                    costsList.items[i].currency        = (Currency)Enum.Parse(typeof(Currency), values[(i * 3) + 2]);
                    costsList.items[i].cost            = int.Parse(values[(i * 3) + 3]);
                }

                // Boost rows are appended in file order, so their list index follows row order.
                Store.BoostPurchaseCosts.Add(costsList);
            }
            else if(true == fouthPass)
            {
                // -- Game Feature Enabled / Disabled
                Game.PaperDisabled = "Y" == values[0].Trim();
            }
            else
            {
                // Starter pack chances are read from column 1 and appended in file order; column 0
                // is not read.
                PromoLadder.StarterPackProbabilities.Add(float.Parse(values[1], CultureInfo.InvariantCulture));
            }
        }

        Debug.Log("[PurchaseHandlerDatabase] " + database.Count + " products loaded.");

        // Notify PurchaseHandler that we have loaded our database
        PurchaseHandler.instance.Init();
        // Both Init calls run only after the whole file has parsed, so they see the finished
        // database.
        StoreFreeOrigamiBoxTimer.Inst.Init();
    }

    /// <summary>
    /// Products with no appleID are left out, so they are never requested from the app store.
    /// </summary>
    public string[] CollectProductIDs()
    {
        List<string> productIDs = new List<string>();

        // Dictionary enumeration order is not guaranteed, so the returned id order may not match
        // the file order.
        foreach(var kvp in database)
        {
            CSVEntry product = kvp.Value;
            if(true == string.IsNullOrEmpty(product.appleID))
            {
                continue;
            }

            productIDs.Add(product.appleID);
        }

        return productIDs.ToArray();
    }

    /// <summary>
    /// Only the first product whose appleID matches is updated; if two products share an appleID,
    /// the others keep an empty price.
    /// </summary>
    public void SetPrice(string appleID, string localisedPrice, string currencyCode)
    {
        foreach(var kvp in database)
        {
            CSVEntry product = kvp.Value;
            if(product.appleID != appleID)
            {
                continue;
            }

            product.iapLocalisedPrice = localisedPrice;
            product.iapCurrencyCode   = currencyCode;

            return;
        }

        Debug.Log("[PurchaseHandlerDatabase] unknown productID: " + appleID);
    }

    public static CSVEntry GetProductInformation(string gameID)
    {
        // Throws if called before ReadStoreDatabase, because database is still null then.
        if(true == database.ContainsKey(gameID))
        {
            return database[gameID];
        }

        Debug.Log("[PurchaseHandlerDatabase] unknown productID: " + gameID);
        // Returns null for an unknown id, so callers must check before use.
        return default(CSVEntry);
    }

    public static FreeOrigamiUnlockValues GetFreeOrigamiUnlockValues()
    {
        // Null until a row has been read after #OrigamiTimerDuration.
        return freeOrigamiUnlockValues;
    }
}
