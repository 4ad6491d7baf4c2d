/*
 * Shows three purchasable products as cards, fills in their localized prices from the in-app
 * billing plugin, and runs a purchase when a card is tapped. OnCreate wires the cards and sets
 * each price label to the evaluatetext string. OnStart then connects to the store, looks up the
 * three product IDs and writes their prices on the UI thread, and sets InAppActive only if that
 * lookup got through. A card click goes through HandleInAppBuy, which refuses with a dialog while
 * InAppActive is false; otherwise it calls BuyAction, turns any failure code into a message
 * dialog, and closes the activity. Each store call opens and closes its own billing connection.
 */
using System;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Support.V7.App;
using Android.Views;
using Android.Widget;
using Com.Awesomedialog.Drarelio.Awesomedialoglibrary;
using Plugin.InAppBilling;
using Plugin.CurrentActivity;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Android.Preferences;
using Weather.Listeners;
using Weather.General;
using Weather.Data;

using Android.Support.V7.Widget;
using Android.Support.V4.View;

namespace Weather
{
    /// <summary>
    /// The activity is locked to portrait orientation.
    /// </summary>
    [Activity(Label = "BuyActivity",ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]
    public class BuyActivity : AppCompatActivity
    {
        /// <summary>
        /// Tappable cards, one per product; each click handler passes its own product ID to
        /// HandleInAppBuy.
        /// </summary>
        CardView yearcard;
        CardView month3card;
        CardView unlimitedcard;
        
        /// <summary>
        /// Product IDs as known to the store. After purchase, the 3-month and 12-month products are
        /// consumed so they can be bought again, while the unlimited product is kept owned (see
        /// BuyAction).
        /// </summary>
        public const string sku3months = "nl.norrenex.weather.3months";
        public const string sku12months = "nl.norrenex.weather.12months";
        public const string skuunlimitedmonths = "nl.norrenex.weather.unlimited"; //Non consuamable

        /// <summary>
        /// Price labels start with the evaluatetext string and are overwritten with the store's
        /// localized price once SetupInAppinformation finds the matching product.
        /// </summary>
        TextView YearPrice;
        TextView Months3Price;
        TextView UnlimitedPrice;

        /// <summary>
        /// This is set true only when SetupInAppinformation returned true in OnStart. Until then
        /// HandleInAppBuy shows the not-available dialog instead of buying.
        /// </summary>
        bool InAppActive = false;

        /// <summary>
        /// Developer payload passed to both PurchaseAsync and ConsumePurchaseAsync.
        /// </summary>
        private const string payload = "YOUR_PURCHASE_PAYLOAD";

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            SetContentView(Weather.Resource.Layout.buyaction);

            // Registers this activity with the CurrentActivity plugin, so plugins that depend on
            // it, such as the billing plugin, see this activity as current.
            CrossCurrentActivity.Current.Activity = this;

            Android.Support.V7.Widget.Toolbar toolbar = FindViewById<Android.Support.V7.Widget.Toolbar>(Weather.Resource.Id.toolbar);

            // Installs the toolbar as the action bar with an up arrow; OnOptionsItemSelected
            // routes that arrow to OnBackPressed.
            SetSupportActionBar(toolbar);
            SupportActionBar.SetHomeButtonEnabled(true);
            SupportActionBar.Title = "";
            SupportActionBar.SetDisplayHomeAsUpEnabled(true);
            SupportActionBar.SetDisplayHomeAsUpEnabled(true);
            SupportActionBar.SetDisplayShowHomeEnabled(true);

            FindViewById<TextView>(Weather.Resource.Id.toolbar_title).Text = GetString(Resource.String.buytitle);

            YearPrice = FindViewById<TextView>(Weather.Resource.Id.YearPrice);
            Months3Price = FindViewById<TextView>(Weather.Resource.Id.Months3Price);
            UnlimitedPrice = FindViewById<TextView>(Weather.Resource.Id.UnlimitedPrice);

            YearPrice.Text = GetString(Resource.String.evaluatetext);
            Months3Price.Text = GetString(Resource.String.evaluatetext);
            UnlimitedPrice.Text =GetString(Resource.String.evaluatetext);


            yearcard = FindViewById<CardView>(Resource.Id.yearcard);
            yearcard.Click += Yearcard_Click;

            month3card = FindViewById<CardView>(Resource.Id.month3card);
            month3card.Click += Month3card_Click;

            unlimitedcard = FindViewById<CardView>(Resource.Id.unlimitedcard);
            unlimitedcard.Click += Unlimitedcard_Click;

            // Must come after SetContentView, because SetTheme looks up image views in the
            // inflated layout.
            SetTheme();
        }

        private void Unlimitedcard_Click(object sender, EventArgs e)
        {
            HandleInAppBuy(skuunlimitedmonths);
        }

        /// <summary>
        /// This is async void because OnStart is a lifecycle override; its only effect is setting
        /// InAppActive from the lookup result.
        /// </summary>
        protected override async void OnStart()
        {
            base.OnStart();
            if( await SetupInAppinformation().ConfigureAwait(false))
            {
                InAppActive = true;
            }
        }

        /// <summary>
        /// Returns true only when billing is supported, the connection opens, and product info
        /// comes back without an exception. Each failure path logs a billing analytics event under
        /// its own key and returns false.
        /// </summary>
        public async Task<bool> SetupInAppinformation()
        {
            
            if (!CrossInAppBilling.IsSupported)
            {
                AnalyticsUtils.Instance.sendEvent(this, AnalyticsUtils.Instance.EVENT_BILLING, AnalyticsUtils.Instance.KEY_BILLING_NOTSUP, "");
                return false;
            }

            var billing = CrossInAppBilling.Current;
            try
            {
              
                    // All three products are queried in one call; a product the store does not
                    // return leaves its label on the evaluatetext string.
                    string[] productIds = new string[] { sku3months, sku12months, skuunlimitedmonths };

                    var connected = await billing.ConnectAsync();

                    if (!connected)
                    {
                        AnalyticsUtils.Instance.sendEvent(this, AnalyticsUtils.Instance.EVENT_BILLING, AnalyticsUtils.Instance.KEY_BILLING_NOTCONNECTED, "");
                        return false;
                    }


                    var items = await billing.GetProductInfoAsync(ItemType.InAppPurchase, productIds);

                // Label updates are posted to the UI thread, since Android views must be changed
                // there.
                RunOnUiThread(() =>
                {
                    // Each returned item is matched by product ID, and unknown IDs are ignored.
                    foreach (var item in items)
                    {
                        if (item.ProductId == sku3months)
                        {
                            Months3Price.Text = item.LocalizedPrice;
                        }
                        else if (item.ProductId == sku12months)
                        {
                            YearPrice.Text = item.LocalizedPrice;
                        }

                        else if (item.ProductId == skuunlimitedmonths)
                        {
                            UnlimitedPrice.Text = item.LocalizedPrice;
                        }
                    }
                });
                // Returns true as soon as the label update is queued, which may be before it has
                // run; the finally block still disconnects.
                return true;

            }
            catch (InAppBillingPurchaseException ex)
            {
                AnalyticsUtils.Instance.sendEvent(this, AnalyticsUtils.Instance.EVENT_BILLING, AnalyticsUtils.Instance.KEY_BILLING_ERROR, ex.PurchaseError.ToString());
            }
            catch (Exception e)
            {
                AnalyticsUtils.Instance.sendEvent(this, AnalyticsUtils.Instance.EVENT_BILLING, AnalyticsUtils.Instance.KEY_BILLING_ERROR, e.ToString());
            }
            finally
            {
                // Runs on every path inside the try, including the early return after a failed
                // ConnectAsync. The not-supported return sits before the try, so it never connects
                // or disconnects.
                await billing.DisconnectAsync();
            }

            // Reached only after one of the catch blocks has logged its error.
            return false;

        }

        /// <summary>
        /// Runs one purchase for productId and reports failure through the returned BuyResult
        /// instead of throwing. Unsupported billing and a null purchase give GeneralError, a failed
        /// connect gives AppStoreUnavailable, and a plugin purchase exception carries its own
        /// PurchaseError.
        /// </summary>
        protected async Task<BuyResult> BuyAction(string productId)
        {
            var billing = CrossInAppBilling.Current;
            // buyStatus is set only on failure paths; the purchased path returns this object as
            // created.
            BuyResult result = new BuyResult();
            try
            {
                if (!CrossInAppBilling.IsSupported)
                {
                    result.buyStatus = BuyResult.BuyStatus.FAILED;
                    result.purchaseEror = PurchaseError.GeneralError;
                    return result;
                }

                    var connected = await billing.ConnectAsync();
                    if (!connected)
                    {
                    result.buyStatus = BuyResult.BuyStatus.FAILED;
                    result.purchaseEror = PurchaseError.AppStoreUnavailable;
                    return result;
                }
                    // Starts the store's purchase flow; the plugin is handed the flow's activity
                    // result through OnActivityResult.
                    var purchase = await billing.PurchaseAsync(productId, ItemType.InAppPurchase, payload);

                    if (purchase == null)
                    {
                        result.buyStatus = BuyResult.BuyStatus.FAILED;
                        result.purchaseEror = PurchaseError.GeneralError;
                        return result;
                    }

                    else
                    {
                        // Only a Purchased state is recorded; any other state returns the result
                        // unchanged.
                        if (purchase.State == PurchaseState.Purchased)
                        {
                            // The unlimited product is recorded straight away with the purchase
                            // time and is not consumed, so it stays owned.
                            if (productId == skuunlimitedmonths)
                            {
                                //non consumption
                                await PreferenceUtils.Instance.SetBillingPrefence(skuunlimitedmonths, DateTime.Now);
                            }
                            else
                            {
                                // The time-limited products are consumed first. If consumption
                                // returns null, no purchase time is stored for that product.
                                var consumedItem = await CrossInAppBilling.Current.ConsumePurchaseAsync(purchase.ProductId, ItemType.InAppPurchase, payload);
                                if (consumedItem != null)
                                {
                                    await PreferenceUtils.Instance.SetBillingPrefence(productId, DateTime.Now);
                                }
                            }
                        }
                    }
                    return result;
            }
            catch (InAppBillingPurchaseException purchaseEx)
            {
                // Plugin purchase errors keep their specific code, which HandleInAppBuy turns into
                // a message.
                result.buyStatus = BuyResult.BuyStatus.FAILED;
                result.purchaseEror = purchaseEx.PurchaseError;
                return result;
             }
            catch (Exception)
            {
                result.buyStatus = BuyResult.BuyStatus.FAILED;
                result.purchaseEror = PurchaseError.GeneralError;
                return result;
            }
            finally
            {
                // Disconnects on every path, including the unsupported, not-connected and
                // null-purchase returns inside the try.
                await billing.DisconnectAsync();
            }
        }


        /// <summary>
        /// Entry point from the card clicks. It checks InAppActive, buys, shows an error dialog on
        /// failure, then closes the activity.
        /// </summary>
        protected async Task HandleInAppBuy(string productId)
        {
            if(!InAppActive)
            {
                // The dialog is non-cancelable and has a single OK button whose click goes to
                // CancelClosure.
                AwesomeErrorDialog builder = new AwesomeErrorDialog(this);
                builder.SetTitle(Weather.Resource.String.payed_version_not_available);
                builder.SetMessage(Resource.String.payed_version_not_available_sub);
                builder.SetCancelable(false);
                builder.SetButtonText(this.GetString(Resource.String.diag_btn_ok));
                builder.SetButtonBackgroundColor(Weather.Resource.Color.custom_orange);
                builder.SetErrorButtonClick(new CancelClosure());
                builder.Show();
                return;
            }

            var result = await BuyAction(productId).ConfigureAwait(false);
            // Only FAILED results show a dialog; any other result goes straight to Finish.
            if( result.buyStatus == BuyResult.BuyStatus.FAILED) //Unsuccesfull buy
            {
                string error = "";
                // Maps the store error to one of the app's strings. BillingUnavailable and
                // PaymentInvalid share a message, and every code not listed, including the
                // GeneralError from BuyAction, gets there_was_an_erro.
                switch (result.purchaseEror)
                {
                    case PurchaseError.AppStoreUnavailable:
                        error = this.GetString(Resource.String.payed_version_not_available_sub);
                        break;
                    case PurchaseError.BillingUnavailable:
                        error = this.GetString(Resource.String.nointernetconnectionthanks);
                        break;
                    case PurchaseError.PaymentInvalid:
                        error = this.GetString(Resource.String.nointernetconnectionthanks);
                        break;
                    case PurchaseError.PaymentNotAllowed:
                        error = this.GetString(Weather.Resource.String.nointernetconnectiontext);
                        break;
                    case PurchaseError.AlreadyOwned:
                        error = this.GetString(Weather.Resource.String.backgroundliveerror);
                        break;
                    default:
                        error = this.GetString(Resource.String.there_was_an_erro);
                        break;

                }
                // Posted to the UI thread because the await above used ConfigureAwait(false) and
                // may resume on another thread.
                RunOnUiThread(() =>
                {
                    AwesomeErrorDialog builder = new AwesomeErrorDialog(this);
                    builder.SetTitle(Weather.Resource.String.payed_version_not_available);
                    builder.SetMessage(error);
                    builder.SetCancelable(false);
                    builder.SetButtonText(this.GetString(Resource.String.diag_btn_ok));
                    builder.SetButtonBackgroundColor(Weather.Resource.Color.custom_orange);
                    builder.SetErrorButtonClick(new CancelClosure());
                    builder.Show();
                });
            }

            // Closes the activity on every path except the InAppActive refusal, which returns
            // earlier.
            Finish();
        }

      
        protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);
            // Forwards the store's activity result to the billing plugin so a pending
            // PurchaseAsync can finish.
            InAppBillingImplementation.HandleActivityResult(requestCode, resultCode, data);

        }

        private void Month3card_Click(object sender, EventArgs e)
        {
            HandleInAppBuy(sku3months);
        }

        private void Yearcard_Click(object sender, System.EventArgs e)
        {
            HandleInAppBuy(sku12months);
        }

        /// <summary>
        /// When any theme is stored, tints the five card icons white with a multiply filter; with
        /// no theme, the icons keep their drawn colours.
        /// </summary>
        void SetTheme()
        {
            if (PreferenceUtils.Instance.CurrentTheme() != null)
            {
                FindViewById<ImageView>(Weather.Resource.Id.r_image).SetColorFilter(this.Resources.GetColor(Weather.Resource.Color.white), PorterDuff.Mode.Multiply);
                FindViewById<ImageView>(Weather.Resource.Id.l_image).SetColorFilter(this.Resources.GetColor(Weather.Resource.Color.white), PorterDuff.Mode.Multiply);
                FindViewById<ImageView>(Weather.Resource.Id.y_image).SetColorFilter(this.Resources.GetColor(Weather.Resource.Color.white), PorterDuff.Mode.Multiply);
                FindViewById<ImageView>(Weather.Resource.Id.m_image).SetColorFilter(this.Resources.GetColor(Weather.Resource.Color.white), PorterDuff.Mode.Multiply);
                FindViewById<ImageView>(Weather.Resource.Id.a_image).SetColorFilter(this.Resources.GetColor(Weather.Resource.Color.white), PorterDuff.Mode.Multiply);
            }
        }

        public override void OnBackPressed()
        {
            // Back and the toolbar up arrow both end here, returning Canceled to the caller.
            SetResult(Result.Canceled);
            Finish();
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            // Home is the toolbar's up arrow; the base handler still runs after OnBackPressed.
            if (item.ItemId == Android.Resource.Id.Home)
            {
                OnBackPressed();
            }

            return base.OnOptionsItemSelected(item);
        }
    }
}
