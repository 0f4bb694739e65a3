/*
 * Maps each spreadsheet sheet name to a config type, then fills the base container from the
 * Game.xls file. The file comes from a downloaded folder, or from the built-in DefaultConfigs
 * resources when the folder is empty or any file in it fails to load. After loading, it links rows
 * by their id column, logs every row, and caches the reward rows and the first Globals row. Helper
 * methods pick upgrades a plane has not yet installed and build plane configs with upgrades
 * applied.
 */
using UnityEngine;

using System;
using System.Text;
using System.Collections.Generic;

namespace ZenriRo.WarOfPlanes
{
    /// <summary>
    /// Класс для работы с конфиг-файлами
    /// </summary>
    public class GameConfigs : XLSConfigsContainer
    {
        /// <summary>
        /// Every file listed here must load from the folder. Otherwise the whole set is reloaded
        /// from resources.
        /// </summary>
        private string[] _filesList;
        private RewardCfg[] _rewards;
        private GameGlobalsCfg _globals;

        public GameConfigs()
        {
            AddSheetType("GameModes", typeof(GameModeCfg));
            AddSheetType("Planes", typeof(PlaneCfg));
            AddSheetType("FlightParams", typeof(PlaneMovementCfg));
            AddSheetType("Guns", typeof(ProjectileWeaponCfg));
            AddSheetType("Globals", typeof(GameGlobalsCfg));
            AddSheetType("LevelupRewards", typeof(RewardCfg));
            AddSheetType("Upgrades_Health", typeof(PlaneHealthUpgradeCfg));
            AddSheetType("Upgrades_FlightParams", typeof(PlaneFlightUpgradeCfg));
            AddSheetType("Upgrades_Gun", typeof(PlaneGunUpgradeCfg));
            AddSheetType("Upgrades_Bomb", typeof(PlaneBombUpgradeCfg));
			AddSheetType("Bots", typeof(BotCfg));
			AddSheetType("BotNames", typeof(BotNameCfg));

            _filesList = new string[] { "Game.xls" };
        }

        public RewardCfg[] rewards { get { return _rewards; } }
        public GameGlobalsCfg globals { get { return _globals; } }

        /// <summary>
        /// Загрузка конфигов по всем заданным путям без синхронизации URLов
        /// По очереди проверяется - если файл со собответствующим путем в указанной папке filesFolderPath, то он обрабатывается
        /// иначе используется дефолтный ресурс
        /// </summary>
        public void Load(string filesFolderPath)
        {
            if (string.IsNullOrEmpty(filesFolderPath) || !LoadFromDownloadedFiles(filesFolderPath))
            {
                // Clear drops anything a partial download load added, so the sources are never
                // mixed.
                Clear();
                LoadFromResources();
            }

            AutoUpdateLinks("id");

            LogConfigs();

            _rewards = GetAllConfigs<RewardCfg>();
            // Expects the Globals sheet to yield at least one row, and keeps only the first.
            _globals = GetAllConfigs<GameGlobalsCfg>()[0];
        }

        private bool LoadFromResources()
        {
            var folder = "DefaultConfigs";
            var success = true;

            foreach (string file in _filesList)
                success = AddXLSAsset(string.Format("{0}/{1}", folder, file)) && success;

            return success;
        }

        private bool LoadFromDownloadedFiles(string filesFolderPath)
        {
            var success = true;

            foreach (string file in _filesList)
                success = AddXLSFile(string.Format("{0}/{1}", filesFolderPath, file)) && success;

            return success;
        }

        private void LogConfigs()
        {
            StringBuilder sb = new StringBuilder("Configs log\n");

            // For each sheet, logs its name and row count, then the ToString of every row.
            foreach (KeyValuePair<string, object[]> cfgPair in _configs)
            {
                sb.AppendFormat("\nCFG[{0}] : count = {1}\n", cfgPair.Key, cfgPair.Value.Length);
                foreach (object cfg in cfgPair.Value)
                    sb.AppendFormat("   {0}\n", cfg.ToString());
            }

            Debug.Log(sb.ToString());
        }

        /// <summary>
        /// Returns up to count non-null upgrades from planeCfg.upgradesList in list order. It skips
        /// those whose id appears in the ';'-separated installedUpgradesIds. A null list gives an
        /// empty array.
        /// </summary>
        public PlaneUpgradeCfg[] GetFirstUninstalledUpgrades(PlaneCfg planeCfg, string installedUpgradesIds, int count)
        {
            var upgrades = new List<PlaneUpgradeCfg>();
            var upgradesList = planeCfg.upgradesList;

            if (upgradesList != null)
            {
                if (string.IsNullOrEmpty(installedUpgradesIds))
                {
                    // With nothing installed, only the first count slots are checked. Null slots
                    // are skipped, so the result can be shorter than count.
                    count = Mathf.Min(count, upgradesList.Length);
                    for (int i = 0; i < count; i++)
                    {
                        if (upgradesList[i] != null)
                            upgrades.Add(upgradesList[i]);
                    }
                }
                else
                {
                    // Example: a list A, B, C, D with installed "A;C" and count 1 returns B. Ids
                    // are compared exactly, so spaces around a ';' stop a match.
                    var installedUpggradesParts = installedUpgradesIds.Split(';');
                    var index = 0;
                    foreach (var upgrade in upgradesList)
                    {
                        var uninstalled = true;
                        foreach (var upgradeId in installedUpggradesParts)
                        {
                            if (upgrade != null && upgrade.id == upgradeId)
                            {
                                uninstalled = false;
                                break;
                            }
                        }

                        if (upgrade != null && uninstalled)
                        {
                            upgrades.Add(upgrade);
                            index++;
                        }

                        // Stops as soon as count uninstalled upgrades have been collected.
                        if (index >= count)
                            break;
                    }
                }
            }

            return upgrades.ToArray();
        }

        /// <summary>
        /// Применяет к копии конфига самолета upgradesIds имеющиеся апгрейды
        /// </summary>
        /// <returns>The upgraded planes cfg.</returns>
        /// <param name="planeCfgId">Plane config id.</param>
        /// <param name="upgradesIds">String id's of upgrades splitted with ';'</param>
        public PlaneCfg GetUpgradedPlaneCfg(string planeCfgId, string upgradesIds)
        {
            // Looks up the base plane by its id, then applies the upgrades as in the overload
            // below.
            return GetUpgradedPlaneCfg(GetConfig<PlaneCfg>(planeCfgId), upgradesIds);
        }

        public PlaneCfg GetUpgradedPlaneCfg(PlaneCfg baseCfg, string upgradesIds)
        {
            // Upgrades are applied to the object Clone returns, not to baseCfg itself.
            PlaneCfg upgradedPlaneCfg = baseCfg.Clone();

            if (!string.IsNullOrEmpty(upgradesIds))
            {
                // The id string is passed to GetConfigs as given. Upgrades apply in the order
                // returned, and null entries are skipped.
                PlaneUpgradeCfg[] upgrades = GetConfigs<PlaneUpgradeCfg>("id", upgradesIds);
                foreach (PlaneUpgradeCfg upgradeCfg in upgrades)
                {
                    if (upgradeCfg != null) upgradeCfg.ApplyUpgrade(upgradedPlaneCfg);
                }
            }

            return upgradedPlaneCfg;
        }
    }
}
