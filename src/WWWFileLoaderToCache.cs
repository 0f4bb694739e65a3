/*
 * Keeps downloaded files cached under Application.persistentDataPath and downloads them again only
 * when a remote meta page reports a newer revision or a cached file fails its hash check. Start
 * picks the release or debug meta URL and file list, then checks the revision or downloads at
 * once. Coroutines only start WWW requests; Update polls them, handles the revision text once,
 * then saves each finished file before starting the next. The revision, meta URL and each file's
 * SHA-256 hash persist in PlayerPrefs, and the component disables itself when finished, on a
 * request error, or when a forced app update is needed.
 */
using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Security.Cryptography;
using UnityEngine;

public class WWWFileLoaderToCache : MonoBehaviour
{
    /// <summary>
    /// Compared with the MinVersion value from the meta page; a larger MinVersion stops everything
    /// and raises needUpdate.
    /// </summary>
    public float appVersion = 0.1f;

    public FileData[] filesForDownloadRelease;
    public FileData[] filesForDownloadDebug;
    public string urlForDownloadReleaseMeta = "http://whatether.com";
    public string urlForDownloadDebugMeta = "http://whatether.com";

    public bool downloadOnStart;
    public event System.Action downloadFinished;
    public event System.Action needUpdate;
    public event Action<string> downloadError;
    public string dataName = "Configs";

    public string cacheFolder = "Cache";
    /// <summary>
    /// Ends with a slash, so file names are appended directly, as GetFilePath and IsFileOk do.
    /// </summary>
    public string folderPath
    {
        get
        {
            return Application.persistentDataPath + "/" + cacheFolder + "/";
        }
    }
    private float _progresChanks = 1f;

    private string _dataRevisionKey = "_Revision";
    public bool loadOnlyOnNewRevision = true;

    public TextMesh progressText;

    public bool useDebugPathOnDevelopBuild;

    /// <summary>
    /// Chosen by SelectDownloadURL and saved on finish, so a later run can tell whether the source
    /// changed.
    /// </summary>
    private string _urlForDownloadMeta = "http://whatether.com";

    private string _previousURLKey = "previousURL";

    private string _previousURL = "http://whatether.com";

    private string _hashPrefix = "Hash_";

    void Start()
    {
        // Prefixing with dataName lets components with different dataName values keep separate
        // revision and URL entries in PlayerPrefs.
        _dataRevisionKey = dataName + "_Revision";
        _previousURLKey = dataName + "_PreviousURL";

        if (progressText != null)
            progressText.text = "checking updates";

        SelectDownloadURL();

        if (Application.internetReachability == NetworkReachability.NotReachable)
        {
            Debug.LogWarning("No active connections on the device");
            if (downloadError != null)
                downloadError("No Connection");

            // With the component disabled Update no longer runs, so no check or download takes
            // place.
            enabled = false;

            UpdateText("Network error");
        }
        else
        {
            if (downloadOnStart)
            {
                if (loadOnlyOnNewRevision)
                    CheckRevision();
                else
                    StartDownload();
            }
        }
    }

    /// <summary>
    /// The debug URL and file list are used only when useDebugPathOnDevelopBuild is set and
    /// Debug.isDebugBuild is true; every other case takes the release pair.
    /// </summary>
    void SelectDownloadURL()
    {

        if (useDebugPathOnDevelopBuild)
        {
            if (Debug.isDebugBuild)
            {
                _urlForDownloadMeta = urlForDownloadDebugMeta;
                Debug.Log("Use debug path: " + _urlForDownloadMeta);

                _filesForDownload = filesForDownloadDebug;
            }
            else
            {
                _urlForDownloadMeta = urlForDownloadReleaseMeta;
                Debug.Log("Use release path: " + _urlForDownloadMeta);

                _filesForDownload = filesForDownloadRelease;
            }
        }
        else
        {
            _urlForDownloadMeta = urlForDownloadReleaseMeta;
            Debug.Log("Use release path: " + _urlForDownloadMeta);

            _filesForDownload = filesForDownloadRelease;
        }
    }

    private string GetFilePath(int index)
    {
        string res = folderPath + _filesForDownload[index].name;
        Debug.Log(res);
        return res;
    }

    private int _currentRevision;

    /// <summary>
    /// A missing stored revision becomes -1, so any published revision of 0 or more counts as new;
    /// the same -1 is forced when the stored URL differs from the current meta URL, so switching
    /// source always triggers a download.
    /// </summary>
    private void CheckRevision()
    {
        if (PlayerPrefs.HasKey(_dataRevisionKey))
        {
            _currentRevision = PlayerPrefs.GetInt(_dataRevisionKey);
        }
        else
        {
            _currentRevision = -1;
        }


        if (PlayerPrefs.HasKey(_previousURLKey))
        {
            _previousURL = PlayerPrefs.GetString(_previousURLKey);
        }

        if (_urlForDownloadMeta != _previousURL)
        {
            _currentRevision = -1;
        }

        StartCoroutine(StartRevisionCheck());

    }
    /// <summary>
    /// Only starts the request; Update reads the reply once isDone is true, not code after this
    /// yield.
    /// </summary>
    IEnumerator StartRevisionCheck()
    {
        Debug.Log("checking page for new revision: " + _urlForDownloadMeta);
        _revisionDownloader = new WWW(_urlForDownloadMeta);

        yield return _revisionDownloader;
    }

