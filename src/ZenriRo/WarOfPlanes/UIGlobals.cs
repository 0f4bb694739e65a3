/*
 * Static UI constants: sprite names for currency, plane stats, plane classes and plane actions,
 * action-button colours, localization keys, and the current language set by
 * SetSupportedLocalization.
 */
using ZenriRo.WarOfPlanes;
using UnityEngine;
using System.Collections.Generic;

namespace ZenriRo.WarOfPlanes {

	public class UIGlobals {

		static Dictionary<string, int> gv;

		public static string icon_HC = "icon_diamond_white_32";
		public static string icon_SC = "icon_money_white_32";

		public static string icon_PlaneHealth = "icon_health_white_32";
		public static string icon_PlaneControls = "icon_plane_white_32";
		public static string icon_PlaneGuns = "icon_mgun_white_32";
		public static string icon_PlaneBombs = "icon_bomb_white_40";

		/// <summary>
		/// The plane-class icons reuse the sprite names of the health, controls and guns icons
		/// above.
		/// </summary>
		public static string icon_PlaneClassAttacker = "icon_health_white_32";
		public static string icon_PlaneClassFighter = "icon_plane_white_32";
		public static string icon_PlaneClassBomber = "icon_mgun_white_32";

		public static string icon_PlaneActionBuy = "plane_state_buy_white_48";
		public static string icon_PlaneActionRepair = "plane_state_repair_white_48";
		public static string icon_PlaneActionUpgrade = "plane_state_upgrade_white_48";
		public static string icon_PlaneActionLocked = "plane_state_lock_white_48";

		/// <summary>
		/// Color32 channels run from 0 to 255; the locked colour's alpha of 128 makes it half
		/// transparent.
		/// </summary>
		public static Color32 color_ActionButtonUpgrade = new Color32( 128, 128, 0, 255 ); // Yellow&Black
		public static Color32 color_ActionButtonRepairNow = new Color32( 255, 128, 0, 255 ); // Orange
		public static Color32 color_ActionButtonUpgradeNow = new Color32( 64, 128, 64, 255 ); // Green
		public static Color32 color_ActionButtonBuy = new Color32( 64, 64, 128, 255 ); // blue
		public static Color32 color_ActionButtonLocked = new Color32( 64, 64, 64, 128 ); // grey


		//TEXTS
		public static string text_GameName = "#game_name";

		public static string text_ActionButtonUpgrade = "#action_upgrade";
		public static string text_ActionButtonRepairNow = "#action_repair_now";
		public static string text_ActionButtonUpgradeNow = "#action_upgrade_now";
		public static string text_ActionButtonBuy = "#action_buy";
		public static string text_ActionButtonLocked = "#action_locked";

		public static string text_PlaneStateLockedByLevel = "#state_need_level";
		public static string text_PlaneStateRepairing = "#state_repairing"; // %d min
		public static string text_PlaneStateUpgrading = "#state_upgrading"; // %d min
		public static string text_PlaneStateReady = "#state_ready_for_upgrade";

		public static string text_ConvertHCtoSC = "#convert_hc_to_sc";
		public static string text_ConvertHCtoSC_End = "#convert_hc_to_sc_end";
		public static string text_ConvertHCtoTime = "#convert_hc_to_time";
		public static string text_ConvertHCtoTime_End = "#convert_hc_to_time_end";
		public static string text_WantBuyThisPlane = "#wanna_buy_this_plane";
		public static string text_FinishUpgradeFirst = "#finish_upgrade_first";
		public static string text_FinishRepairFirst = "#finish_repair_first";
		public static string text_PlaneLocked = "#plane_locked";

		public static string text_NotificationRepairFinished = "#repair_finished_notification";
		public static string text_NotificationUpgradeFinished = "#upgrade_finished_notification";

		/// <summary>
		/// English until SetSupportedLocalization is called; outside code reads it only through
		/// currentLocalizationCode.
		/// </summary>
		private static dfLanguageCode _currentLocalizationCode = dfLanguageCode.EN;
		public static dfLanguageCode currentLocalizationCode
		{
			get
			{
				return _currentLocalizationCode;
			}
		}

		/// <summary>
		/// Maps a language name to a code: "Russian" gives RU, while "English" and any other
		/// string, null included, give EN through the default case.
		/// </summary>
		public static void SetSupportedLocalization( string localizationCode )
		{
			switch ( localizationCode )
			{
			case "English":
				_currentLocalizationCode = dfLanguageCode.EN;
				break;
			case "Russian":
				_currentLocalizationCode = dfLanguageCode.RU;
				break;
			default:
				_currentLocalizationCode = dfLanguageCode.EN;
				break;
			}
		}
	}
}
