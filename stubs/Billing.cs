// Stand-in for the Android in-app billing plugin (Google Play billing) that PurchaseManager uses.
// It connects, and answers every purchase unpaid: a failed BillingResult, nothing put in the inventory.
// Only a test may make it answer paid, by setting AndroidInAppPurchaseManager.AnswerPaidForTest.
// Answers come on a later frame, as the real ones do.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public enum GooglePurchaseState
{
	PURCHASED
}

public class GooglePurchaseTemplate
{
	public string OrderId = string.Empty;
	public string SKU = string.Empty;
	public string OriginalJson = string.Empty;
	public string Signature = string.Empty;
	public string Token = string.Empty;
	public string DeveloperPayload = string.Empty;
	// Milliseconds since 1970 (UTC).
	public long Time;
	public GooglePurchaseState State;
}

public class GoogleInventory
{
	public List<GooglePurchaseTemplate> Purchases = new List<GooglePurchaseTemplate>();
	// SKUs of the store's products: the stand-in knows none.
	public List<string> Products = new List<string>();
}

public class BillingResult
{
	public const int OK = 0;
	public const int USER_CANCELED = 1;

	public bool IsSuccess;
	public int Response;
	public string Message = string.Empty;
	public GooglePurchaseTemplate Purchase;

	public BillingResult(int response, string message, GooglePurchaseTemplate purchase = null)
	{
		IsSuccess = response == OK;
		Response = response;
		Message = message;
		Purchase = purchase;
	}
}

public class AndroidInAppPurchaseManager : MonoBehaviour
{
	// For tests only: the next purchase is answered paid (then it goes back to false).
	// Nothing outside the tests may set it.
	public static bool AnswerPaidForTest = false;

	public static event Action<BillingResult> ActionBillingSetupFinished;
	public static event Action<BillingResult> ActionRetrieveProducsFinished;
	public static event Action<BillingResult> ActionProductPurchased;
	public static event Action<BillingResult> ActionProductConsumed;

	private static AndroidInAppPurchaseManager _client;
	private static int _orders = 0;

	// One client on a DontDestroyOnLoad object, made again after an engine reset.
	public static AndroidInAppPurchaseManager Client
	{
		get
		{
			if (_client == null)
			{
				GameObject go = new GameObject("AndroidInAppPurchaseManager");
				DontDestroyOnLoad(go);
				_client = go.AddComponent<AndroidInAppPurchaseManager>();
			}
			return _client;
		}
	}

	public bool IsConnected { get; private set; }
	public GoogleInventory Inventory = new GoogleInventory();

	public void Connect()
	{
		Later(() =>
		{
			IsConnected = true;
			Answer(ActionBillingSetupFinished, new BillingResult(BillingResult.OK, "Billing set up (stand-in)"));
		});
	}

	public void RetrieveProducDetails()
	{
		Later(() => Answer(ActionRetrieveProducsFinished, new BillingResult(BillingResult.OK, "Products retrieved (stand-in)")));
	}

	public void Purchase(string SKU)
	{
		Debug.Log("Billing (stand-in): purchase " + SKU);
		Later(() =>
		{
			if (!AnswerPaidForTest)
			{
				Answer(ActionProductPurchased, new BillingResult(BillingResult.USER_CANCELED, "Not paid (billing stand-in)"));
				return;
			}

			AnswerPaidForTest = false;
			++_orders;
			GooglePurchaseTemplate p = new GooglePurchaseTemplate();
			p.OrderId = "GPA.TEST-" + _orders.ToString("D4");
			p.SKU = SKU;
			p.Token = "test-token-" + _orders;
			p.Time = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
			p.State = GooglePurchaseState.PURCHASED;
			p.OriginalJson = "{\"orderId\":\"" + p.OrderId + "\",\"productId\":\"" + SKU + "\",\"purchaseTime\":" + p.Time
				+ ",\"purchaseState\":0,\"purchaseToken\":\"" + p.Token + "\"}";
			p.Signature = "test-signature-" + _orders;
			Inventory.Purchases.Add(p);
			Answer(ActionProductPurchased, new BillingResult(BillingResult.OK, "Paid (test)", p));
		});
	}

	public void Consume(string SKU)
	{
		Later(() =>
		{
			GooglePurchaseTemplate p = Inventory.Purchases.Find(x => x.SKU == SKU && x.State == GooglePurchaseState.PURCHASED);
			Inventory.Purchases.Remove(p);
			Answer(ActionProductConsumed, new BillingResult(BillingResult.OK, "Consumed: " + SKU, p));
		});
	}

	private static void Answer(Action<BillingResult> handlers, BillingResult result)
	{
		if (handlers != null)
			handlers(result);
	}

	private void Later(Action answer)
	{
		StartCoroutine(AnswerLater(answer));
	}

	private IEnumerator AnswerLater(Action answer)
	{
		yield return null;
		answer();
	}
}
