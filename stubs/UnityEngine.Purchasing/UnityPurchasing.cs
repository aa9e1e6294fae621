// Stand-in for the UnityEngine.Purchasing store: initialises at once with the registered products and declines every purchase; it never charges. Only a test's own call to UnityPurchasing.PayForTest makes a purchase go through.
using System;
using System.Collections.Generic;

namespace UnityEngine.Purchasing
{
	public interface IStoreListener
	{
		void OnInitialized(IStoreController controller, IExtensionProvider extensions);
		void OnInitializeFailed(InitializationFailureReason error);
		PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);
		void OnPurchaseFailed(Product i, PurchaseFailureReason p);
	}

	public interface IStoreController
	{
		ProductCollection products { get; }
		void InitiatePurchase(Product product);
		void InitiatePurchase(string productId);
	}

	public interface IAppleExtensions
	{
		void RestoreTransactions(Action<bool> callback);
	}

	public interface IExtensionProvider
	{
		T GetExtension<T>() where T : class;
	}

	public class PurchaseEventArgs
	{
		public Product purchasedProduct { get; }

		internal PurchaseEventArgs(Product purchasedProduct)
		{
			this.purchasedProduct = purchasedProduct;
		}
	}

	public class StandardPurchasingModule
	{
		static readonly StandardPurchasingModule s_instance = new StandardPurchasingModule();

		public static StandardPurchasingModule Instance()
		{
			return s_instance;
		}
	}

	public class ConfigurationBuilder
	{
		internal readonly List<Product> products = new List<Product>();

		public static ConfigurationBuilder Instance(StandardPurchasingModule module)
		{
			return new ConfigurationBuilder();
		}

		/// <summary>
		/// storeIDs is ignored, so each product keeps only its own id; Unity maps that id to each
		/// store's own ID.
		/// </summary>
		public ConfigurationBuilder AddProduct(string id, ProductType type, IDs storeIDs = null)
		{
			products.Add(new Product(new ProductDefinition(id, type)));
			return this;
		}
	}

	public class UnityPurchasing
	{
		static IStoreListener s_listener;
		static StoreStandIn s_store;

		public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
		{
			s_listener = listener;
			s_store = new StoreStandIn(listener, new ProductCollection(builder.products));
			listener.OnInitialized(s_store, s_store);
		}

		// Test-only: pays for the product as a completed store purchase would. Nothing else in the stand-in pays.
		public static PurchaseProcessingResult PayForTest(string productId)
		{
			Product product = s_store?.products.WithID(productId) ?? throw new ArgumentException("No initialised product " + productId);
			return s_listener.ProcessPurchase(new PurchaseEventArgs(product));
		}

		class StoreStandIn : IStoreController, IExtensionProvider, IAppleExtensions
		{
			readonly IStoreListener m_Listener;

			public StoreStandIn(IStoreListener listener, ProductCollection products)
			{
				m_Listener = listener;
				this.products = products;
			}

			public ProductCollection products { get; }

			public void InitiatePurchase(Product product)
			{
				m_Listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined);
			}

			public void InitiatePurchase(string productId)
			{
				InitiatePurchase(products.WithID(productId));
			}

			public T GetExtension<T>() where T : class
			{
				return this as T;
			}

			public void RestoreTransactions(Action<bool> callback)
			{
				// Always reports failure; on Apple, Unity replays each restored purchase through
				// ProcessPurchase before the callback.
				callback(false);
			}
		}
	}
}