    /// <summary>
    /// With no new revision the cached files are still verified, and any missing or altered file
    /// triggers a download of the whole list.
    /// </summary>
    private void OnRevisionChecked(bool isNewRevision)
    {
        if (isNewRevision)
        {
            Debug.Log("Downloading revision " + _currentRevision);
            StartDownload();
        }
        else
        {
            if (CheckFilesIntegrity())
            {
                FinishDownload();
            }
            else
            {
                Debug.Log("Current file is broken");
                StartDownload();
            }
        }

        _revisionChecked = true;
    }

    private void OnForceUpdateNeeded()
    {
        _revisionChecked = true;

        if (needUpdate != null)
            needUpdate();

        Debug.LogWarning("WWW: Force update required");

        enabled = false;

        UpdateText("Update required");
    }

    /// <summary>
    /// Returns the word after keyWord once the text is split on the listed delimiters, parsed with
    /// the invariant culture, or -1 when the key is absent; e.g. "Revision: 12\nMinVersion: 0.2"
    /// splits into Revision, 12, MinVersion, 0.2, so "MinVersion" yields 0.2.
    /// </summary>
    float ParseTextForKeyValue(string keyWord, string text)
    {
        float revision = -1;
        char[] delimiterChars = { ' ', ',', '\"', ':', '\t', '\n', '\\', '/', '<', '>' };

        string[] words = text.Split(delimiterChars, StringSplitOptions.RemoveEmptyEntries);

        // Stops one short of the end so words[w + 1] exists; a keyword that is the last word is
        // treated as absent.
        for (int w = 0; w < words.Length - 1; w++)
        {
            if (words[w] == keyWord)
            {
                Debug.Log("Found key word " + words[w] + "  " + words[w + 1]);

                return float.Parse(words[w + 1], CultureInfo.InvariantCulture);
            }
        }
        return revision;
    }


    string GenerateFullURLByIndex(int index)
    {
        return _filesForDownload[index].URL;
    }

    private bool CheckFilesIntegrity()
    {
        Debug.Log("Checking files integrity...");

        foreach (var fileData in _filesForDownload)
        {
            if (!IsFileOk(folderPath, fileData.name))
                return false;
        }

        Debug.Log("Files are ok");
        return true;
    }

    /// <summary>
    /// Fails when the file is missing, when no hash was ever saved for it, or when its current hash
    /// differs from the saved one.
    /// </summary>
    private bool IsFileOk(string path, string name)
    {
        string fileName = path + name;
        string hashName = _hashPrefix + name;

        string expectedHash = string.Empty;

        if (File.Exists(fileName))
        {
            if (PlayerPrefs.HasKey(hashName))
            {
                expectedHash = PlayerPrefs.GetString(hashName);
                string currentHash = GetHashForFile(fileName);

                if (currentHash != expectedHash)
                {
                    Debug.LogWarning("Wrong hash for " + fileName);
                    return false;
                }
            }
            else
            {
                Debug.LogWarning("No saved hash for " + fileName);
                return false;
            }
        }
        else
        {
            Debug.LogWarning("File doesn't exist " + fileName);
            return false;
        }
        return true;
    }
    private void SaveHashForFile(string path, string name)
    {
        string fileName = path + name;
        string hashName = _hashPrefix + name;

        PlayerPrefs.SetString(hashName, GetHashForFile(fileName));
    }


    /// <summary>
    /// Hashes the whole file with SHA-256 and returns lowercase hex without dashes, the form
    /// SaveHashForFile stores and IsFileOk compares.
    /// </summary>
    private string GetHashForFile(string filename)
    {
        using (FileStream fs = File.OpenRead(filename))
        {
            using (SHA256 sha = SHA256.Create())
            {
                string hashString = BitConverter.ToString(sha.ComputeHash(fs)).Replace("-", string.Empty).ToLower();
                return hashString;
            }
        }
    }
    public void StartDownload()
    {
        Debug.Log("Download files for: " + _urlForDownloadMeta);

        CreateCacheDirectory();

        // Each file's share of overall progress; with 4 files it is 0.25, and Update adds the
        // count of finished files to the current WWW progress before scaling by it.
        _progresChanks = 1f / _filesForDownload.Length;

        _currentFileIndex = 0;

        // Only the first file is requested here; Update saves it and LoadNextFile requests the
        // following ones one at a time.
        StartCoroutine(LoadFileToBytes(_currentFileIndex));
    }

