// Stand-in for the Unibill billing plug-in (Unibiller, UnibillState, UnibillError, PurchasableItem).
// No store exists on this machine: a purchase is answered unpaid (onPurchaseFailed) unless the host
// pays for it (hostPaidPurchases). The virtual currency ledger works for real and is kept in
// PlayerPrefs, as the plug-in keeps it.
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

public enum UnibillState
{
	SUCCESS,
	SUCCESS_WITH_ERRORS,
	CRITICAL_ERROR
}

// The plug-in's error list; this stand-in initialises without errors, so it names none.
public enum UnibillError
{
}

public class PurchasableItem
{
	public string Id { get; private set; }
	public string localizedTitle { get; private set; }
	public string localizedPriceString { get; private set; }
	// What a purchase of this item credits, by currency.
	internal readonly Dictionary<string, decimal> currencyAmounts = new Dictionary<string, decimal>();

	public PurchasableItem(string id, string title, string price)
	{
		Id = id;
		localizedTitle = title;
		localizedPriceString = price;
	}
}

public static class Unibiller
{
	public static event Action<UnibillState> onBillerReady;
	public static event Action<PurchasableItem> onPurchaseComplete;
	public static event Action<PurchasableItem> onPurchaseFailed;
	public static event Action<PurchasableItem> onPurchaseCancelled;

	/// <summary>Host-facing: how many coming purchases the store answers as paid. Only a test sets it.</summary>
	public static int hostPaidPurchases;

	// The game's inventory as the plug-in's inventory asset holds it: six crystal packs.
	private static readonly List<PurchasableItem> _items = new List<PurchasableItem>();
	private static bool _ready;

	static Unibiller()
	{
		AddCrystalPack("com.zenriro.wop.crystalpack_3_usd", 30, "$3.00");
		AddCrystalPack("com.zenriro.wop.crystalpack_5_usd", 55, "$5.00");
		AddCrystalPack("com.zenriro.wop.crystalpack_10_usd", 120, "$10.00");
		AddCrystalPack("com.zenriro.wop.crystalpack_20_usd", 260, "$20.00");
		AddCrystalPack("com.zenriro.wop.crystalpack_50_usd", 700, "$50.00");
		AddCrystalPack("com.zenriro.wop.crystalpack_100_usd", 1500, "$100.00");
	}

	private static void AddCrystalPack(string id, int crystals, string price)
	{
		var item = new PurchasableItem(id, crystals + " crystals", price);
		item.currencyAmounts["crystal"] = crystals;
		_items.Add(item);
	}

	public static UnibillError[] Errors
	{
		get { return new UnibillError[0]; }
	}

	public static void Initialise()
	{
		_ready = true;
		if (onBillerReady != null)
			onBillerReady(UnibillState.SUCCESS);
	}

	public static PurchasableItem GetPurchasableItemById(string unibillPurchasableId)
	{
		return _items.Find(item => item.Id == unibillPurchasableId);
	}

	public static void initiatePurchase(PurchasableItem purchasable)
	{
		if (purchasable == null)
		{
			Debug.LogError("Unibiller: initiatePurchase with a null item");
			return;
		}
		if (!_ready || hostPaidPurchases <= 0)
		{
			Debug.Log("Unibiller: purchase of " + purchasable.Id + " not paid");
			if (onPurchaseFailed != null)
				onPurchaseFailed(purchasable);
			return;
		}
		hostPaidPurchases--;
		foreach (var amount in purchasable.currencyAmounts)
			CreditBalance(amount.Key, amount.Value);
		if (onPurchaseComplete != null)
			onPurchaseComplete(purchasable);
	}

	public static decimal GetCurrencyAmountByItemId(string currencyIdentifier, string itemId)
	{
		var item = GetPurchasableItemById(itemId);
		decimal amount;
		return item != null && item.currencyAmounts.TryGetValue(currencyIdentifier, out amount) ? amount : 0;
	}

	public static decimal GetCurrencyBalance(string currencyIdentifier)
	{
		var stored = PlayerPrefs.GetString(BalanceKey(currencyIdentifier), "0");
		return decimal.Parse(stored, CultureInfo.InvariantCulture);
	}

	public static void CreditBalance(string currencyIdentifier, decimal amount)
	{
		SetBalance(currencyIdentifier, GetCurrencyBalance(currencyIdentifier) + amount);
	}

	/// <summary>Debits only when the balance covers the amount; returns whether it did.</summary>
	public static bool DebitBalance(string currencyIdentifier, decimal amount)
	{
		var balance = GetCurrencyBalance(currencyIdentifier);
		if (balance < amount)
			return false;
		SetBalance(currencyIdentifier, balance - amount);
		return true;
	}

	private static string BalanceKey(string currencyIdentifier)
	{
		return "unibill.currency." + currencyIdentifier;
	}

	private static void SetBalance(string currencyIdentifier, decimal balance)
	{
		PlayerPrefs.SetString(BalanceKey(currencyIdentifier), balance.ToString(CultureInfo.InvariantCulture));
		PlayerPrefs.Save();
	}

	/// <summary>Host-facing: forgets the handlers, the readiness and the paid purchases (the ledger stays in PlayerPrefs).</summary>
	public static void HostReset()
	{
		onBillerReady = null;
		onPurchaseComplete = null;
		onPurchaseFailed = null;
		onPurchaseCancelled = null;
		hostPaidPurchases = 0;
		_ready = false;
	}
}
