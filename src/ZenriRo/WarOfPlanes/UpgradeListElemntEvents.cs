/*
 * Drives one row of an upgrade list. It fills the row from a PlaneUpgradeCfg, shows the apply
 * button and price panel while the row is focused, and reports selection and apply presses as
 * events carrying the row index and config. Focus can come from code through SetFocus and Unfocus,
 * or through the focus and click handlers, and both paths share the same highlight and reset
 * steps. Start captures the name color that SetUnselected restores, so Start must run before a row
 * is unselected.
 */
using System;
using UnityEngine;

namespace ZenriRo.WarOfPlanes
{
    public class UpgradeListElemntEvents : MonoBehaviour
    {
        public dfSprite upgradeTypeSprite;
        public dfPanel upgradePriceInfoPanel;
        public dfLabel upgradeNameLabel;
        
        public dfLabel upgradePriceLabel;
        public dfLabel upgradeTimeLabel;
        
        public dfButton upgradeApplyButton;

        public int elementIndex;

        public Color selectionColor;

        public event Action<int, PlaneUpgradeCfg> ElementSelected;
        public event Action<int, PlaneUpgradeCfg> UpgradeApplied;

        private Color _initialNameColor;

        private PlaneUpgradeCfg _data;

        void Start()
        {
            upgradeApplyButton.Click += OnApplyClick;

            _initialNameColor = upgradeNameLabel.Color;

            upgradeApplyButton.Hide();
            upgradePriceInfoPanel.IsVisible = false;
        }

        public void SetElementContent(string icon, PlaneUpgradeCfg data)
        {
            string timeString = string.Empty;

            // Under a minute, the time is shown as a fraction of a minute; for example, 30 seconds
            // gives 0.5min.
            if (data.time < 60)
            {
                float minute = data.time / 60.0f;
                timeString = string.Format("{0:0.0}{1}", minute, "min");
            }
            else if (data.time < 60 * 60)
            {
                // Seconds are truncated to an int before dividing, so 150.9 gives 2min.
                int minute = (int)data.time / 60;
                timeString = string.Format("{0}{1}", minute, "min");
            }
            else if (data.time < 60 * 60 * 24)
            {
                int hour = (int)data.time / (60 * 60);
                // For example, 3725 seconds gives 3725/3600 = 1 hour and 62 % 60 = 2 minutes,
                // shown as 1h 2min.
                int minute = ((int)data.time / 60) % 60;
                timeString = string.Format("{0}{1} {2}{3}", hour, "h", minute, "min");
            }
            else
            {
                int day = (int)data.time / (60 * 60 * 24);
                // For example, 90061 seconds gives 1d, 25 % 24 = 1h and 1501 % 60 = 1min.
                int hour = ((int)data.time / (60 * 60))%24;
                int minute = ((int)data.time / 60)%60;
                timeString = string.Format("{0}{1} {2}{3} {4}{5}", day, "d", hour, "h", minute, "min");
            }

            upgradeTypeSprite.SpriteName = icon;
            upgradeNameLabel.Text = data.uiName;
            // Concatenating with an empty string turns the price into text.
            upgradePriceLabel.Text = string.Empty + data.price;
            upgradeTimeLabel.Text = timeString;

            // The config is kept so that events raised later carry this row's data.
            _data = data;
        }

        public void SetSelected()
        {
            if (ElementSelected != null)
            {
                ElementSelected(elementIndex, _data);
            }
        }

        public void SetFocus()
        {
            upgradeNameLabel.Color = selectionColor;
            upgradeApplyButton.Show();
            upgradePriceInfoPanel.IsVisible = true;
            dfControl control = GetComponent<dfControl>();
            control.Focus();

            SetSelected();
        }

        public void Unfocus()
        {
            dfControl control = GetComponent<dfControl>();
            control.Unfocus();

            SetUnselected();
        }

        void OnClick(dfControl control, dfMouseEventArgs args)
        {
            SetFocus();
            // SetFocus already raises ElementSelected, so a click raises it a second time here.
            SetSelected();
        }

        void OnGotFocus(dfControl control, dfFocusEventArgs args)
        {
            upgradeNameLabel.Color = selectionColor;
            upgradeApplyButton.Show();
            upgradePriceInfoPanel.IsVisible = true;

            SetSelected();
        }

        void OnLostFocus(dfControl control, dfFocusEventArgs args)
        {
            SetUnselected();
        }

        private void SetUnselected()
        {
            upgradeNameLabel.Color = _initialNameColor;
            upgradeApplyButton.Hide();
            upgradePriceInfoPanel.IsVisible = false;
        }

        private void OnApplyClick(dfControl control, dfMouseEventArgs mouseEvent)
        {
            if (UpgradeApplied != null)
            {
                UpgradeApplied(elementIndex, _data);
            }
        }

        void OnDestroy()
        {
            upgradeApplyButton.Click -= OnApplyClick;
        }
    }
}
