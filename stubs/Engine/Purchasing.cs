// Stand-in for Unity IAP (UnityEngine.Purchasing): the store answers every purchase unpaid. Only a test's own
// call, UnityPurchasing.DeliverPaidPurchase, delivers a paid purchase.
using System;
using System.Collections.Generic;

namespace UnityEngine.Purchasing {
	/// <summary>
	/// Products added to the builder become purchasable at once and a purchase through the store
	/// always fails, so only DeliverPaidPurchase reaches ProcessPurchase; only the Consumable
	/// product type is defined, unlike Unity IAP, which also has NonConsumable and Subscription.
	/// </summary>
	public enum ProductType { Consumable }
	public enum PurchaseProcessingResult { Complete, Pending }
	public enum InitializationFailureReason { }
	public enum PurchaseFailureReason { UserCancelled }

	public interface IPurchasingModule { }
	public interface IExtensionProvider { }
	public interface IStoreController {
		ProductCollection products { get; }
		void InitiatePurchase(Product product);
	}
	public interface IStoreListener {
		void OnInitialized(IStoreController controller, IExtensionProvider extensions);
		void OnInitializeFailed(InitializationFailureReason error);
		PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);
		void OnPurchaseFailed(Product product, PurchaseFailureReason reason);
	}

	public class ProductDefinition {
		public ProductDefinition(string id, ProductType type) { this.id = id; this.type = type; }
		public string id { get; }
		public ProductType type { get; }
	}

	public class Product {
		internal Product(ProductDefinition definition) { this.definition = definition; }
		public ProductDefinition definition { get; }
		/// <summary>
		/// Always true in this stub; in Unity IAP it reflects what the store reports for the
		/// product.
		/// </summary>
		public bool availableToPurchase => true;
		public string transactionID { get; internal set; }
		public string receipt { get; internal set; }
	}

	public class ProductCollection {
		internal readonly List<Product> list = new List<Product>();
		public Product WithID(string id) => list.Find(p => p.definition.id == id);
	}

	public class PurchaseEventArgs {
		internal PurchaseEventArgs(Product product) { purchasedProduct = product; }
		public Product purchasedProduct { get; }
	}

	public class StandardPurchasingModule : IPurchasingModule {
		public static StandardPurchasingModule Instance() => new StandardPurchasingModule();
	}

	public class ConfigurationBuilder {
		internal readonly List<ProductDefinition> products = new List<ProductDefinition>();
		public static ConfigurationBuilder Instance(IPurchasingModule first, params IPurchasingModule[] rest) => new ConfigurationBuilder();
		public ConfigurationBuilder AddProduct(string id, ProductType type) { products.Add(new ProductDefinition(id, type)); return this; }
	}

	public static class UnityPurchasing {
		static IStoreListener listener;
		static Store store;

		sealed class Store : IStoreController, IExtensionProvider {
			public ProductCollection products { get; } = new ProductCollection();
			/// <summary>Unpaid: OnPurchaseFailed(UserCancelled), raised in the next EngineLoop.Step.</summary>
			public void InitiatePurchase(Product product) {
				IStoreListener l = listener;
				EngineLoop.posted.Enqueue(() => l.OnPurchaseFailed(product, PurchaseFailureReason.UserCancelled));
			}
		}

		/// <summary>Calls listener.OnInitialized at once with the products added to the builder.</summary>
		public static void Initialize(IStoreListener storeListener, ConfigurationBuilder builder) {
			listener = storeListener;
			store = new Store();
			foreach (ProductDefinition d in builder.products) store.products.list.Add(new Product(d));
			listener.OnInitialized(store, store);
		}

		/// <summary>Test only: the store delivers a paid purchase of productId; returns the listener's answer.</summary>
		public static PurchaseProcessingResult DeliverPaidPurchase(string productId, string transactionId, string receipt) {
			if (listener == null) throw new InvalidOperationException("UnityPurchasing.Initialize was not called");
			var product = new Product(store.products.WithID(productId)?.definition ?? new ProductDefinition(productId, ProductType.Consumable)) { transactionID = transactionId, receipt = receipt };
			return listener.ProcessPurchase(new PurchaseEventArgs(product));
		}

		internal static void Clear() { listener = null; store = null; }
	}
}
