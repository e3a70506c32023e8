// Stand-in for Unity IAP (UnityEngine.Purchasing and UnityEngine.Purchasing.Security), a billing
// service: not rebuilt. The store answers on the next frame of the engine's loop; its prices come
// from the catalogue that the host part fills. It answers unpaid: a purchase fails and a restore
// finds nothing. Only a test may set it paid. The receipt validator always refuses, since the
// store's keys can't be had here.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text.Json;

namespace UnityEngine.Purchasing
{
	public enum ProductType
	{
		Consumable,
		NonConsumable,
	}

	public enum PurchaseProcessingResult
	{
		Complete,
		Pending,
	}

	public enum PurchaseFailureReason
	{
		PaymentDeclined,
	}

	public enum InitializationFailureReason
	{
		PurchasingUnavailable,
	}

	public static class AppleAppStore
	{
		public const string Name = "AppleAppStore";
	}

	public static class GooglePlay
	{
		public const string Name = "GooglePlay";
	}

	public class IDs : IEnumerable<KeyValuePair<string, string>>
	{
		private readonly List<KeyValuePair<string, string>> ids = new List<KeyValuePair<string, string>>();

		public void Add(string id, string store)
		{
			ids.Add(new KeyValuePair<string, string>(store, id));
		}

		public IEnumerator<KeyValuePair<string, string>> GetEnumerator()
		{
			return ids.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
	}

	public class StandardPurchasingModule
	{
		public static StandardPurchasingModule Instance()
		{
			return new StandardPurchasingModule();
		}
	}

	public class ConfigurationBuilder
	{
		internal readonly List<ProductDefinition> products = new List<ProductDefinition>();

		public static ConfigurationBuilder Instance(StandardPurchasingModule module)
		{
			return new ConfigurationBuilder();
		}

		/// <summary>
		/// The product type and the store ids are ignored in this stub, whereas Unity IAP keeps
		/// them in the product's definition.
		/// </summary>
		public ConfigurationBuilder AddProduct(string id, ProductType type, IDs storeIDs)
		{
			products.Add(new ProductDefinition { id = id });
			return this;
		}
	}

	public class ProductDefinition
	{
		public string id { get; internal set; }
	}

	public class ProductMetadata
	{
		public string localizedPriceString { get; internal set; }
		public decimal localizedPrice { get; internal set; }
		public string isoCurrencyCode { get; internal set; }
	}

	public class Product
	{
		public ProductDefinition definition { get; internal set; }
		public ProductMetadata metadata { get; internal set; }
		public bool availableToPurchase { get; internal set; }
		public string receipt { get; internal set; }
	}

	public class ProductCollection
	{
		public Product[] all { get; internal set; }

		public Product WithID(string id)
		{
			return Array.Find(all, product => product.definition.id == id);
		}
	}

	public class PurchaseEventArgs
	{
		public Product purchasedProduct { get; internal set; }
	}

	public interface IStoreExtension
	{
	}

	public interface IAppleExtensions : IStoreExtension
	{
		void RestoreTransactions(Action<bool> callback);
	}

	public interface IExtensionProvider
	{
		T GetExtension<T>() where T : IStoreExtension;
	}

	public interface IStoreController
	{
		ProductCollection products { get; }
		void InitiatePurchase(Product product);
	}

	public interface IStoreListener
	{
		void OnInitialized(IStoreController controller, IExtensionProvider extensions);
		void OnInitializeFailed(InitializationFailureReason error);
		PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs args);
		void OnPurchaseFailed(Product i, PurchaseFailureReason p);
	}

	public static class UnityPurchasing
	{
		// The store's catalogue: a price in dollars for each product id. The host part fills it.
		public static readonly Dictionary<string, decimal> catalogue = new Dictionary<string, decimal>();
		private const string currency = "USD";

		// Set by a test alone: the store then delivers each purchase with a receipt.
		internal static bool paid;

