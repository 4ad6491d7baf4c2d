// Stand-in for Plugin.InAppBilling: a store that answers unpaid (no purchases, purchases never complete); only a test may add a purchase.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Content;

namespace Plugin.InAppBilling
{
    public enum ItemType { InAppPurchase, Subscription }

    public enum PurchaseState { Purchased, Canceled, Refunded, Purchasing, Failed, Restored, Deferred, FreeTrial, PaymentPending, Unknown }

    public enum PurchaseError
    {
        BillingUnavailable, DeveloperError, ItemUnavailable, GeneralError, UserCancelled, AppStoreUnavailable, PaymentNotAllowed,
        PaymentInvalid, InvalidProduct, ProductRequestFailed, RestoreFailed, ServiceUnavailable, AlreadyOwned, NotOwned,
    }

    public class InAppBillingPurchaseException : Exception
    {
        public InAppBillingPurchaseException(PurchaseError error) : this(error, "Purchase failed: " + error) { }
        public InAppBillingPurchaseException(PurchaseError error, string message) : base(message) { PurchaseError = error; }
        public PurchaseError PurchaseError { get; }
    }

    public class InAppBillingProduct
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public string ProductId { get; set; }
        public string LocalizedPrice { get; set; }
        public string CurrencyCode { get; set; }
        public long MicrosPrice { get; set; }
    }

    public class InAppBillingPurchase
    {
        public string Id { get; set; }
        public DateTime TransactionDateUtc { get; set; }
        public string ProductId { get; set; }
        public bool AutoRenewing { get; set; }
        public string PurchaseToken { get; set; }
        public PurchaseState State { get; set; }
        public string Payload { get; set; }
    }

    public interface IInAppBillingVerifyPurchase
    {
        Task<bool> VerifyPurchase(string signedData, string signature, string productId = null, string transactionId = null);
    }

    public interface IInAppBilling
    {
        bool IsConnected { get; }
        Task<bool> ConnectAsync(ItemType itemType = ItemType.InAppPurchase);
        Task DisconnectAsync();
        Task<IEnumerable<InAppBillingProduct>> GetProductInfoAsync(ItemType itemType, params string[] productIds);
        Task<IEnumerable<InAppBillingPurchase>> GetPurchasesAsync(ItemType itemType, IInAppBillingVerifyPurchase verifyPurchase = null);
        Task<IEnumerable<InAppBillingPurchase>> GetPurchaseHistoryAsync(ItemType itemType);
        Task<InAppBillingPurchase> PurchaseAsync(string productId, ItemType itemType, string payload, IInAppBillingVerifyPurchase verifyPurchase = null);
        Task<InAppBillingPurchase> ConsumePurchaseAsync(string productId, ItemType itemType, string payload, IInAppBillingVerifyPurchase verifyPurchase = null);
    }

    public static class CrossInAppBilling
    {
        static readonly InAppBillingImplementation current = new InAppBillingImplementation();
        public static bool IsSupported => true;
        public static IInAppBilling Current => current;

        public static InAppBillingPurchase AddPurchaseForTest(string productId, DateTime transactionDateUtc) => current.Add(productId, transactionDateUtc);
        public static void ClearPurchasesForTest() => current.Clear();
    }

    public class InAppBillingImplementation : IInAppBilling
    {
        readonly List<InAppBillingPurchase> owned = new List<InAppBillingPurchase>();

        public bool IsConnected { get; private set; }
        readonly List<string> requests = new List<string>();
        public IList<string> Requests { get { lock (requests) return requests.ToList(); } }
        void Log(string request) { lock (requests) requests.Add(request); }

        internal InAppBillingPurchase Add(string productId, DateTime date)
        {
            var p = new InAppBillingPurchase { Id = "GPA." + Guid.NewGuid().ToString("N").Substring(0, 16), ProductId = productId, TransactionDateUtc = date, PurchaseToken = Guid.NewGuid().ToString("N"), State = PurchaseState.Purchased };
            lock (owned)
                owned.Add(p);
            return p;
        }

        internal void Clear() { lock (owned) owned.Clear(); }

        IEnumerable<InAppBillingPurchase> Owned() { lock (owned) return owned.ToList(); }

        /// <summary>
        /// Does nothing here, whereas the real plugin passes the activity result on to the purchase
        /// flow that is waiting for it.
        /// </summary>
        public static void HandleActivityResult(int requestCode, Result resultCode, Intent data) { }

        public Task<bool> ConnectAsync(ItemType itemType = ItemType.InAppPurchase)
        {
            Log("connect");
            IsConnected = true;
            return Task.FromResult(true);
        }

        public Task DisconnectAsync()
        {
            Log("disconnect");
            IsConnected = false;
            return Task.CompletedTask;
        }

        public Task<IEnumerable<InAppBillingProduct>> GetProductInfoAsync(ItemType itemType, params string[] productIds)
        {
            Log("products " + string.Join(",", productIds));
            // Every id asked for is answered, priced 0.00 EUR with the id as name and description,
            // whereas the real store returns only listed products with their own data.
            return Task.FromResult(productIds.Select(id => new InAppBillingProduct { ProductId = id, Name = id, Description = id, LocalizedPrice = "0.00 EUR", CurrencyCode = "EUR", MicrosPrice = 0 }));
        }

        public Task<IEnumerable<InAppBillingPurchase>> GetPurchasesAsync(ItemType itemType, IInAppBillingVerifyPurchase verifyPurchase = null)
        {
            // Both item types share one list and verifyPurchase is never called, unlike the real
            // plugin, which keeps subscriptions apart and checks each purchase with a verifier
            // when one is given.
            Log("purchases");
            return Task.FromResult(Owned());
        }

        public Task<IEnumerable<InAppBillingPurchase>> GetPurchaseHistoryAsync(ItemType itemType)
        {
            Log("history");
            return Task.FromResult(Owned());
        }

        public Task<InAppBillingPurchase> PurchaseAsync(string productId, ItemType itemType, string payload, IInAppBillingVerifyPurchase verifyPurchase = null)
        {
            Log("purchase " + productId);
            var error = Owned().Any(p => p.ProductId == productId) ? PurchaseError.AlreadyOwned : PurchaseError.BillingUnavailable;
            return Task.FromException<InAppBillingPurchase>(new InAppBillingPurchaseException(error));
        }

        public Task<InAppBillingPurchase> ConsumePurchaseAsync(string productId, ItemType itemType, string payload, IInAppBillingVerifyPurchase verifyPurchase = null)
        {
            Log("consume " + productId);
            InAppBillingPurchase p;
            lock (owned)
            {
                p = owned.FirstOrDefault(o => o.ProductId == productId);
                owned.Remove(p);
            }
            return p != null ? Task.FromResult(p) : Task.FromException<InAppBillingPurchase>(new InAppBillingPurchaseException(PurchaseError.NotOwned));
        }

        public static class InAppBillingSecurity
        {
            public static string TransformString(string key, int i) => key;
            /// <summary>
            /// Always false, so no purchase passes, whereas the real check verifies the signature
            /// of the signed data against the public key.
            /// </summary>
            public static bool VerifyPurchase(string publicKey, string signedData, string signature) => false;
        }
    }
}
