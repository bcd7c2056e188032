// Stand-in for the billing plugin (VoxelBusters.NativePlugins), the app store's purchases. Not a
// store, and unpaid: BuyProduct fails unless a test's own call marked the product paid, and
// RestoreCompletedTransactions restores only such products. Answers come on the next frame.
using System;
using System.Collections.Generic;
using System.Linq;
using LitJson;
using UnityEngine;

namespace VoxelBusters.NativePlugins {
    public enum eBillingTransactionState {
        PURCHASED,
        FAILED,
        RESTORED,
        REFUNDED
    }

    public class BillingProduct {
        public string ProductIdentifier;
    }

    public class BillingTransaction {
        public string ProductIdentifier;
        public eBillingTransactionState TransactionState;
        public string TransactionReceipt;
        public string Error;

        public override string ToString() {
            return ProductIdentifier + " " + TransactionState;
        }
    }

    public class BillingSettings {
        public List<BillingProduct> Products;
    }

    /// <summary>
    /// The plugin's settings, read from the game's Resources/NPSettings.
    /// </summary>
    public static class NPSettings {
        public static BillingSettings Billing { get; } = JsonMapper.ToObject<BillingSettings>(Resources.Load<TextAsset>("NPSettings").text);
    }

    public static class NPBinding {
        public static Billing Billing { get; } = new Billing();
    }

    public class Billing {
        public static event Action<List<BillingProduct>, string> BillingProductsRequestFinishedEvent;
        public static event Action<List<BillingTransaction>> TransactionFinishedEvent;

        /// <summary>
        /// Products that a test's own call marked paid; nothing else marks them.
        /// </summary>
        public HashSet<string> PaidProductIds { get; } = new HashSet<string>();

        private static bool IsKnown(string p_productId) {
            return NPSettings.Billing.Products.Any(p_product => p_product.ProductIdentifier == p_productId);
        }

        public void RequestForBillingProducts(List<BillingProduct> p_products) {
            // The products come back as given, filtered by the settings' list only, with nothing
            // such as a price fetched from a store.
            List<BillingProduct> known = p_products.Where(p_product => IsKnown(p_product.ProductIdentifier)).ToList();
            PlayerLoop.NextFrame(() => BillingProductsRequestFinishedEvent?.Invoke(known, null));
        }

        public void RestoreCompletedTransactions() {
            List<BillingTransaction> restored = PaidProductIds.Where(IsKnown).Select(p_productId => Paid(p_productId, eBillingTransactionState.RESTORED)).ToList();
            PlayerLoop.NextFrame(() => TransactionFinishedEvent?.Invoke(restored));
        }

        public void BuyProduct(string p_productId) {
            BillingTransaction transaction = !IsKnown(p_productId)
                ? new BillingTransaction { ProductIdentifier = p_productId, TransactionState = eBillingTransactionState.FAILED, Error = "Unknown product" }
                : PaidProductIds.Contains(p_productId)
                    ? Paid(p_productId, eBillingTransactionState.PURCHASED)
                    : new BillingTransaction { ProductIdentifier = p_productId, TransactionState = eBillingTransactionState.FAILED, Error = "Not paid" };
            PlayerLoop.NextFrame(() => TransactionFinishedEvent?.Invoke(new List<BillingTransaction> { transaction }));
        }

        private static BillingTransaction Paid(string p_productId, eBillingTransactionState p_state) {
            // The receipt is random text, not one signed by a store, so it cannot be checked
            // against a store.
            return new BillingTransaction { ProductIdentifier = p_productId, TransactionState = p_state, TransactionReceipt = "receipt-" + Guid.NewGuid() };
        }
    }
}