		public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
		{
			Store store = new Store(listener, builder);
			// Initialization in this stub always succeeds a frame later and never calls
			// OnInitializeFailed, unlike Unity IAP, which reports a failure when purchasing is
			// unavailable.
			EngineLoop.NextFrame(() => listener.OnInitialized(store, store));
		}

		private class Store : IStoreController, IExtensionProvider, IAppleExtensions
		{
			private readonly IStoreListener listener;

			public Store(IStoreListener listener, ConfigurationBuilder builder)
			{
				this.listener = listener;
				products = new ProductCollection();
				products.all = builder.products.ConvertAll(definition =>
				{
					decimal price;
					catalogue.TryGetValue(definition.id, out price);
					return new Product
					{
						definition = definition,
						availableToPurchase = true,
						metadata = new ProductMetadata
						{
							localizedPrice = price,
							isoCurrencyCode = currency,
							localizedPriceString = price.ToString("0.00", CultureInfo.InvariantCulture) + " " + currency,
						},
					};
				}).ToArray();
			}

			public ProductCollection products { get; private set; }

			public void InitiatePurchase(Product product)
			{
				EngineLoop.NextFrame(() =>
				{
					if (!paid)
					{
						listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined);
						return;
					}
					product.receipt = JsonSerializer.Serialize(new Dictionary<string, string>
					{
						{ "Store", "StandIn" },
						{ "TransactionID", Guid.NewGuid().ToString() },
						{ "Payload", string.Empty },
					});
					PurchaseProcessingResult result = listener.ProcessPurchase(new PurchaseEventArgs { purchasedProduct = product });
					Debug.Log("Store: purchase of " + product.definition.id + " is " + result);
				});
			}

			public T GetExtension<T>() where T : IStoreExtension
			{
				return (T)(object)this;
			}

			public void RestoreTransactions(Action<bool> callback)
			{
				EngineLoop.NextFrame(() => callback(false));
			}
		}
	}

	public static class MiniJson
	{
		// Objects become Dictionary<string, object>, arrays List<object>, numbers double.
		public static object JsonDecode(string json)
		{
			try
			{
				using (JsonDocument document = JsonDocument.Parse(json))
				{
					return Decode(document.RootElement);
				}
			}
			catch (JsonException)
			{
				return null;
			}
		}

		private static object Decode(JsonElement element)
		{
			switch (element.ValueKind)
			{
				case JsonValueKind.Object:
					Dictionary<string, object> members = new Dictionary<string, object>();
					foreach (JsonProperty property in element.EnumerateObject())
					{
						members[property.Name] = Decode(property.Value);
					}
					return members;
				case JsonValueKind.Array:
					List<object> items = new List<object>();
					foreach (JsonElement item in element.EnumerateArray())
					{
						items.Add(Decode(item));
					}
					return items;
				case JsonValueKind.String:
					return element.GetString();
				case JsonValueKind.Number:
					return element.GetDouble();
				case JsonValueKind.True:
					return true;
				case JsonValueKind.False:
					return false;
				default:
					return null;
			}
		}
	}
}

namespace UnityEngine.Purchasing.Security
{
	public interface IPurchaseReceipt
	{
		string productID { get; }
		DateTime purchaseDate { get; }
		string transactionID { get; }
	}

	public class IAPSecurityException : Exception
	{
	}

	public class InvalidReceiptDataException : IAPSecurityException
	{
	}

	public class CrossPlatformValidator
	{
		/// <summary>
		/// The keys and the bundle id are ignored in this stub; Unity IAP's validator uses them to
		/// check receipts.
		/// </summary>
		public CrossPlatformValidator(byte[] googlePublicKey, byte[] appleRootCert, string appBundleId)
		{
		}

		// With no store keys, no receipt can be checked, so every one is refused.
		public IPurchaseReceipt[] Validate(string unityIAPReceipt)
		{
			throw new IAPSecurityException();
		}
	}

	// A real project generates these from its own store accounts; there are none here.
	public static class GooglePlayTangle
	{
		public static byte[] Data()
		{
			return new byte[0];
		}
	}

	public static class AppleTangle
	{
		public static byte[] Data()
		{
			return new byte[0];
		}
	}
}
