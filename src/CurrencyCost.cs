/*
 * Serializable price records: CurrencyCost pairs a currency with a cost and a purchased amount,
 * and CurrencyList groups an array of them.
 */
using System;
using ZaldaRen;
using CustomUtils;
using DataField;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;
using SomaSimulator;
using Random = UnityEngine.Random;


[System.Serializable]
public class CurrencyList
{
	public CurrencyCost[] items;
}

[System.Serializable]
public class CurrencyCost
{
	public Currency currency;
	public int cost;
	/// <summary>
	/// Quantity granted for the cost; Store.BuyBoosts adds it to the matching boost count.
	/// </summary>
	public int amountPurchased;

	public CurrencyCost()
	{

	}

	public CurrencyCost(Currency currency, int cost, int amountPurchased)
	{
		this.currency = currency;
		this.cost = cost;
		this.amountPurchased = amountPurchased;
	}
}
