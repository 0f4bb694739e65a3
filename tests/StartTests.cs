/*
 * Exercises the first scene's start-up path against a local HTTP server. FirstScene builds the
 * Boot object as the start does, adding a downloader pointed at Serve's address when one is given,
 * and StartToShop runs frames until the hangar scene loads. The fields hold the server, the bodies
 * it returns by path and a log of every requested path, which tests use to count downloads.
 * Dispose restores the culture, closes the server and deletes the persistent data folder, so
 * cached files do not carry over between tests.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using Parse;
using UnityEngine;
using Xunit;
using ZenriRo.WarOfPlanes;

// The start (issue 7): the first scene as start/Program.cs builds it, configs refreshed from a config
// server on 127.0.0.1, the force-update and download-error paths, the profile kept in PlayerPrefs.
public class StartTests : IDisposable
{
	private HttpListener _http;
	private readonly Dictionary<string, byte[]> _files = new Dictionary<string, byte[]>();
	private readonly List<string> _requests = new List<string>();

	/// <summary>
	/// Captured at construction so Dispose can restore the culture a test switches to.
	/// </summary>
	private readonly CultureInfo _culture = CultureInfo.CurrentCulture;

	public StartTests()
	{
		ScreenKit.World();
	}

	public void Dispose()
	{
		CultureInfo.CurrentCulture = _culture;
		if (_http != null) _http.Close();
		if (Directory.Exists(EngineHost.persistentDataPath)) Directory.Delete(EngineHost.persistentDataPath, true);
	}

	// A config server on a free loopback port serving _files by path; returns its address.
	private string Serve(string meta)
	{
		// Binding to port 0 lets the OS pick a free port. The probe is stopped at once so the
		// HttpListener can claim that port.
		var probe = new TcpListener(IPAddress.Loopback, 0);
		probe.Start();
		string url = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/";
		probe.Stop();
		// meta.txt carries the revision and minimum version the downloader compares; Game.xls is
		// served from the bundled workbook's bytes.
		_files["/meta.txt"] = System.Text.Encoding.ASCII.GetBytes(meta);
		_files["/Game.xls"] = ((TextAsset)Resources.Load("DefaultConfigs/Game.xls")).bytes;
		_http = new HttpListener();
		_http.Prefixes.Add(url);
		_http.Start();
		// A background loop answers one request at a time. It logs each path under a lock and
		// returns 404 for any path not in _files.
		Task.Run(() =>
		{
			while (_http.IsListening)
			{
				HttpListenerContext c;
				// Closing the listener makes GetContext throw one of these exceptions, which ends
				// the loop.
				try { c = _http.GetContext(); } catch (HttpListenerException) { return; } catch (ObjectDisposedException) { return; }
				byte[] body;
				lock (_requests) _requests.Add(c.Request.Url.AbsolutePath);
				if (_files.TryGetValue(c.Request.Url.AbsolutePath, out body)) c.Response.OutputStream.Write(body, 0, body.Length);
				else c.Response.StatusCode = 404;
				c.Response.Close();
			}
		});
		return url;
	}

	// The first scene as the start builds it: a Boot with LoadOptions, and a downloader when a server is given.
	private static Boot FirstScene(string serverUrl)
	{
		var boot = new GameObject("Boot").AddComponent<Boot>();
		boot.gameObject.AddComponent<LoadOptions>();
		// With a null url no downloader is attached.
		if (serverUrl != null)
		{
			var loader = boot.gameObject.AddComponent<WWWFileLoaderToCache>();
			loader.urlForDownloadReleaseMeta = serverUrl + "meta.txt";
			loader.filesForDownloadRelease = new[] { new FileData { name = "Game.xls", URL = serverUrl + "Game.xls" } };
			loader.downloadOnStart = true;
			boot.cacheDownloader = loader;
		}
		return boot;
	}

	private static void StartToShop(string serverUrl)
	{
		FirstScene(serverUrl);
		// Up to 40 frames are allowed for the loading screen and the hangar; the extra frame runs
		// the hangar's first update.
		EngineHost.RunUntil(() => EngineHost.loadedLevels.Contains("Planes_Shop_UI"), 40);
		EngineHost.RunFrame();
	}

	[Theory]
	[InlineData(false)]
	[InlineData(true)]
	public void FirstStartMakesTheDefaultProfileAndTheServerUser(bool skipDownload)
	{
		// Both runs, with skipDownload off and on, must produce the same default profile from the
		// globals config.
		FirstScene(null).skipDownload = skipDownload;
		EngineHost.RunUntil(() => EngineHost.loadedLevels.Contains("Planes_Shop_UI"), 40);
		EngineHost.RunFrame();
		Assert.Equal(new[] { "LoadingScreen", "Planes_Shop_UI" }, EngineHost.loadedLevels);

		GameGlobalsCfg globals = Env.configs.globals;
		Assert.Equal(1, Env.user.level);
		Assert.True(Env.user.IsPlaneBelongToUser(globals.startPlaneID));
		Assert.Equal(globals.startPlaneID, Env.user.selectedPlaneId);
		Assert.Equal(globals.startSC, Env.user.scAmount);
		Assert.Equal((decimal)globals.startHC, Unibiller.GetCurrencyBalance("crystal"));
		// The shop's on-load step made the server user and fetched it; the device settings are applied.
		Assert.True(SpinWait.SpinUntil(() => ParseUser.CurrentUser != null && ParseUser.CurrentUser.IsDataAvailable, 5000));
		Assert.Equal(30, Application.targetFrameRate);
		Assert.Empty(EngineHost.exceptions);
	}

	[Theory]
	[InlineData("Revision 3 MinVersion 0.1", "en-US")]
	[InlineData("{\"Revision\": 3, \"MinVersion\": \"0.1\"}", "en-US")]
	[InlineData("Revision 3 MinVersion 0.1", "de-DE")]
	public void DownloaderCachesConfigsFromServerAndSkipsUnchangedRevision(string meta, string culture)
	{
		// The de-DE run uses a comma as decimal separator, so a culture-sensitive parse of
		// MinVersion 0.1 would differ from en-US.
		CultureInfo.CurrentCulture = new CultureInfo(culture);
		string url = Serve(meta);
		// With no usable bundled workbook, configs can only come from the download.
		EngineHost.RegisterResource("DefaultConfigs/Game.xls", new TextAsset());
		StartToShop(url);

		string cached = Path.Combine(EngineHost.persistentDataPath, "Cache", "Game.xls");
		Assert.Equal(_files["/Game.xls"], File.ReadAllBytes(cached));
		// The stored hash is the lowercase hex SHA-256 of the cached file.
		Assert.Equal(Convert.ToHexString(SHA256.HashData(File.ReadAllBytes(cached))).ToLower(), PlayerPrefs.GetString("Hash_Game.xls"));
		Assert.Equal(3, PlayerPrefs.GetInt("Configs_Revision"));
		Assert.NotEmpty(Env.configs["Planes"]);

		// The same revision with a good cached file: no second download.
		EngineHost.loadedLevels.Clear();
		StartToShop(url);
		Assert.Equal("Planes_Shop_UI", Application.loadedLevelName);
		Assert.Equal(1, _requests.Count(r => r == "/Game.xls"));
	}

	[Fact]
	public void MinVersionAboveAppVersionAsksForUpdate()
	{
		string url = Serve("Revision 3 MinVersion 9.9");
		bool needUpdate = false;
		Boot boot = FirstScene(url);
		boot.cacheDownloader.needUpdate += () => needUpdate = true;
		// With MinVersion 9.9 above the app version, only the update scene loads, and Game.xls is
		// never requested.
		boot.stopOnDownloadError = true;
		EngineHost.RunFrames(5);

		Assert.True(needUpdate);
		Assert.Equal(new[] { "UpdateRequiredUI" }, EngineHost.loadedLevels);
		Assert.DoesNotContain("/Game.xls", _requests);

		// The update scene's Update button opens the update page and quits.
		var ui = new GameObject("UpdateUI").AddComponent<UpdateUI>();
		ui.updateButton = new GameObject("UpdateButton").AddComponent<dfButton>();
		EngineHost.RunFrame();
		ui.updateButton.DoMouseDown();
		Assert.True(EngineHost.quitRequested);
	}

	[Fact]
	public void FileDownloadErrorFallsBackToBundledConfigsWithoutStoringRevision()
	{
		string url = Serve("Revision 3 MinVersion 0.1");
		// Without this entry the server answers 404 for the workbook while meta.txt still
		// succeeds.
		_files.Remove("/Game.xls");
		StartToShop(url);

		Assert.Equal(new[] { "LoadingScreen", "Planes_Shop_UI" }, EngineHost.loadedLevels);
		Assert.NotEmpty(Env.configs["Planes"]);
		Assert.False(PlayerPrefs.HasKey("Configs_Revision"));
	}

	[Fact]
	public void SavedProfileLoadsBackAndEditedPrefResetsIt()
	{
		StartToShop(null);
		Env.user.scAmount = 777;
		Env.user.AddUserPlane("p_stormer");
		var loaded = new LocalUserData();
		loaded.LoadFromPreferences();
		Assert.Equal(777, loaded.scAmount);
		Assert.True(loaded.IsPlaneBelongToUser("p_stormer"));

		// Changing a saved value outside the profile code makes the next load discard the whole
		// profile and fall back to the start values, which also drops the bought Stormer.
		PlayerPrefs.SetInt("LocalUser_scAmount", 100000);
		loaded.LoadFromPreferences();
		Assert.Equal(Env.configs.globals.startSC, loaded.scAmount);
		Assert.False(loaded.IsPlaneBelongToUser("p_stormer"));
	}
}
