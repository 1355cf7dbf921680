/*
 * A singleton MonoBehaviour that ties the in-app store to Unity Ads around one premium product.
 * When online at Start it initializes Unity IAP; OnInitialized and ProcessPurchase both run
 * CheckProductHasReceipt. That method sets the player's premium flag, starts ads only when no
 * receipt is found, and shows or hides the remove-ads button. The two Show methods start
 * coroutines that poll until a placement is ready and then show it. Their callbacks reset the
 * player's ad counter, and the rewarded video also sends the game back to the checkpoint.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Purchasing;

using UnityEngine.Monetization;

namespace MelviNor.NinjaWorm.Core
{
    public class MonetizationManager : Singleton<MonetizationManager>, IStoreListener
    {
        #region constants

        /// <summary>
        /// Passed as the test-mode argument to Monetization.Initialize.
        /// </summary>
        private const bool UNITY_ADS_TEST_MODE = false;
        private const string UNITY_ADS_ANDROID_APP_ID = "YOUR_ANDROID_GAME_ID";
        private const string UNITY_ADS_IOS_APP_ID = "YOUR_IOS_GAME_ID";
        private const string UNITY_ADS_INTERSTITIAL_ID = "ninjaWormRunInterstitial";
        private const string UNITY_ADS_REWARDEDVIDEO_ID = "ninjaWormRunRevive";

        /// <summary>
        /// Registered as NonConsumable, so a bought copy keeps its receipt and is found again by
        /// CheckProductHasReceipt on later launches.
        /// </summary>
        private const string PRODUCT_GET_PREMIUM = "com.melvinor.ninjawormrunn.getpremium";

        #endregion

        private StandardPurchasingModule _module;
        private ConfigurationBuilder _builder;

        /// <summary>
        /// Set only in OnInitialized, and IsStoreInitialized needs both this and _extensions to be
        /// non-null.
        /// </summary>
        private IStoreController _controller;
        private IExtensionProvider _extensions;
        /// <summary>
        /// Keeps the running coroutine's enumerator so the completion callback can stop it; each
        /// new Show call overwrites it.
        /// </summary>
        private IEnumerator _interstitialAdWhenReady;
        private IEnumerator _rewardedVideoAdWhenReady;

        #region properties

        public bool IsStoreInitialized { get => _controller != null && _extensions != null; }
        /// <summary>
        /// Turned on by InitializeUnityAds and turned off when a premium receipt is found, which
        /// disables every ad call.
        /// </summary>
        public bool IsUnityAdsInitialized { get; private set; }

        /// <summary>
        /// Both availability checks also read GameManager's online state at call time, so going
        /// offline blocks purchases and ads even after initialization.
        /// </summary>
        public bool IsStoreAvailable { get => GameManager.Instance.IsOnline && IsStoreInitialized; }
        public bool IsUnityAdsAvailable { get => GameManager.Instance.IsOnline && IsUnityAdsInitialized; }

        #endregion

        private void Start()
        {
            // When offline at Start the store is not initialized here, and no other method in this
            // class calls InitializeStore.
            if (GameManager.Instance.IsOnline && !IsStoreInitialized)
            {
                InitializeStore();
            }
        }

        #region Store Methods

        private void InitializeStore()
        {
            _module = StandardPurchasingModule.Instance();
            _builder = ConfigurationBuilder.Instance(_module);

            _builder.AddProduct(PRODUCT_GET_PREMIUM, ProductType.NonConsumable);

            // Initialization is asynchronous, and the result arrives through OnInitialized or
            // OnInitializeFailed.
            UnityPurchasing.Initialize(this, _builder);
        }

        public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
        {
            _controller = controller;
            _extensions = extensions;

            print("MonetizationManager.Store has been wake up.");
            // Checking at startup restores premium status on each launch from the stored receipt.
            CheckProductHasReceipt(PRODUCT_GET_PREMIUM);
        }

        public void OnInitializeFailed(InitializationFailureReason error)
        {
            // Failures are only logged. _controller stays null, so IsStoreAvailable is false and
            // BuyProduct does nothing.
            switch (error)
            {
                case InitializationFailureReason.AppNotKnown:
                    print("PurchasingClient:OnInitializeFailed().AppNotKnown");
                    break;
                case InitializationFailureReason.NoProductsAvailable:
                    print("PurchasingClient:OnInitializeFailed().NoProductsAvailable");
                    break;
                case InitializationFailureReason.PurchasingUnavailable:
                    print("PurchasingClient:OnInitializeFailed().PurchasingUnavailable");
                    break;
            }
        }

        /// <summary>
        /// Logs the reason only; no premium state or UI is changed on failure.
        /// </summary>
        public void OnPurchaseFailed(Product i, PurchaseFailureReason p)
        {
            switch (p)
            {
                case PurchaseFailureReason.DuplicateTransaction:
                    print("OnPurchaseFailed.DuplicateTransaction for: " + i.definition.id);
                    break;
                case PurchaseFailureReason.ExistingPurchasePending:
                    print("OnPurchaseFailed.ExistingPurchasePending for: " + i.definition.id);
                    break;
                case PurchaseFailureReason.PaymentDeclined:
                    print("OnPurchaseFailed.PaymentDeclined for: " + i.definition.id);
                    break;
                case PurchaseFailureReason.ProductUnavailable:
                    print("OnPurchaseFailed.ProductUnavailable for: " + i.definition.id);
                    break;
                case PurchaseFailureReason.PurchasingUnavailable:
                    print("OnPurchaseFailed.PurchasingUnavailable for: " + i.definition.id);
                    break;
                case PurchaseFailureReason.SignatureInvalid:
                    print("OnPurchaseFailed.SignatureInvalid for: " + i.definition.id);
                    break;
                case PurchaseFailureReason.Unknown:
                    print("OnPurchaseFailed.Unknown for: " + i.definition.id);
                    break;
                case PurchaseFailureReason.UserCancelled:
                    print("OnPurchaseFailed.UserCancelled for: " + i.definition.id);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Complete tells Unity IAP that the purchase is handled once the receipt check has run.
        /// Pending, returned when no product is attached, leaves the transaction open.
        /// </summary>
        public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e)
        {
            if (e.purchasedProduct != null)
            {
                CheckProductHasReceipt(e.purchasedProduct.definition.id);
                return PurchaseProcessingResult.Complete;
            }
            return PurchaseProcessingResult.Pending;
        }

        void CheckProductHasReceipt(string productId)
        {
            print("MonetizationManager.CheckProductHasReceipt");

            // Reset first so premium stays false unless a receipt is found. If the store is
            // unavailable the method ends here with false and the button untouched.
            PlayerProfile.Instance.HasPremium = false;

            if (IsStoreAvailable)
            {
                Product product = _controller.products.WithID(productId);

                if (product != null && product.hasReceipt)
                {
                    PlayerProfile.Instance.HasPremium = true;
                    // Marks ads as uninitialized so IsUnityAdsAvailable is false and both Show
                    // methods return without doing anything.
                    IsUnityAdsInitialized = false;
                }
                else
                {
                    // Only players without the receipt reach ad setup. InitializeUnityAds itself
                    // skips repeat calls.
                    InitializeUnityAds();
                }
                // The remove-ads button is shown exactly when the player lacks premium.
                CanvasManager.Instance.ShowHideRemoveAdsButton(!PlayerProfile.Instance.HasPremium);
            }
        }

        public void BuyProduct()
        {
            if (IsStoreAvailable)
            {
                Product product = _controller.products.WithID(PRODUCT_GET_PREMIUM);
                // Buys only a product that is listed, purchasable and not yet owned. The outcome
                // comes back through ProcessPurchase or OnPurchaseFailed.
                if (product != null && product.availableToPurchase && !product.hasReceipt)
                {
                    _controller.InitiatePurchase(product);
                }
            }
        }

        #endregion

        #region Unity Ads Methods

        private void InitializeUnityAds()
        {
            print("MonetizationManager.InitializeUnityAds");
            if (GameManager.Instance.IsOnline && !IsUnityAdsInitialized)
            {
                Monetization.Initialize(UNITY_ADS_ANDROID_APP_ID, UNITY_ADS_TEST_MODE);
                // The flag is set right after the call, without waiting for any result from the
                // ads service.
                IsUnityAdsInitialized = true;

                print("MonetizationManager.UnityAds has been wake up.");
            }
        }

        public void ShowInterstitialAd()
        {
            print("MonetizationManager.ShowInterstitialAd");
            if (IsUnityAdsAvailable && !PlayerProfile.Instance.HasPremium)
            {
                print("MonetizationManager.ShowInterstitialAdWhenReady");
                // A second call while one is waiting starts another coroutine, and the field then
                // refers only to the newer one.
                StartCoroutine(_interstitialAdWhenReady = ShowInterstitialAdWhenReady());
            }
        }

        private IEnumerator ShowInterstitialAdWhenReady()
        {
            // Checks every 0.25 s until the placement is ready. For example, a placement ready
            // after one second goes through about four waits.
            while (!Monetization.IsReady(UNITY_ADS_INTERSTITIAL_ID))
            {
                print("ShowInterstitialAdWhenReady is not ready");
                yield return new WaitForSeconds(0.25f);
            }

            // The as-cast yields null for content that is not show-ad content, and then nothing is
            // shown.
            ShowAdPlacementContent ad = Monetization.GetPlacementContent(UNITY_ADS_INTERSTITIAL_ID) as ShowAdPlacementContent;

            if (ad != null)
            {
                print("ShowInterstitialAdWhenReady is ready to show.");
                ad.Show(OnInterstitialCompleted);
            }
        }

        void OnInterstitialCompleted(ShowResult result)
        {
            // Resetting AdsIndicator after any interstitial result restarts the player's ad
            // counter.
            PlayerProfile.Instance.AdsIndicator = 0;
            StopCoroutine(_interstitialAdWhenReady);
        }

        public void ShowRewardedVideoAd()
        {
            print("MonetizationManager.ShowRewardedVideoAd");
            if (IsUnityAdsAvailable && !PlayerProfile.Instance.HasPremium)
            {
                print("MonetizationManager.ShowRewardedVideoAdWhenReady");
                StartCoroutine(_rewardedVideoAdWhenReady = ShowRewardedVideoAdWhenReady());
            }
        }

        private IEnumerator ShowRewardedVideoAdWhenReady()
        {
            while (!Monetization.IsReady(UNITY_ADS_REWARDEDVIDEO_ID))
            {
                yield return new WaitForSeconds(0.25f);
            }

            ShowAdPlacementContent ad = Monetization.GetPlacementContent(UNITY_ADS_REWARDEDVIDEO_ID) as ShowAdPlacementContent;

            if (ad != null)
            {
                ad.Show(OnRewardedVideoCompleted);
            }
        }

        void OnRewardedVideoCompleted(ShowResult result)
        {
            // Skipped, Failed and Finished all lead to GoToCheckPoint, so the revive happens
            // whatever the video's outcome.
            switch (result)
            {
                case ShowResult.Skipped:
                    GoToCheckPoint();
                    break;
                case ShowResult.Failed:
                case ShowResult.Finished:
                    GoToCheckPoint();
                    break;
            }

            StopCoroutine(_rewardedVideoAdWhenReady);
        }

        void GoToCheckPoint()
        {
            PlayerProfile.Instance.AdsIndicator = 0;
            // Takes three seconds off the run time before the respawn, for example 45.0 becomes
            // 42.0.
            GameManager.Instance.ElapsedTime -= 3.0f;
            GameManager.Instance.GoToCheckpoint();
        }

        #endregion
    }
}
