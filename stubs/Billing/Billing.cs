// Stand-in for the in-app billing plugin (store not available here): nothing is paid unless a test calls SetPaid.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Microtransactions
{
	public class BuyProductResult
	{
		public bool success;
	}

	public class RestoreResult
	{
		public bool success;
	}

	public class RestoredProductHandler
	{
		public List<string> restoredProductNames;
	}

	public class ProductData
	{
		public string ProductId;
	}

	public class ProductDataResult
	{
		public List<ProductData> result = new List<ProductData>();
	}

	public class Billing
	{
		// Products the account owns: a test's SetPaid puts them here, a consumable purchase or
		// ConsumeProduct takes them out.
		// A list, so that a new start in the same process begins with nothing paid.
		static List<string> owned = new List<string>();

		public static void SetPaid(string productId) { if (!owned.Contains(productId)) owned.Add(productId); }

		public void BuyProduct(string productId, Action<BuyProductResult> callback) => BuyProduct(productId, false, callback);

		public void BuyProduct(string productId, bool consumable, Action<BuyProductResult> callback)
		{
			bool paid = consumable ? owned.Remove(productId) : owned.Contains(productId);
			Debug.Log("Billing.BuyProduct: " + productId + (consumable ? " (consumable)" : "") + (paid ? " paid" : " unpaid"));
			callback(new BuyProductResult { success = paid });
		}

		// Hands the owned products to the handler, then reports whether any were found.
		public void RestorePurchases(Action<RestoreResult> result, Action<RestoredProductHandler> handler)
		{
			var found = new RestoredProductHandler { restoredProductNames = new List<string>(owned) };
			Debug.Log("Billing.RestorePurchases: " + found.restoredProductNames.Count + " found");
			if (found.restoredProductNames.Count > 0) handler(found);
			result(new RestoreResult { success = found.restoredProductNames.Count > 0 });
		}

		public void RequestProductData(List<string> products, Action<ProductDataResult> callback)
		{
			Debug.Log("Billing.RequestProductData: " + products.Count + " products");
			var data = new ProductDataResult();
			foreach (string id in products) data.result.Add(new ProductData { ProductId = id });
			callback(data);
		}

		public void ConsumeProduct(string productId, Action<BuyProductResult> callback)
		{
			bool had = owned.Remove(productId);
			Debug.Log("Billing.ConsumeProduct: " + productId + (had ? " consumed" : " not owned"));
			callback(new BuyProductResult { success = had });
		}
	}
}
