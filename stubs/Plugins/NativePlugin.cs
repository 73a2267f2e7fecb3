// Stand-in for the game's native billing bridge NativePlugin (the store's in-app purchase). Plain and
// unpaid: initPayment accepts what it is given; requestProduct reports each requested product with a
// price; requestPayment ends cancelled, with no receipt and no signature. Only a test's own call
// setting TestAnswersPaid (internal, seen by the Game.Tests assembly alone) makes a payment answer
// paid, with a receipt made up for that test.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("Game.Tests")]

public static class NativePlugin
{
	public enum eStatus
	{
		eNone,
		eProcessing,
		eSuccess,
		eFailed,
	}

	// The product request reports the same status under these names.
	public static class eRequestStatus
	{
		public const eStatus PROCESS = eStatus.eProcessing;
		public const eStatus FAILED = eStatus.eFailed;
	}

	public enum eError
	{
		eNone,
		eSuccess,
		eCanceled,
		eTimeOut,
		eItemAlreadyOwned,
		eNotLogin,
		eNotifyFailed,
	}

	const string PRICE = "$0.99";
	const string CURRENCY_CODE = "USD";

	static readonly HashSet<string> s_Products = new HashSet<string>();
	static eStatus s_Status = eStatus.eNone;
	static eError s_Error = eError.eNone;
	static string s_Receipt = string.Empty;
	static string s_Signature = string.Empty;

	// Off unless a test turns it on for itself.
	internal static bool TestAnswersPaid { get; set; }

	public static void initPayment(string key)
	{
	}

	public static bool requestProduct(string[] productIds)
	{
		foreach (string id in productIds)
		{
			s_Products.Add(id);
		}
		s_Status = eStatus.eSuccess;
		return true;
	}

	public static eStatus getRequestStatus()
	{
		return s_Status;
	}

	// Empty for a product never requested.
	public static string getPrice(string productId)
	{
		return s_Products.Contains(productId) ? PRICE : string.Empty;
	}

	public static string getCurrencyCode(string productId)
	{
		return s_Products.Contains(productId) ? CURRENCY_CODE : string.Empty;
	}

	public static bool requestPayment(string productId, string token)
	{
		if (TestAnswersPaid)
		{
			s_Status = eStatus.eSuccess;
			s_Error = eError.eSuccess;
			s_Receipt = "{\"orderId\":\"TEST-" + Guid.NewGuid().ToString("N") + "\",\"productId\":\"" + productId + "\",\"developerPayload\":\"" + token + "\"}";
			s_Signature = "TEST";
			return true;
		}
		s_Status = eStatus.eFailed;
		s_Error = eError.eCanceled;
		return true;
	}

	public static eError getErrorCode()
	{
		return s_Error;
	}

	public static string getReceipt()
	{
		return s_Receipt;
	}

	public static string getSigneture()
	{
		return s_Signature;
	}

	public static void resetReceiptData()
	{
		s_Error = eError.eNone;
		s_Receipt = string.Empty;
		s_Signature = string.Empty;
	}
}