    private void CreateCacheDirectory()
    {
        Directory.CreateDirectory(Application.persistentDataPath + "/" + cacheFolder);
    }
    private FileData[] _filesForDownload;

    private float _currentProgress;
    private int _currentFileIndex;
    private WWW _downloader;
    IEnumerator LoadFileToBytes(int index)
    {
        _downloader = new WWW(GenerateFullURLByIndex(index));
        Debug.Log("Load file from " + _downloader.url);
        yield return _downloader;
    }

    void UpdateText(string text)
    {
        if (progressText != null)
            progressText.text = text;
    }

    private bool _revisionChecked;
    private WWW _revisionDownloader;
    void Update()
    {
        ExitOnError();
        if (!enabled)
            return;

        // Runs only once the meta reply has arrived without error and before it has been handled;
        // errors are left to ExitOnError.
        if (_revisionDownloader != null && _revisionDownloader.isDone &&
            string.IsNullOrEmpty(_revisionDownloader.error) && !_revisionChecked)
        {
            Debug.Log("Loaded text " + _revisionDownloader.text);

            // A missing Revision key gives -1, which never beats the stored revision, so only the
            // integrity check runs; a missing MinVersion gives -1, which never exceeds a
            // non-negative appVersion.
            int newRevision = (int) ParseTextForKeyValue("Revision", _revisionDownloader.text);
            float minAppVersion = ParseTextForKeyValue("MinVersion", _revisionDownloader.text);

            if (minAppVersion > appVersion)
            {
                OnForceUpdateNeeded();
                return;
            }

            if (newRevision > _currentRevision)
            {
                _currentRevision = newRevision;
                OnRevisionChecked(true);
            }
            else
            {
                OnRevisionChecked(false);
            }
        }

        if (_downloader == null)
            return;

        // With 4 files, on index 1 at WWW progress 0.6: (1 + 0.6) * 0.25 = 0.4, shown as 40%.
        _currentProgress = (_currentFileIndex + _downloader.progress) * _progresChanks;
        UpdateText(string.Format("{0}  {1:0}{2}", "download: ", _currentProgress * 100, "%"));

        // The index check stops a finished download from being saved again after LoadNextFile has
        // moved past the last file.
        if (_downloader.isDone && _currentFileIndex < _filesForDownload.Length)
        {
            SaveBytesToRespectedFile();
            LoadNextFile();
        }
    }

    /// <summary>
    /// Either request reporting an error raises downloadError, disables the component and shows
    /// "Download error"; the revision message passes the raw error, the file message adds the meta
    /// URL.
    /// </summary>
    private void ExitOnError()
    {
        if (_revisionDownloader != null && !string.IsNullOrEmpty(_revisionDownloader.error))
        {
            Debug.LogWarning("Revision download error: " + _urlForDownloadMeta + ": " + _revisionDownloader.error);

            if (downloadError != null)
                downloadError(_revisionDownloader.error);
            enabled = false;
            UpdateText("Download error");
        }

        if (_downloader != null && !string.IsNullOrEmpty(_downloader.error))
        {
            Debug.LogWarning(_downloader.error);
            if (downloadError != null)
                downloadError("File download error: " + _urlForDownloadMeta + ": " + _downloader.error);
            enabled = false;
            UpdateText("Download error");

        }
    }

    /// <summary>
    /// Writes the bytes under the file's configured name and then stores the hash of what was
    /// written, so a later IsFileOk compares against this exact copy.
    /// </summary>
    private void SaveBytesToRespectedFile()
    {
        if (!string.IsNullOrEmpty(_downloader.error))
        {
            Debug.LogError(_downloader.url + " \n" + _downloader.error);
            return;
        }

        File.WriteAllBytes(GetFilePath(_currentFileIndex), _downloader.bytes);
        SaveHashForFile(folderPath, _filesForDownload[_currentFileIndex].name);
    }

    void LoadNextFile()
    {
        _currentFileIndex++;

        if (_currentFileIndex < _filesForDownload.Length)
        {
            StartCoroutine(LoadFileToBytes(_currentFileIndex));
        }
        else
        {
            FinishDownload();
        }
    }
    /// <summary>
    /// Revision and meta URL are stored only here, so an interrupted download leaves the old values
    /// and the next run checks again.
    /// </summary>
    void FinishDownload()
    {
        UpdateText("download complete");

        Debug.Log("Recent version downloaded");

        PlayerPrefs.SetInt(_dataRevisionKey, _currentRevision);
        PlayerPrefs.SetString(_previousURLKey, _urlForDownloadMeta);

        if (downloadFinished != null)
            downloadFinished();
        enabled = false;
    }


}
