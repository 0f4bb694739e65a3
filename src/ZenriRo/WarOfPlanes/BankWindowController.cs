/*
 * Runs the bank window: the player's currency totals, the purchase slots, and the offer-wall and
 * video-ad buttons. Start subscribes the buttons, collects every BankElementController under the
 * scroll panel, follows the player's money events, shows the totals, then fills each slot from
 * config and store data by its index. A slot click starts a store purchase for that index, or
 * shows a failure popup when the static bankCompromised flag is set. OnDestroy removes every
 * subscription that Start added.
 */
using UnityEngine;
using System;

namespace ZenriRo.WarOfPlanes
{
    public class BankWindowController : MonoBehaviour
    {
        public dfScrollPanel hc_SlotsScroll;
        public dfLabel totalHCLabel;
        public dfLabel totalSCLabel;
        public dfButton offerwallButton;
        public dfButton videoAdsButton;

        /// <summary>
        /// Filled in BindSlotsButtons and read by FillWindowFromConfig and UnBindSlotsButtons.
        /// </summary>
        private BankElementController[] _slots;

        /// <summary>
        /// Static, so one value is shared by every bank window; while it is true, no purchase is
        /// started.
        /// </summary>
        public static bool bankCompromised = false;

        void Start()
        {
            // BindButtons must run before FillWindowFromConfig, because it is where _slots gets
            // filled.
            BindButtons();
            BindToPlayerMoneyEvents();
            SetTotalMoneyVals();
            FillWindowFromConfig();
        }

        void Update()
        {

        }

        /// <summary>
        /// Removing the handlers from Env.user stops a destroyed window from receiving money
        /// updates.
        /// </summary>
        void OnDestroy()
        {
            UnbindButtons();
            UnBindToPlayerMoneyEvents();
        }

        
        #region Events
        private void BindButtons()
        {
            videoAdsButton.Click += OnVideoAds_ButtonClick;
            offerwallButton.Click += OnOfferWall_ButtonClick;
            BindSlotsButtons();
        }

        private void UnbindButtons()
        {
            videoAdsButton.Click -= OnVideoAds_ButtonClick;
            offerwallButton.Click -= OnOfferWall_ButtonClick;
            UnBindSlotsButtons();
        }

        private void BindSlotsButtons()
        {
            // Unity's GetComponentsInChildren also checks the scroll panel itself, and by default
            // it returns only active objects; a slot's data comes from its own index field, not
            // its position in this array.
            _slots = hc_SlotsScroll.gameObject.transform.GetComponentsInChildren<BankElementController>();
            foreach (var element in _slots)
            {
                element.ElementBuy += On_SlotClicked;
            }
        }

        private void UnBindSlotsButtons()
        {
            foreach (var element in _slots)
            {
                element.ElementBuy -= On_SlotClicked;
            }
        }
        
        /// <summary>
        /// The purchase is chosen by GetItemIdByIdx, and GetDataByIndex here only feeds the log
        /// line; an index outside 0 to 5 falls back to the first pack in both.
        /// </summary>
        private void On_SlotClicked(int index)
        {
			if (bankCompromised)
			{
				// The format argument is an empty string, so any placeholder in the localized text
				// is left blank.
				PopUps.InfoMsgBox(string.Format(LocalizationUtil.Localize("#item_buy_failed"), string.Empty), null);
				return;
			}
            int amount = 0;
            string price = string.Empty;
            int discount = 0;
            bool isHot = false;
            // The zero and empty starting values are needed only because C# requires locals to be
            // assigned; the out call overwrites all four.
            GetDataByIndex(index, out amount, out price, out discount, out isHot);
            Debug.Log("Bought "+amount+" +"+discount+"% for "+price);
            Unibiller.initiatePurchase(Unibiller.GetPurchasableItemById(GetItemIdByIdx(index)));
        }
        #endregion

        #region Filling Models

        /// <summary>
        /// Each slot is filled by its own index, and the int amount and discount widen to the float
        /// parameters of SelValues.
        /// </summary>
        private void FillWindowFromConfig()
        {
            int amount = 0;
            string price = string.Empty;
            int discount = 0;
            bool isHot = false;
            foreach (var element in _slots)
            {
                GetDataByIndex(element.index, out amount, out price, out discount, out isHot);
                element.SelValues(amount,price,discount,isHot);
            }
        }



        #endregion

        #region Money events

        private void SetTotalMoneyVals()
        {
            // Shows the current totals once; after that, the money-change handlers keep the labels
            // up to date.
            totalSCLabel.Text = string.Format("{0:0}", Env.user.scAmount);
            totalHCLabel.Text = string.Format("{0:0}", Env.user.hcAmount);
        }

        private void BindToPlayerMoneyEvents()
        {
            Env.user.SCAmountChanged += OnPlayerSCChanged;
            Env.user.HCAmountChanged += OnPlayerHCChanged;
        }

        private void UnBindToPlayerMoneyEvents()
        {
            Env.user.SCAmountChanged -= OnPlayerSCChanged;
            Env.user.HCAmountChanged -= OnPlayerHCChanged;
        }

        void OnPlayerSCChanged(float val)
        {
            totalSCLabel.Text = string.Format("{0:0}",val);
        }

        void OnPlayerHCChanged(float val)
        {
            totalHCLabel.Text = string.Format("{0:0}",val);
        }
        #endregion

