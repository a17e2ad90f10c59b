/*
 * Wraps Unity IAP behind static calls. Initialize stores the product table and callback and
 * registers those products with UnityPurchasing, whose PurchaseListener forwards each store event
 * back into Pay. The store controller and extension provider arrive only through StoreInitialized,
 * so BuyProduct returns false until that asynchronous step has run. Purchase results reach the
 * caller through the one PurchaseCallback, where an empty transaction id marks a purchase that
 * failed or was not accepted.
 */
using System;
using System.Collections.Generic;
using System.Runtime;
using UnityEngine.Purchasing;

public static class Pay {
	[NonSerialized]
	private static UnityEngine.Purchasing.IStoreController storeController;
	[NonSerialized]
	private static UnityEngine.Purchasing.IExtensionProvider extensionProvider;
	
	[NonSerialized]
	private static PurchaseCallback purchaseCallback;
	
	[NonSerialized]
	private static Dictionary<string, ProductType> products = new Dictionary<string, ProductType>();
	
	/// <summary>
	/// Null arguments leave the previous table and callback in place. A later call replaces both
	/// but registers no new products once the store is initialized, because InitializePurchasing
	/// returns early.
	/// </summary>
	public static void Initialize(Dictionary<string, ProductType> productList, PurchaseCallback callback)  {
		if (productList == null || callback == null) return;
		products = productList;
		purchaseCallback = callback;
		InitializePurchasing();
	}
	
	public static void Shutdown()  {
		
	}
	
	/// <summary>
	/// True only means the purchase was started; its outcome arrives later through HandlePurchase
	/// or HandlePurchaseFailure. Unknown or unavailable ids return false.
	/// </summary>
	public static bool BuyProduct(string productId)  {
		if (IsInitialized()) {
			UnityEngine.Purchasing.Product product = storeController.products.WithID(productId);
			
			if (product != null && product.availableToPurchase) {
				storeController.InitiatePurchase(product);
				return true;
			}
		}
		
		return false;
	}
	
	private static bool IsInitialized()  {
		bool initialized = storeController != null;
		if (initialized) initialized = extensionProvider != null;
		return initialized;
	}
	
	private static void InitializePurchasing()  {
		if (IsInitialized()) return;
		UnityEngine.Purchasing.ConfigurationBuilder builder = UnityEngine.Purchasing.ConfigurationBuilder.Instance(UnityEngine.Purchasing.StandardPurchasingModule.Instance());
		
		foreach(KeyValuePair<string, UnityEngine.Purchasing.ProductType> entry in products) {
			builder.AddProduct(entry.Key, entry.Value);
		}
		
		UnityEngine.Purchasing.UnityPurchasing.Initialize(new PurchaseListener(), builder);
	}

	public static void StoreInitialized(UnityEngine.Purchasing.IStoreController controller, UnityEngine.Purchasing.IExtensionProvider extensions)  {
		storeController = controller;
		extensionProvider = extensions;
	}
	
	public static void StoreInitializeFailed(UnityEngine.Purchasing.InitializationFailureReason reason)  {

	}
	
	/// <summary>
	/// Returns Complete only when the transaction id is non-empty, the product is in the registered
	/// table and the callback accepts the receipt. Otherwise the callback is called with an empty
	/// transaction id and receipt, and the store keeps the purchase Pending.
	/// </summary>
	public static PurchaseProcessingResult HandlePurchase(UnityEngine.Purchasing.PurchaseEventArgs args)  {
		string productId = args.purchasedProduct.definition.id;
		string transactionId = args.purchasedProduct.transactionID;
		PurchaseProcessingResult result;
		
		if (transactionId != string.Empty && transactionId != null && products.ContainsKey(productId) && purchaseCallback != null && purchaseCallback(productId, transactionId, args.purchasedProduct.receipt)) result = PurchaseProcessingResult.Complete; else {
			if (purchaseCallback != null) purchaseCallback(productId, string.Empty, string.Empty);
			result = PurchaseProcessingResult.Pending;
		}
		
		return result;
	}
	
	public static void HandlePurchaseFailure(Product product, PurchaseFailureReason reason)  {
		if (purchaseCallback != null) purchaseCallback(product.definition.id, string.Empty, string.Empty);
	}
}

/// <summary>
/// Stateless adapter that hands each IStoreListener event to the matching static method on Pay.
/// </summary>
[Serializable]
public class PurchaseListener: IStoreListener {
	public PurchaseListener()  {
		
	}
	
	public virtual void OnInitialized(UnityEngine.Purchasing.IStoreController controller, UnityEngine.Purchasing.IExtensionProvider extensions) => Pay.StoreInitialized(controller, extensions);
	public virtual void OnInitializeFailed(InitializationFailureReason reason) => Pay.StoreInitializeFailed(reason);
	public virtual PurchaseProcessingResult ProcessPurchase(UnityEngine.Purchasing.PurchaseEventArgs args) => Pay.HandlePurchase(args);
	public virtual void OnPurchaseFailed(UnityEngine.Purchasing.Product product, UnityEngine.Purchasing.PurchaseFailureReason reason) => Pay.HandlePurchaseFailure(product, reason);
}
