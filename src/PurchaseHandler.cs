/*
 * Wraps the in-app purchase plugin. Init sets it up with the public key, collects product IDs from
 * the attached PurchaseHandlerDatabase and consumes flagged Android purchases. Update then polls
 * for prices with at most one request in flight, retrying every timeBetweenProductRequests seconds
 * until a non-null list arrives and the prices are written to the database. The static buy helpers
 * report success or failure through their callback, and a successful consumable purchase runs the
 * consume pass again.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

public class PurchaseHandler : MonoBehaviour
{
    float timeBetweenProductRequests = 10f;

    private bool restoreTransactionsSuccessful = false;
    private bool waitingOnNetworkResult = false;
    private bool wrotePriceIDs = false;
    /// <summary>
    /// Starts at 0, so the first price request goes out on the first Update after Init.
    /// </summary>
    private float timeSinceLastProductIDRequest = 0;

    private bool initialised = false;
    public static PurchaseHandler instance;

    void Awake()
    {
        instance = this;
    }

    void OnDestroy()
    {
        instance = null;
    }

    public string[] productIDs { get; private set; }
    public string GoogleIAPPublicKey;

    public PurchaseHandlerDatabase database { get; private set; }

    public void Init()
    {
        IAP.init(this.GoogleIAPPublicKey);
        this.database = GetComponent<PurchaseHandlerDatabase>();
        this.productIDs = this.database.CollectProductIDs();
        ConsumePurchases();
        initialised = true;
    }

    void Update()
    {
        // Nothing is polled until Init has collected the product IDs.
        if (!initialised)
            return;

        // try to request prices periodically until a successful result is found
        if (!waitingOnNetworkResult && !wrotePriceIDs)
        {
            timeSinceLastProductIDRequest -= Time.deltaTime;

            if (timeSinceLastProductIDRequest <= 0)
            {
                // Set before the request so later frames do not start another one until the
                // callback clears the flag.
                waitingOnNetworkResult = true;
                Console.Out.WriteLine("[IAP] requesting productIDs...");
                foreach (string id in this.productIDs)
                {
                    Console.WriteLine("[IAP]    " + id);
                }
                IAP.requestProductData(this.productIDs, this.productIDs, (List<IAPProduct> productList) =>
                {
                    // A null list counts as a failure and polling continues. Any non-null list,
                    // even an empty one, sets wrotePriceIDs and stops polling.
                    if (productList != null)
                    {
                        Console.Out.WriteLine("[IAP] products received: " + productList.Count + " (" + this.productIDs.Length + ")");
                        foreach (IAPProduct product in productList)
                        {
                            Console.Out.WriteLine("[IAP]    " + product.productId + ": " + product.price);
                            this.database.SetPrice(product.productId, product.price, product.currencyCode);
                        }
                        wrotePriceIDs = true;
                    }
                    else
                    {
                        Console.Out.WriteLine("[IAP] no products received, probably no internet connection");
                    }

                    waitingOnNetworkResult = false;
                    // The retry wait is reset in both cases; it only matters while wrotePriceIDs
                    // is still false.
                    timeSinceLastProductIDRequest = timeBetweenProductRequests;
                });
            }
        }
    }

    public static void BuyNonConsumable(string productId, Action<bool> callback)
    {
        IAP.purchaseNonconsumableProduct(productId, (bool didSucceed, string error) =>
        {

            // if purchase successful send correct message
            if (didSucceed == true)
            {
                Console.Out.WriteLine("[IAP] purchasing non-consumable product " + productId + " result: " + didSucceed);
                callback(true);
            }

            // if purchase failed send incorrect message
            else
            {
                Console.Out.WriteLine("[IAP] error purchasing " + productId + ": " + error);
                callback(false);
            }
        });
    }

    public static void BuyConsumable(string productId, Action<bool> callback)
    {
        IAP.purchaseConsumableProduct(productId, (bool didSucceed, string error) =>
        {
            // if purchase successful send correct message
            if (didSucceed == true)
            {
                Console.Out.WriteLine("[IAP] purchasing consumable product " + productId + " result: " + didSucceed);
                callback(true);

                // The caller's callback runs before the consume pass.
                ConsumePurchases();
            }

            // if purchase failed send incorrect message
            else
            {
                Console.Out.WriteLine("[IAP] error purchasing " + productId + ": " + error);
                callback(false);
            }
        });
    }



    public static void RestoreTransactions(Action<string> callback)
    {
        // Forwards each restored product ID to the callback as the plugin reports it.
        IAP.restoreCompletedTransactions((string productID) =>
        {
            callback(productID);
        });
    }

    static void ConsumePurchases()
    {
        List<GooglePurchase> purchases = IAP.androidPurchasedItems;
        foreach (GooglePurchase p in purchases)
        {
			Debug.Log ("[ANDROID ONLY] Found purchased item '" + p.productId + "' - setting consumed");
            // Every item is logged, but only items whose developer payload is "consume" are
            // consumed.
            if (p.developerPayload.Equals("consume"))
            {
                GoogleIAB.consumeProduct(p.productId);
            }
        }
    }
}
