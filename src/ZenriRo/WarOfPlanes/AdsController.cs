/*
 * Sets up three ad networks and grants hard currency for rewarded ads. InitAds must run first. It
 * registers the Tapjoy callbacks, sets the AdColony rewarded-video handler, initializes Chartboost
 * and starts the interstitial timer that ShowDelayedFullScreenAd checks. A Tapjoy or AdColony
 * reward is capped at 200 per grant and added to Env.user.hcAmount. Each grant is also logged to
 * analytics, shown in a localized pop-up and refreshed in the shop UI.
 */
using UnityEngine;
using System.Collections.Generic;

namespace ZenriRo.WarOfPlanes {
	public class AdsController {
		
		/// <summary>
		/// Delays are in Time.time seconds. The first interstitial is allowed 420 s after InitAds,
		/// and each later one 300 s after the previous show.
		/// </summary>
		public float firstFullScreenAdDelay = 7 * 60;
		public float fullScreenAdPeriod = 5 * 60;
		private float _nextFullScreenAdTime;
		
		public void InitAds() {
			InitTapjoy();
			InitAdColony();
			InitChartBoost();
			
			_nextFullScreenAdTime = Time.time + firstFullScreenAdDelay;
		}
		
		public void ShowAdOffers() {
			TapjoyPlugin.ShowOffers();
		}
		
		public bool ShowVideoAdOffers() {
			if(AdColony.IsV4VCAvailable()) {				
				AdColony.OfferV4VC(false);
				return true;
			}
			Debug.Log("AdColony.IsV4VCAvailable() - no video avaible");
			AdColony.OfferV4VC(false);
			return false;
		}
		
		public void ShowDelayedFullScreenAd() {
			// Example: InitAds at t=10 allows the first show at t>=430. A show at t=500 moves the
			// next one to t>=800, and calls before then do nothing.
			if(Time.time >= _nextFullScreenAdTime) {
				Chartboost.CBBinding.showInterstitial(null);
				_nextFullScreenAdTime = Time.time + fullScreenAdPeriod;
			}
		}
		
		private void InitTapjoy() {			
			// Shared by the closures below. The earned and got-points handlers record the balance
			// before spending it. The spend-success handler credits that recorded value rather
			// than its own argument, then resets it to 0.
			int? currencyPoints = 0;
			
			TapjoyPlugin.connectCallSucceeded += () => { };
			
			TapjoyPlugin.connectCallFailed += () => { };
			
			TapjoyPlugin.getTapPointsSucceeded += (int points) => {
				currencyPoints = points;
				if(points > 0) TapjoyPlugin.SpendTapPoints(points);
			};
			
			TapjoyPlugin.getTapPointsFailed += () => { };
			
			TapjoyPlugin.spendTapPointsSucceeded += (int points) => {
				// Example: 350 earned points are all spent through SpendTapPoints, but only 200
				// are credited.
				if(currencyPoints.Value > 200) {
					currencyPoints = 200;
				}
				Env.user.hcAmount += currencyPoints.Value;
				Env.analytic.TapjoyMoneyEvent(currencyPoints.Value);
				PopUps.InfoMsgBox(string.Format(LocalizationUtil.Localize("#get_tapjoy_points"), currencyPoints.Value), null);
				Env.gui.shop.UpdatePlayerInfoInUI();
				currencyPoints = 0;				
			};
			
			TapjoyPlugin.spendTapPointsFailed += () => { };
			
			TapjoyPlugin.awardTapPointsSucceeded += () => { };
			
			TapjoyPlugin.awardTapPointsFailed += () => { };

			TapjoyPlugin.tapPointsEarned += (int points) => {
				currencyPoints = points;
				TapjoyPlugin.SpendTapPoints(points);
			};
			
			// Closed views, finished videos and loaded ads query the balance again, which feeds
			// the spend path above.
			TapjoyPlugin.getFullScreenAdSucceeded += () => { TapjoyPlugin.GetTapPoints(); };
			
			TapjoyPlugin.getFullScreenAdFailed += () => { };
			
			TapjoyPlugin.getDisplayAdSucceeded += () => { TapjoyPlugin.GetTapPoints(); };
			
			TapjoyPlugin.getDisplayAdFailed += () => { };
			
			TapjoyPlugin.videoAdStarted += () => { };
			
			TapjoyPlugin.videoAdFailed += () => { };
			
			TapjoyPlugin.videoAdCompleted += () => { TapjoyPlugin.GetTapPoints(); };

			TapjoyPlugin.viewOpened += (TapjoyViewType viewType) => { };
			
			TapjoyPlugin.viewClosed += (TapjoyViewType viewType) => { TapjoyPlugin.GetTapPoints(); };
			
			TapjoyPlugin.showOffersFailed += () => { };
			
			Dictionary<string, object> connectParms = new Dictionary<string, object>();
			if (Application.platform == RuntimePlatform.Android) {
				// On Android the calling thread is attached to the JVM before the plugin makes
				// Java calls.
				AndroidJNI.AttachCurrentThread();
			}
			TapjoyPlugin.RequestTapjoyConnect("YOUR_TAPJOY_APP_ID", "YOUR_TAPJOY_SECRET_KEY", connectParms);
			TapjoyPlugin.GetTapPoints();
		}		
		
		private void InitAdColony() {
			AdColony.Configure("0.5", "YOUR_ADCOLONY_APP_ID", new string[] {
              "YOUR_ADCOLONY_ZONE_ID"
			});
			
			// Assignment replaces any earlier handler. A failed view grants nothing, and amounts
			// above 200 are clamped before crediting.
			AdColony.OnV4VCResult = (success, currency, amount) => {
				if(!success) return;
				if(amount > 200) {
					amount = 200;
				}
				Env.user.hcAmount += amount;
				Env.analytic.AdColonyMoneyEvent(amount);
				PopUps.InfoMsgBox(string.Format(LocalizationUtil.Localize("#get_adcolony_points"), amount), null);
				Env.gui.shop.UpdatePlayerInfoInUI();
			};
		}
		
		private void InitChartBoost() {
			Chartboost.CBBinding.init("YOUR_CHARTBOOST_APP_ID", "YOUR_CHARTBOOST_APP_SIGNATURE");
		}
	}
}
