// Stands in for UnityEngine.Purchasing (Unity IAP, 2016: the billing service of the app stores).
// No store is reached and nothing is ever paid. UnityPurchasing.Initialize answers OnInitialized at
// once with a controller that holds the products the ConfigurationBuilder named, all available, each
// priced with the placeholder "$0.99". InitiatePurchase answers at once with
// OnPurchaseFailed(product, PaymentDeclined) (PurchasingUnavailable when the device is offline);
// only when a test has set UnityPurchasing.testPays does it pay, and then ProcessPurchase runs with
// a placeholder receipt. The Apple extension's RestoreTransactions answers true and restores nothing.
//
// Stand-in only (not in Unity IAP), for tests alone (the start never sets it):
//   UnityPurchasing.testPays   bool, default false; true makes purchases pay (Engine.Reset clears it).
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Purchasing.Extension;

namespace UnityEngine.Purchasing {

	public interface IStoreListener {
		void OnInitialized(IStoreController controller, IExtensionProvider extensions);
		void OnInitializeFailed(InitializationFailureReason error);
		PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);
		void OnPurchaseFailed(Product i, PurchaseFailureReason p);
	}

	public interface IStoreController {
		ProductCollection products { get; }
		void InitiatePurchase(Product product);
	}

	public interface IExtensionProvider {
		T GetExtension<T>() where T : class;
	}

	public interface IAppleExtensions {
		void RestoreTransactions(Action<bool> callback);
	}

	public interface IGooglePlayConfiguration {
		void SetPublicKey(string key);
	}

	public enum ProductType { Consumable, NonConsumable }

	public enum PurchaseProcessingResult { Complete }

	// No reason is ever given: the stand-in always initializes.
	public enum InitializationFailureReason { }

	public enum PurchaseFailureReason { PurchasingUnavailable, PaymentDeclined }

	public class ProductDefinition {
		public string id { get; private set; }
		public string storeSpecificId { get; private set; }

		internal ProductDefinition(string id, string storeSpecificId) {
			this.id = id;
			this.storeSpecificId = storeSpecificId;
		}
	}

	public class ProductMetadata {
		public string localizedPriceString { get; private set; }

		internal ProductMetadata(string price) {
			localizedPriceString = price;
		}
	}

	public class Product {
		public ProductDefinition definition { get; private set; }
		public ProductMetadata metadata { get; private set; }
		public bool availableToPurchase { get; private set; }
		public string receipt { get; internal set; }

		internal Product(ProductDefinition definition) {
			this.definition = definition;
			metadata = new ProductMetadata("$0.99");
			availableToPurchase = true;
		}
	}

	public class ProductCollection {
		readonly List<Product> all;

		internal ProductCollection(List<Product> all) {
			this.all = all;
		}

		public Product WithID(string id) {
			return all.FirstOrDefault(p => p.definition.id == id);
		}
	}

	public class PurchaseEventArgs {
		public Product purchasedProduct { get; private set; }

		internal PurchaseEventArgs(Product purchasedProduct) {
			this.purchasedProduct = purchasedProduct;
		}
	}

	// Store-specific ids of one product, each with its store: new IDs { { "store_product_id", "GooglePlay" } }.
	public class IDs : Dictionary<string, string> {
	}

	public class StandardPurchasingModule : IPurchasingModule {
		public static StandardPurchasingModule Instance() {
			return new StandardPurchasingModule();
		}
	}

	public class ConfigurationBuilder {
		internal readonly List<ProductDefinition> products = new List<ProductDefinition>();

		public static ConfigurationBuilder Instance(IPurchasingModule module) {
			return new ConfigurationBuilder();
		}

		public ConfigurationBuilder AddProduct(string id, ProductType type, IDs storeIDs) {
			products.Add(new ProductDefinition(id, storeIDs.Keys.FirstOrDefault() ?? id));
			return this;
		}

		public T Configure<T>() where T : class {
			return new Store() as T;
		}
	}

	public static class UnityPurchasing {

		public static bool testPays;

		static UnityPurchasing() {
			Engine.AddResetHook(() => testPays = false);
		}

		public static void Initialize(IStoreListener listener, ConfigurationBuilder builder) {
			Store store = new Store();
			store.listener = listener;
			store.products = new ProductCollection(builder.products.Select(d => new Product(d)).ToList());
			listener.OnInitialized(store, store);
		}
	}

	// The store: controller, extension provider, Apple extensions and Google Play configuration in one.
	class Store : IStoreController, IExtensionProvider, IAppleExtensions, IGooglePlayConfiguration {
		internal IStoreListener listener;

		public ProductCollection products { get; internal set; }

		public void InitiatePurchase(Product product) {
			if (!Engine.online) {
				listener.OnPurchaseFailed(product, PurchaseFailureReason.PurchasingUnavailable);
			} else if (!UnityPurchasing.testPays) {
				listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined);
			} else {
				product.receipt = "{\"Store\":\"StandIn\",\"Payload\":\"\"}";
				listener.ProcessPurchase(new PurchaseEventArgs(product));
			}
		}

		public T GetExtension<T>() where T : class {
			return this as T;
		}

		public void RestoreTransactions(Action<bool> callback) {
			callback(true);
		}

		public void SetPublicKey(string key) {
		}
	}
}
