/*
 * Result of an in-app purchase attempt. It starts as OK and can carry the billing plugin's
 * PurchaseError when it fails.
 */
using Plugin.InAppBilling;

namespace Weather.Data
{
    public class BuyResult
    {
        public enum BuyStatus { OK = 1, FAILED = 2 }
        public BuyResult()
        {
            buyStatus = BuyStatus.OK;
        }

        public BuyStatus buyStatus { get; set; }
        public PurchaseError purchaseEror { get; set; }
    }
}
