/*
 * Loads GameConfigs from the bundled workbook or from a folder holding a patched copy of it. It
 * checks that rows become typed configs, that links between configs resolve to shared instances,
 * that comment rows are dropped, and how the helpers apply or offer plane upgrades. The last test
 * drives the CfgLoadTest component through its GUI buttons against its own test sheet.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;
using Xunit;
using ZenriRo.WarOfPlanes;

// Job "load the game's configs": GameConfigs over the bundled workbook Resources/DefaultConfigs/Game.xls.bytes (resource name DefaultConfigs/Game.xls).
public class ConfigsTests
{
	static GameConfigs Load(string folder)
	{
		EngineHost.Reset();
		GameConfigs configs = new GameConfigs();
		configs.Load(folder);
		return configs;
	}

	[Fact]
	public void LoadNullGivesBundledConfigsWithLinksResolved()
	{
		GameConfigs configs = Load(null);

		Assert.Equal(new[] { 1, 2, 3, 4, 5 }, configs.rewards.Select(r => r.level));
		Assert.Equal(1500f, configs.rewards[4].xpRequired);
		Assert.Equal("p_biplane", configs.globals.startPlaneID);
		Assert.True(configs.globals.isHitForMoney_10);

		PlaneCfg plane = configs.GetConfig<PlaneCfg>("p_biplane");
		// A link resolves to the instance registered under its id, not a copy, hence Same.
		Assert.Same(configs.GetConfig<ProjectileWeaponCfg>("gun_mg_light"), plane.gunCfg);
		Assert.Equal(WeaponClass.Bomb, plane.bombCfg.weaponClass);
		Assert.Equal(150f, plane.flightParameters.rotationSpeed);
		Assert.Equal("up_bip_hp1;up_bip_gun1;up_bip_fl1;up_bip_bomb1;up_bip_hp2", string.Join(";", plane.upgradesList.Select(u => u.id)));
		Assert.IsType<PlaneGunUpgradeCfg>(plane.upgradesList[1]);
		Assert.Equal(3, configs.GetAllConfigs<BotCfg>().Length);
	}

	[Fact]
	public void LoadFolderUsesItsWorkbookAndFallsBackWhenMissing()
	{
		string folder = Path.Combine(Path.GetTempPath(), "cfg-" + Guid.NewGuid());
		Directory.CreateDirectory(folder);
		// A downloaded workbook: the bundled one with a plane renamed (same length, in place).
		byte[] xls = File.ReadAllBytes(Path.Combine(AppContext.BaseDirectory, "Resources/DefaultConfigs/Game.xls.bytes"));
		// Both names are 12 characters, which is 24 bytes in UTF-16, so the swap leaves every
		// record's length unchanged.
		byte[] from = Encoding.Unicode.GetBytes("Heavy Bomber"), to = Encoding.Unicode.GetBytes("Night Bomber");
		to.CopyTo(xls, xls.AsSpan().IndexOf(from));
		// Two cells left empty: the game mode's scenes and the id of the second flight row (LABEL record 0x204 made BLANK 0x201).
		foreach (string cell in new[] { "Map_Bombing_01", "fp_stormer" })
			xls[xls.AsSpan().LastIndexOf(Encoding.Unicode.GetBytes(cell)) - 13] = 0x01;
		// The file is saved as Game.xls, the name the loader takes from the folder.
		File.WriteAllBytes(Path.Combine(folder, "Game.xls"), xls);

		GameConfigs loaded = Load(folder);
		Assert.Equal("Night Bomber", loaded.GetConfig<PlaneCfg>("p_bomber").uiName);
		Assert.Null(loaded.GetConfig<GameModeCfg>("bombing").scenes);
		// With the stormer's flight id blanked, the bomber still links to fp_bomber, so one empty
		// id does not break the other links.
		Assert.Same(loaded.GetConfig<PlaneMovementCfg>("fp_bomber"), loaded.GetConfig<PlaneCfg>("p_bomber").flightParameters);
		// A folder without the workbook falls back to the bundled one, with its original name.
		Assert.Equal("Heavy Bomber", Load(Path.Combine(folder, "missing")).GetConfig<PlaneCfg>("p_bomber").uiName);
		Directory.Delete(folder, true);
	}

	[Fact]
	public void UpgradedPlaneCfgChangesACopyAndSkipsUnknownIds()
	{
		GameConfigs configs = Load(null);

		PlaneCfg upgraded = configs.GetUpgradedPlaneCfg("p_biplane", "up_bip_hp1;no_such_upgrade;up_bip_fl1;up_bip_gun1;up_bip_bomb1");

		// Each listed upgrade raises one value: health 100 → 110, flight 40 → 45, gun 30 → 35,
		// bomb 30 → 35. The unknown id changes nothing.
		Assert.Equal(new[] { 110f, 45f, 35f, 35f }, new[] { upgraded.uiHealth, upgraded.flightParameters.uiParam, upgraded.gunCfg.uiParam, upgraded.bombCfg.uiParam });
		PlaneCfg plane = configs.GetConfig<PlaneCfg>("p_biplane");
		// The base config keeps its values, so the upgrades went to a copy.
		Assert.Equal(new[] { 100f, 40f, 30f, 30f }, new[] { plane.uiHealth, plane.flightParameters.uiParam, plane.gunCfg.uiParam, plane.bombCfg.uiParam });
	}

	[Fact]
	public void FirstUninstalledUpgradesSkipInstalledAndStopAtCount()
	{
		GameConfigs configs = Load(null);

		PlaneUpgradeCfg[] offer = configs.GetFirstUninstalledUpgrades(configs.GetConfig<PlaneCfg>("p_biplane"), "up_bip_hp1;up_bip_fl1", 2);

		// The list order is hp1, gun1, fl1, bomb1, hp2. Skipping the installed hp1 and fl1 leaves
		// gun1, bomb1, hp2, and the count of 2 stops before hp2.
		Assert.Equal(new[] { "up_bip_gun1", "up_bip_bomb1" }, offer.Select(u => u.id));
	}

	[Fact]
	public void CommentRowMakesNoConfig()
	{
		// The bundled Planes sheet has a '~' row between its first and second plane.
		GameConfigs configs = Load(null);

		Assert.Equal(new[] { "p_biplane", "p_stormer", "p_bomber" }, configs["Planes"].Cast<PlaneCfg>().Select(p => p.id));
	}

	[Fact]
	public void CfgLoadTestLoadButtonLoadsTestSheet()
	{
		EngineHost.Reset();
		CfgLoadTest loader = new GameObject("CfgLoadTest").AddComponent<CfgLoadTest>();

		EngineHost.QueueButton("Load");
		EngineHost.QueueButton("Auto Update links");
		EngineHost.RunFrame();

		// Load and Auto Update links are both queued before a single frame, after which the
		// sheet's three rows are loaded with their links resolved.
		Assert.Equal(3, loader._xlsCfg["TestSheet"].Length);
		CfgLoadTest.TestCFG first = loader._xlsCfg.GetConfig<CfgLoadTest.TestCFG>("idx1");
		Assert.Equal(new object[] { 1, 1.5f, true }, new object[] { first.tiParam1, first.tfParam2, first.tbParam3 });
		Assert.Equal(new[] { "idx2", "idx3" }, first.linkIds.Select(c => c.id));
		Assert.Same(loader._xlsCfg.GetConfig<CfgLoadTest.TestCFG>("idx2"), first.linkId);
	}
}
