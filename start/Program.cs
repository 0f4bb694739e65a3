// The host's part: what the engine does when the game's first scene opens.
// Usage: Start [frames] [config meta page address, e.g. http://127.0.0.1:8000/meta.txt]
using System;
using UnityEngine;
using ZenriRo.WarOfPlanes;

public static class Program
{
    public static int Main(string[] args)
    {
        int frames = args.Length > 0 ? int.Parse(args[0]) : 300;
        string metaUrl = args.Length > 1 ? args[1] : null;

        // The first scene: a Boot object (with the saved options applied), and a config downloader when a config
        // server is given.
        var boot = new GameObject("Boot").AddComponent<Boot>();
        boot.gameObject.AddComponent<LoadOptions>();
        if (metaUrl != null)
        {
            var loader = boot.gameObject.AddComponent<WWWFileLoaderToCache>();
            string folder = metaUrl.Substring(0, metaUrl.LastIndexOf('/') + 1);
            loader.urlForDownloadReleaseMeta = metaUrl;
            loader.filesForDownloadRelease = new[] { new FileData { name = "Game.xls", URL = folder + "Game.xls" } };
            loader.downloadOnStart = true;
            boot.cacheDownloader = loader;
        }

        for (int i = 0; i < frames && !EngineHost.quitRequested; i++)
            EngineHost.RunFrame();
        PlayerPrefs.Save();
        return 0;
    }
}
