// Stands in for Unity IAP (UnityEngine.Purchasing): the game's catalog from Resources, and a billing service that declines every purchase unless a test approves it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Text;
using UnityEngine.Events;
using UnityEngine.UI;

namespace UnityEngine.Purchasing {
    public enum ProductType { Consumable, NonConsumable, Subscription }

    public enum PurchaseFailureReason {
        PurchasingUnavailable, ExistingPurchasePending, ProductUnavailable, SignatureInvalid,
        UserCancelled, PaymentDeclined, DuplicateTransaction, Unknown
    }

    [DataContract]
    public class LocalizedProductDescription {
        [DataMember(Name = "title")] public string Title;
        [DataMember(Name = "description")] public string Description;
    }

    [DataContract]
    public class ProductCatalogItem {
        [DataMember] public string id;
        [DataMember] public ProductType type;
        [DataMember] public LocalizedProductDescription defaultDescription;
    }

    [DataContract]
    public class ProductCatalog {
        [DataMember(Name = "products")] private List<ProductCatalogItem> products;

        public ICollection<ProductCatalogItem> allProducts {
            get { return products ?? (products = new List<ProductCatalogItem>()); }
        }

        // Reads Resources/IAPProductCatalog.json; no catalog gives an empty one.
        public static ProductCatalog LoadDefaultCatalog() {
            TextAsset asset = Resources.Load<TextAsset>("IAPProductCatalog");
            if (asset == null) return new ProductCatalog();
            using (var stream = new MemoryStream(Encoding.UTF8.GetBytes(asset.text)))
                return (ProductCatalog)new DataContractJsonSerializer(typeof(ProductCatalog)).ReadObject(stream);
        }
    }

    public class ProductDefinition {
        public string id { get; private set; }
        public ProductType type { get; private set; }
        public ProductDefinition(string id, ProductType type) { this.id = id; this.type = type; }
    }

    public class Product {
        public ProductDefinition definition { get; private set; }
        public Product(ProductDefinition definition) { this.definition = definition; }
    }

    public class IAPButton : MonoBehaviour {
        [Serializable] public class OnPurchaseCompletedEvent : UnityEvent<Product> { }
        [Serializable] public class OnPurchaseFailedEvent : UnityEvent<Product, PurchaseFailureReason> { }

        public string productId;
        public ProductType buttonType;
        public OnPurchaseCompletedEvent onPurchaseComplete = new OnPurchaseCompletedEvent();
        public OnPurchaseFailedEvent onPurchaseFailed = new OnPurchaseFailedEvent();

        private static bool approveNext;

        // Stand-in: the next purchase (any button) is paid; one-shot.
        public static void ApproveNextPurchase() {
            approveNext = true;
        }

        void Start() {
            Button button = GetComponent<Button>();
            if (button != null) button.onClick.AddListener(PurchaseProduct);
        }

        void PurchaseProduct() {
            bool paid = approveNext;
            approveNext = false;
            // The product is built from productId alone, with no catalog lookup, receipt or
            // transaction id, while Unity IAP fails a product it does not know with
            // ProductUnavailable.
            var product = new Product(new ProductDefinition(productId, buttonType));
            // The store answers at the next frame.
            EngineHost.Post(() => {
                if (paid) onPurchaseComplete.Invoke(product);
                else onPurchaseFailed.Invoke(product, PurchaseFailureReason.PaymentDeclined);
            });
        }
    }
}