        #region Helpers        
        /// <summary>
        /// Returns the entry for indexes 0 to 5 and the first entry (3) for any other index, for
        /// example 6 or -1.
        /// </summary>
        private int GetConfigCostByIdx(int index)
        {
            int[] hcForMoneyCfgs = new int[] { 
			                                    3,
			                                    5,
			                                    10,
                                                20,
			                                    50,
			                                    100
		                                      };
            if (index < 0 || index >= hcForMoneyCfgs.Length)
            {
                return hcForMoneyCfgs[0];
            }
            return hcForMoneyCfgs[index];
        }

        
        /// <summary>
        /// Uses the same order as the cases in GetDataByIndex, so index 2 gives the third pack id;
        /// out-of-range indexes give the first id.
        /// </summary>
        private string GetItemIdByIdx(int index)
        {
			
            string[] hcForMoneyCfgs = new string[] { 
			                                    "com.zenriro.wop.crystalpack_3_usd",
			                                    "com.zenriro.wop.crystalpack_5_usd",
			                                    "com.zenriro.wop.crystalpack_10_usd",
			                                    "com.zenriro.wop.crystalpack_20_usd",
			                                    "com.zenriro.wop.crystalpack_50_usd",
			                                    "com.zenriro.wop.crystalpack_100_usd"
		                                      };
            if (index < 0 || index >= hcForMoneyCfgs.Length)
            {
                return hcForMoneyCfgs[0];
            }
            return hcForMoneyCfgs[index];
        }
        
        // Index: 0-5
        private void GetDataByIndex(int index, out int amount, out string price, out int discount, out bool isHot)
        {
            string currency = "USD";
            // Each case looks up one store item and reads that pack's amount, discount and hot
            // flag from Env.configs.globals; the default repeats case 0.
            switch (index)
            {
                case 0:
                    var item_3  					= Unibiller.GetPurchasableItemById("com.zenriro.wop.crystalpack_3_usd");
                    amount 							= Env.configs.globals.hcForMoney_3;
                    // "???" is shown when the store gives no localized price string.
                    price  							= item_3.localizedPriceString ?? "???";              
                    discount 						= Env.configs.globals.discountForMoney_3; 
                    isHot 							= Env.configs.globals.isHitForMoney_3;   
                    break;
                case 1:
					var item_5  					= Unibiller.GetPurchasableItemById("com.zenriro.wop.crystalpack_5_usd");
                    amount 							= Env.configs.globals.hcForMoney_5;         
                    price  							= item_5.localizedPriceString ?? "???";             
                    discount 						= Env.configs.globals.discountForMoney_5; 
                    isHot 							= Env.configs.globals.isHitForMoney_5;  
                    break;
                case 2:
					var item_10  					= Unibiller.GetPurchasableItemById("com.zenriro.wop.crystalpack_10_usd");
                    amount 							= Env.configs.globals.hcForMoney_10;        
                    price  							= item_10.localizedPriceString ?? "???";             
                    discount 						= Env.configs.globals.discountForMoney_10; 
                    isHot 							= Env.configs.globals.isHitForMoney_10;  
                    break;
                case 3:
					var item_20  					= Unibiller.GetPurchasableItemById("com.zenriro.wop.crystalpack_20_usd");
                    amount 							= Env.configs.globals.hcForMoney_20;      
                    price  							= item_20.localizedPriceString ?? "???";             
                    discount 						= Env.configs.globals.discountForMoney_20; 
                    isHot 							= Env.configs.globals.isHitForMoney_20;  
                    break;
                case 4:
					var item_50  					= Unibiller.GetPurchasableItemById("com.zenriro.wop.crystalpack_50_usd");
                    amount 							= Env.configs.globals.hcForMoney_50;    
                    price  							= item_50.localizedPriceString ?? "???";              
                    discount 						= Env.configs.globals.discountForMoney_50; 
                    isHot 							= Env.configs.globals.isHitForMoney_50;  
                    break;
                case 5:
					var item_100  					= Unibiller.GetPurchasableItemById("com.zenriro.wop.crystalpack_100_usd");
                    amount 							= Env.configs.globals.hcForMoney_100;          
                    price  							= item_100.localizedPriceString ?? "???";            
                    discount 						= Env.configs.globals.discountForMoney_100; 
                    isHot 							= Env.configs.globals.isHitForMoney_100;    
                    break;
                default:
					var item  						= Unibiller.GetPurchasableItemById("com.zenriro.wop.crystalpack_3_usd");
                    amount 							= Env.configs.globals.hcForMoney_3;         
                    price  							= item.localizedPriceString ?? "???";             
                    discount 						= Env.configs.globals.discountForMoney_3; 
                    isHot 							= Env.configs.globals.isHitForMoney_3;   
                    break;
            }            
        }

        #endregion 

        private void OnOfferWall_ButtonClick(dfControl control, dfMouseEventArgs mouseEvent)
        {
            Env.ads.ShowAdOffers();                                
        }

        /// <summary>
        /// When ShowVideoAdOffers returns false, a localized notice is shown through
        /// InfoMsgBoxTimed with the value 5.
        /// </summary>
        private void OnVideoAds_ButtonClick(dfControl control, dfMouseEventArgs mouseEvent)
        {
            if (!Env.ads.ShowVideoAdOffers())
            {
                PopUps.InfoMsgBoxTimed(LocalizationUtil.Localize("#no_video_ads_avaible"),null,5);
            }               
        }
    }
}
