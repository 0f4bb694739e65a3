/*
 * Runs the startup sequence. It sets the bank flag from an installed-app check, wires up Unibiller
 * and starts ads. It then starts the game either at once or when cacheDownloader raises
 * downloadFinished or downloadError. StartGame runs Env's boot init, applies ApplicationSettings,
 * loads configs from the given folder plus the user's preferences, and then shows the shop. A null
 * folder makes GameConfigs fall back to its built-in configs.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ZenriRo.WarOfPlanes
{
    /// <summary>
    /// Начальная загрузка конфигов, переход на следующий уровень
    /// </summary>
    public class Boot : MonoBehaviour
    {
        /// <summary>
        /// Optional. When it is null, the game starts with a null folder, so GameConfigs uses the
        /// built-in configs.
        /// </summary>
        public WWWFileLoaderToCache cacheDownloader;

        public bool skipDownload;
        /// <summary>
        /// When true, a download error loads the downloadErrorName scene and a needUpdate event
        /// loads updateRequiredName. When false, errors fall back to the cached configs and
        /// needUpdate is ignored.
        /// </summary>
        public bool stopOnDownloadError = false;

        public string _nextLevelName = "PlanesShop";
        public string updateRequiredName = "UpdateRequiredUI";
        public string downloadErrorName = "DownloadErrorUI";
        
        public bool disableSleep = true;

        void Start()
        {
            CheckIAPCompromitation();

            // With skipDownload set, the game starts here from whatever the downloader's folder
            // already holds. This happens before billing and ads are set up.
            if (skipDownload) StartGame(cacheDownloader != null ? cacheDownloader.folderPath : null);

            InitBilling();

            Env.ads.InitAds();

            // Download handlers are hooked only when a download will happen. With skipDownload
            // set, only needUpdate is still handled.
            if (cacheDownloader != null && !skipDownload)
            {
                cacheDownloader.downloadFinished += OnDownloadComplete;
                cacheDownloader.downloadError += OnDownloadError;

                cacheDownloader.needUpdate += OnNeedUpdate;
            }
            else if (cacheDownloader != null) cacheDownloader.needUpdate += OnNeedUpdate;
            else if (!skipDownload) StartGame(null);

            if (disableSleep)
                Screen.sleepTimeout = -1;
        }

        void OnDestroy()
        {
			// Detaches the handlers so the downloader no longer calls into this destroyed
			// component.
			if (cacheDownloader != null)
			{
				cacheDownloader.downloadFinished -= OnDownloadComplete;
				cacheDownloader.downloadError -= OnDownloadError;

				cacheDownloader.needUpdate -= OnNeedUpdate;
			}
        }
        
        /// <summary>
        /// The order matters: settings first, then configs, then user data. The shop is shown only
        /// after both have loaded.
        /// </summary>
        private void StartGame(string cfgFolder)
        {
            Env.OnBootInit();

            ApplicationSettings.Init();

            Env.OnStartInit(new Env.InitParams()
            { 
                configsFolder = cfgFolder
            });

			Debug.Log("Configs loading ended");
            Env.gui.shop.Show();
        }

        private void OnDownloadComplete()
        {
			StartGame(cacheDownloader.folderPath);
        }

        private void OnDownloadError(string error)
        {
            if (!stopOnDownloadError)
            {
                Debug.LogWarning("Use not updated configs");
                // This falls back to the folder's existing files. If any file there fails to load,
                // GameConfigs reloads everything from resources.
                StartGame(cacheDownloader.folderPath);
            }
            else
            {
                Debug.LogError("STOPPED: configs are not updated");
                Application.LoadLevel(downloadErrorName);
            }
        }

        private void OnNeedUpdate()
        {
            // A needUpdate event does nothing unless stopOnDownloadError is set, or if no scene
            // name is given.
            if (stopOnDownloadError)
            {
                if (!string.IsNullOrEmpty(updateRequiredName))
                    Application.LoadLevel(updateRequiredName);
            }
        }

        private void InitBilling()
        {
            // USD prices per store item id. IAPMoneyEvent turns them into cents.
            Dictionary<string, float> usdCost = new Dictionary<string, float>();

            usdCost.Add("com.zenriro.wop.crystalpack_3_usd", 3);
            usdCost.Add("com.zenriro.wop.crystalpack_5_usd", 5);
            usdCost.Add("com.zenriro.wop.crystalpack_10_usd", 10);
            usdCost.Add("com.zenriro.wop.crystalpack_20_usd", 20);
            usdCost.Add("com.zenriro.wop.crystalpack_50_usd", 50);
            usdCost.Add("com.zenriro.wop.crystalpack_100_usd", 100);

            Unibiller.onBillerReady += (state) =>
            {
                if (state != UnibillState.CRITICAL_ERROR)
                {
                    Debug.Log("UniBiller ready");
                }
                else
                    Debug.LogError("UniBiller error: " + Unibiller.Errors[0]);
            };

            Unibiller.onPurchaseComplete += (itemInfo) =>
            {
                // The HC amount is the item's "crystal" currency amount cast to int. The
                // dictionary indexer throws KeyNotFoundException for an item id missing from
                // usdCost, before the popup and UI update run.
                Env.analytic.IAPMoneyEvent(itemInfo.Id, (int)Unibiller.GetCurrencyAmountByItemId("crystal", itemInfo.Id), usdCost[itemInfo.Id]);
                PopUps.InfoMsgBox(
                    String.Format(LocalizationUtil.Localize("#item_buy_success"), itemInfo.localizedTitle), null);
                Env.gui.shop.UpdatePlayerInfoInUI();
            };

            Unibiller.onPurchaseFailed += (itemInfo) =>
            {
                PopUps.InfoMsgBox(String.Format(LocalizationUtil.Localize("#item_buy_failed"), itemInfo.localizedTitle), null);
            };

            Unibiller.onPurchaseCancelled += (itemInfo) =>
            {
                PopUps.InfoMsgBox(String.Format(LocalizationUtil.Localize("#item_buy_cancelled"), itemInfo.localizedTitle), null);
            };

            // Initialise is called after all handlers are attached, so no callback fires before it
            // has a subscriber.
            Unibiller.Initialise();
        }

        private void CheckIAPCompromitation()
        {
            // The static flag is true if either package id is installed, and stays false
            // otherwise.
            BankWindowController.bankCompromised = AndroidAppDetector.IsAppInstalled("cc.madkite.freedom") ||
                                                    AndroidAppDetector.IsAppInstalled("cc.cz.madkite.freedom");
        }
    }
}
