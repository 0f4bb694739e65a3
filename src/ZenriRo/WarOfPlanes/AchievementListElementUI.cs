/*
 * Shows one achievement as a list row: its description, icon, progress, reward amount, and a claim
 * button. Init stores the achievement and fills the widgets from it. A MouseDown on the claim
 * button claims the reward, adds it to Env.user.hcAmount and reports it to analytics. The row's
 * look tracks three states: locked, ready to claim, and claimed.
 */
using UnityEngine;

namespace ZenriRo.WarOfPlanes
{
    public class AchievementListElementUI : MonoBehaviour
    {
        public dfLabel descriptionLabel;
        public dfSprite achievementSprite;
        public dfButton claimButton;
        public dfProgressBar achievementProgress;
        public dfLabel hcAmountLabel;
        public dfSprite hcIconSprite;
        public dfLabel finishedLabel;
        private dfPanel _panel;
        /// <summary>
        /// Null until Init is called; FillInfo and ClaimMouseDown do nothing while it is null.
        /// </summary>
        private GameAchievement _achievement;

        /// <summary>
        /// Subscribes once; OnDestroy removes the same handler so the button does not call into a
        /// destroyed row.
        /// </summary>
        public void Start()
        {
            _panel = GetComponent<dfPanel>();
            claimButton.MouseDown += ClaimMouseDown;
        }

        private void OnDestroy()
        {
            claimButton.MouseDown -= ClaimMouseDown;
        }

        /// <summary>
        /// Can run before Start, because FillInfo uses only the serialized widget fields.
        /// </summary>
        public void Init(GameAchievement achievement)
        {
            _achievement = achievement;            
			FillInfo();
        }

        void FillInfo()
        {
            if (_achievement != null)
            {
                // The current state is loaded first so that the progress and flags read below are
                // up to date.
                _achievement.LoadCurrentState();
                descriptionLabel.Text = LocalizationUtil.Localize(_achievement.description);
                achievementSprite.SpriteName = _achievement.iconName;
                hcAmountLabel.Text = _achievement.rewardHC.ToString();
                achievementProgress.MaxValue = _achievement.targetVal;
                achievementProgress.Value = _achievement.currentVal;
                // Reset to hidden on every fill, so it shows only when the claimed branch below
                // sets it again.
                finishedLabel.IsVisible = false;
                // Unlocked icons are fully opaque, and locked ones are drawn at half opacity.
                if(_achievement.isUnlocked)
                {
                    achievementSprite.Opacity = 1.0f;
                }
                else
                {
                    achievementSprite.Opacity = 0.5f;
                }
                if(_achievement.IsReadyForClaim())
                {
                    claimButton.IsVisible = true;
                }
                else
                {
                    claimButton.IsVisible = false;
                }
                // Checked after the ready-for-claim test on purpose, so a claimed achievement
                // always ends with the button hidden and the finished label shown.
                if(_achievement.isClaimed)
                {
                    claimButton.IsVisible = false;
                    hcAmountLabel.IsVisible = false;
                    hcIconSprite.IsVisible = false;
                    finishedLabel.IsVisible = true;
                }
            }
        }

        private void ClaimMouseDown(dfControl control, dfMouseEventArgs mouseEvent)
        {
            if (_achievement != null)
            {
                // An achievement that is already claimed only hides the button, so the reward is
                // not added a second time.
                if (_achievement.isClaimed)
                {
                    claimButton.IsVisible = false;
                    return;
                }
                // The amount returned by ClaimReward is added to the player's currency and sent to
                // analytics; the row switches to its finished look.
                int amountClaimed = _achievement.ClaimReward();
                claimButton.IsVisible = false;
                achievementSprite.Opacity = 1.0f;                
                hcAmountLabel.IsVisible = false;
                hcIconSprite.IsVisible = false;
                finishedLabel.IsVisible = true;  
                Env.user.hcAmount += amountClaimed;
                Env.analytic.AchievementHCIncomeEvent(_achievement.id, amountClaimed);
            }
        }
    }
}
