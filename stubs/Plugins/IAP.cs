// Stand-in for the Prime31 IAP Combo plugin (IAP, IAPProduct, GooglePurchase, GoogleIAB). There is
// no store: a purchase answers unpaid unless a test called IAP.SetNextPurchaseResult(true) first;
// product data lists only the products a test put in IAP.products.
using System;
using System.Collections.Generic;

public static class IAP
{
	public static readonly List<IAPProduct> products = new List<IAPProduct>();
	internal static readonly List<GooglePurchase> owned = new List<GooglePurchase>();
	public static readonly List<string> purchaseRequests = new List<string>();

	static bool nextPurchasePaid;

	public static List<GooglePurchase> androidPurchasedItems { get { return new List<GooglePurchase>(owned); } }

	public static void SetNextPurchaseResult(bool paid)
	{
		nextPurchasePaid = paid;
	}

	public static void init(string androidPublicKey) { }

	public static void requestProductData(string[] iosProductIdentifiers, string[] androidSkus, Action<List<IAPProduct>> completionHandler)
	{
		// Only androidSkus are matched and iosProductIdentifiers is ignored, as on Android; the
		// plugin uses the iOS identifiers when running on iOS.
		completionHandler(products.FindAll(p => Array.IndexOf(androidSkus, p.productId) >= 0));
	}

	public static void purchaseConsumableProduct(string productId, Action<bool, string> completionHandler)
	{
		Purchase(productId, "consume", completionHandler);
	}

	public static void purchaseNonconsumableProduct(string productId, Action<bool, string> completionHandler)
	{
		Purchase(productId, "", completionHandler);
	}

	static void Purchase(string productId, string developerPayload, Action<bool, string> completionHandler)
	{
		purchaseRequests.Add(productId);
		bool paid = nextPurchasePaid;
		nextPurchasePaid = false;
		if (!paid)
		{
			completionHandler(false, "billing unavailable: purchase not paid");
			return;
		}
		owned.Add(new GooglePurchase { productId = productId, developerPayload = developerPayload });
		completionHandler(true, null);
	}

	public static void restoreCompletedTransactions(Action<string> completionHandler)
	{
		foreach (GooglePurchase p in androidPurchasedItems)
			completionHandler(p.productId);
	}
}

public class IAPProduct
{
	public string productId;
	public string price;
	public string currencyCode;
}

public class GooglePurchase
{
	public string productId;
	public string developerPayload;
}

public static class GoogleIAB
{
	public static readonly List<string> consumed = new List<string>();

	public static void consumeProduct(string sku)
	{
		consumed.Add(sku);
		IAP.owned.RemoveAll(p => p.productId == sku);
	}
}
