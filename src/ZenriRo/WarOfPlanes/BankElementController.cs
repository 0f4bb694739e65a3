/*
 * Drives one purchase slot in the bank: its amount, price text, discount badge with bonus amount,
 * and "hot" badge. Start subscribes the buy button and applies the public serialized values. The
 * window calls SelValues to set the real data. A click raises ElementBuy with this slot's index,
 * so the listener never needs to know which component fired.
 */
using System;
using UnityEngine;

namespace ZenriRo.WarOfPlanes
{
    public class BankElementController : MonoBehaviour
    {
        public dfLabel priceLabel;
        public dfLabel amountLabel;
        public dfLabel additionalAmountLabel;
        public dfLabel discountLabel;
        public dfControl discountBadgeSprite;
        public dfControl hotBadgeSprite;
        public dfButton buyButton;
        /// <summary>
        /// Identifies the slot to listeners; the bank window also uses it to choose the config
        /// data.
        /// </summary>
        public int index;

        /// <summary>
        /// Public so Unity serializes these fields; Start displays them until SelValues replaces
        /// them.
        /// </summary>
        public float _discountVal;
        public float _priceVal;
        public float _amountVal;
        public bool _isHotVal;
        public String _currencyVal = "USD";
        public String _priceStr = string.Empty;

        public event Action<int> ElementBuy;

        void Start()
        {
            buyButton.Click += OnBuyButtonClick;
            SetDefaultElementsVisibility();
            // Uses the string price overload, because _priceStr holds the already formatted text.
            SelValues(_amountVal, _priceStr, _discountVal, _isHotVal);
        }

        void Update()
        {

        }

        private void OnDestroy()
        {
            buyButton.Click -= OnBuyButtonClick;
        }


        /// <summary>
        /// Sets the amount before the discount, because SetDiscount computes the bonus from
        /// _amountVal.
        /// </summary>
        public void SelValues(float amount, float price, string currency, float discountInPercents, bool isHot)
        {
            SetAmount(amount);
            SetPrice(price, currency);
            SetDiscount(discountInPercents);
            SetHot(isHot);
        }

        public void SelValues(float amount, string price, float discountInPercents, bool isHot)
        {
            SetAmount(amount);
            SetPrice(price);
            SetDiscount(discountInPercents);
            SetHot(isHot);
        }

        public void SetAmount(float amount)
        {
            _amountVal = amount;
            // "{0:0}" shows no decimals and rounds, so 12.6 is shown as "13".
            amountLabel.Text = string.Format("{0:0}",_amountVal);
        }

        public void SetPrice(float price, string currency)
        {
            _priceVal = price;
            // The price is rounded to a whole number before the currency, for example 4.99 with
            // "USD" gives "5 USD"; the string overload then stores and shows it.
            SetPrice(string.Format("{0:0} {1}",_priceVal, currency));
        }


        public void SetPrice(string price)
        {
            _priceStr = price;
            priceLabel.Text = price;
        }

        /// <summary>
        /// A discount of 0 or less hides both the badge and the bonus label. Otherwise the bonus is
        /// the amount times the percent, rounded down; for example an amount of 100 at 15 gives
        /// "15%" and "+15".
        /// </summary>
        public void SetDiscount(float discountInPercents)
        {
            float additionalHC = 0;
            _discountVal = discountInPercents;
            if (_discountVal > 0)
            {
                discountBadgeSprite.IsVisible = true;
                discountLabel.Text = string.Format("{0:0}{1}", _discountVal, "%");
                additionalHC = Mathf.FloorToInt(_amountVal * (_discountVal / 100.0f));
                additionalAmountLabel.IsVisible = true;
                additionalAmountLabel.Text = string.Format("{0}{1}", "+", additionalHC);
            }
            else
            {
                discountBadgeSprite.IsVisible = false;
                additionalAmountLabel.IsVisible = false;
            }
        }
        public void SetHot(bool isHot)
        {
            _isHotVal = isHot;
            // Hidden first and shown again only for hot, so the badge always matches the flag.
            hotBadgeSprite.IsVisible = false;
            if (_isHotVal)
            {
                hotBadgeSprite.IsVisible = true;
            }
        }

        private void SetDefaultElementsVisibility()
        {
            discountBadgeSprite.IsVisible = false;
            additionalAmountLabel.IsVisible = false;
            hotBadgeSprite.IsVisible = false;
        }

        #region Events
        void OnBuyButtonClick(dfControl control, dfMouseEventArgs mouseEvent)
        {
            // Null when nobody subscribed, so a click with no listener is ignored.
            if (ElementBuy != null)
                ElementBuy(index);
        }

        #endregion
    }
}
