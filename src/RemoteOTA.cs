/*
 * Downloads, caches and serves the game's remote asset bundles, and parses the CSV design tables
 * they carry. On a normal start, Init waits for Unity's cache and for the region. It checks the
 * server's binary number and version file, failing over through cnBundlePaths when China servers
 * are in use. It then sends HEAD requests to size every bundle and loads the bundles one after
 * another: design first, then main and per-chapter characters and environments, story, art, props
 * and event. Loaded bundles and tables sit in static properties that the Get* lookups and parsers
 * read. CachePrefabs and InitGame then finish startup; CheckChapterDownloadCR takes the
 * skipped-title path and fetches a pending next chapter.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Globalization;
using CustomUtils;

using UnityEngine;

/// <summary>
/// Singleton MonoBehaviour; the static helpers below reach the scene instance through Inst for its
/// inspector fields, such as firstOtaChapterIndex and the bundle names.
/// </summary>
public class RemoteOTA : MonoSingleton<RemoteOTA> 
{
    /// <summary>
    /// Gives the delay before a pending chapter download a default of 3 seconds; Unity's serialized
    /// inspector value, when present, replaces it after construction.
    /// </summary>
    public RemoteOTA()
    {
        newChapterDownloadDelay = 3f;
    }
	/// <summary>
	/// Design has no case of its own in GetAssetBundle, which would send it down the default
	/// (Characters) branch; the design bundle is loaded by GetDesignData instead.
	/// </summary>
	public enum BundleType { Design, Characters, Environments, Story, Art, Props, Event }
	
	/// <summary>
	/// How long a bundle download may make no progress before the watchdog shows the failure popup
	/// and stops the current bundle coroutine.
	/// </summary>
	public float bundleDownloadTimeoutSeconds;
	/// <summary>
	/// Timeout for GetFileSize's HEAD requests, converted to milliseconds there; for example, 7.5
	/// becomes 7500.
	/// </summary>
	public float getSizeTimeoutSeconds;
	/// <summary>
	/// Makes UseChinaServers true whatever region was detected.
	/// </summary>
	public bool forceChinaServers;
	/// <summary>
	/// Chooses between a whole-number percentage and a "done / total MB" readout in the loading
	/// text.
	/// </summary>
	public bool showPercentage;
    /// <summary>
    /// Seconds Init waits before touching the cache or the network.
    /// </summary>
    public float initialDelay = 0f;
	
	/// <summary>
	/// Base server URL; used for the version, binary and event files, and, with "Android/"
	/// appended, for every bundle.
	/// </summary>
	public string bundlePath;
	/// <summary>
	/// Failover servers, tried in array order after bundlePath fails, but only when UseChinaServers
	/// is true.
	/// </summary>
	public string[] cnBundlePaths;
	/// <summary>
	/// Bundle file names relative to FullBundlePath; GetChapterBundleName builds the per-chapter
	/// character and environment names from these.
	/// </summary>
	public string designBundleName;
	public string characterBundleName;
	public string environmentBundleName;
	public string storyBundleName;
	public string artBundleName;
	public string propBundleName;
    public string levelBundleName;
	public string eventBundleName;
	/// <summary>
	/// Text file whose second line holds comma-separated integers: design version, art version,
	/// overall version, and the rest.
	/// </summary>
	public string versionFileName;
	/// <summary>
	/// Text file holding one integer that must equal currentBinaryNumber, or the game stops at an
	/// update popup.
	/// </summary>
	public string binaryFileName;
	/// <summary>
	/// Text file whose contents become SpecialEvent.Data when the server is reachable.
	/// </summary>
	public string eventFileName;

    /// <summary>
    /// Compared with the server's binary file; any difference blocks the game.
    /// </summary>
    public int currentBinaryNumber;
	/// <summary>
	/// Chapters below this index live in the main character and environment bundles; each chapter
	/// from here on has its own pair, stored at array index chapter minus this value.
	/// </summary>
	public int firstOtaChapterIndex;

    public GameObject facebookReward;
    public GameObject fandangoReward;

    /// <summary>
    /// Loading bar; its fill is split into the version-check portion, then the main download
    /// portion, then the prefab caching that ends at 1.
    /// </summary>
    public UnityEngine.UI.Image progressBar;
	public string[] progressStrings;
	public float progressStringTime;
	/// <summary>
	/// Fraction of the bar used by the version and size checks, filled in tenths; the download fill
	/// starts after it.
	/// </summary>
	public float progressBarVerCheckPortion;
	/// <summary>
	/// Fraction of the bar the bundle downloads fill, scaled by bytes done over TotalFileSize.
	/// </summary>
	public float progressBarMainDlPortion;
	
	/// <summary>
	/// Inspector copies of the design tables; SetEditorTextAssets and the localisation helpers use
	/// these instead of the design bundle's copies.
	/// </summary>
	public TextAsset allyList;
	public TextAsset enemyList;
	public TextAsset levelList;
	public TextAsset blockSetupList;
	public TextAsset dailyRewardsList;
	public TextAsset levelRewardsList;
	public TextAsset boxRewardsList;
	public TextAsset storeList;
	public TextAsset dailyStoreList;
	public TextAsset eventData;

    /// <summary>
    /// Static guard that makes CachePrefabs run its body once; nothing here sets it back to false.
    /// </summary>
    public static bool PrefabsCaching = false;
    /// <summary>
    /// Bundle sizes in decimal megabytes from HEAD requests; 0 when the request failed or was
    /// skipped.
    /// </summary>
    float designSize;
	float storySize;
	float artSize;
	float propSize;
    float levelSize;
	float eventSize;

    /// <summary>
    /// Tables loaded by GetDesignData from the design bundle; the parsers below read these, so they
    /// may only run after that load or after SetEditorTextAssets.
    /// </summary>
    public static TextAsset AllyList { get; private set; }
	public static TextAsset EnemyList { get; private set; }
	public static TextAsset LevelList { get; private set; }
	public static TextAsset BlockSetupList { get; private set; }
	public static TextAsset DailyRewardsList { get; private set; }
	public static TextAsset LevelRewardsList { get; private set; }
	public static TextAsset BoxRewardsList { get; private set; }
	public static TextAsset StoreList { get; private set; }
	public static TextAsset DailyStoreList { get; private set; }
	public static TextAsset AdList { get; private set; }
	public static TextAsset EffortRewardsList { get; private set; }
	
	/// <summary>
	/// Denominator of every download percentage: the sum of all sized bundles during Init, or one
	/// chapter's two bundles during a chapter download.
	/// </summary>
	public static float TotalFileSize { get; private set; }

	/// <summary>
	/// Loaded bundles; each is unloaded with Unload(false) before it is reloaded, so assets already
	/// taken from the old one stay alive.
	/// </summary>
	public static AssetBundle DesignBundle { get; private set; }
    public static AssetBundle MainCharacterBundle { get; private set; }
    public static AssetBundle MainEnvironmentBundle { get; private set; }
	/// <summary>
	/// One slot per OTA chapter, indexed by chapter minus firstOtaChapterIndex, sized in Init; a
	/// slot stays null until that chapter is downloaded.
	/// </summary>
	public static AssetBundle[] CharacterBundles { get; private set; }
	public static AssetBundle[] EnvironmentBundles { get; private set; }
	public static AssetBundle StoryBundle { get; private set; }
	public static AssetBundle ArtBundle { get; private set; }
	public static AssetBundle PropBundle { get; private set; }
	public static AssetBundle LevelBundle { get; private set; }
	public static AssetBundle EventBundle { get; private set; }

	/// <summary>
	/// Size arrays, one longer than the bundle arrays: during Init slot 0 holds the main bundle and
	/// chapter c sits in slot c - firstOtaChapterIndex + 1.
	/// </summary>
	private static float[] characterBundleSizes;
	private static float[] enviromentBundleSizes;

    /// <summary>
    /// True when forced, or when Region reports China; Init waits for the region before relying on
    /// this.
    /// </summary>
    public bool UseChinaServers
    {
        get
        {
            return forceChinaServers || Region.S_Region == Region.ERegion.CN;
        }
    }

    public string BundlePath
    {
        get
        {
            // currentServer starts at -1, so the first try uses bundlePath; each failover raises
            // it. With two China paths, the order is bundlePath, cnBundlePaths[0],
            // cnBundlePaths[1].
            return UseChinaServers && currentServer >= 0 ? cnBundlePaths[currentServer] : bundlePath;
        }
    }

    public string FullBundlePath
    {
        get
        {
            return BundlePath + "Android/";
        }
    }

    /// <summary>
    /// Kept so RestartChapterDownload can stop a running chapter check before starting a new one.
    /// </summary>
    static IEnumerator chapterDownloadCr;
	public float newChapterDownloadDelay;
    /// <summary>
    /// True while a next-chapter download runs; UpdateChapterDownloadProgressCR loops on it and
    /// hides its popup once it turns false.
    /// </summary>
    public static bool chapterDownloadInProgress = false;

    /// <summary>
    /// DesignVersion is the cache version of the design bundle and Version the cache version of
    /// every other bundle; ArtVersion only decides whether the story, art and prop loads count as
    /// downloads.
    /// </summary>
    public static int DesignVersion { get; private set; }
    public static int ArtVersion { get; private set; }
    public static int Version { get; private set; }
    /// <summary>
    /// Filled from the version file starting at its third value.
    /// </summary>
    public static List<int> ChapterVersions { get; private set; }
    /// <summary>
    /// Maps a chapter to its list slot; with firstOtaChapterIndex 3, chapter 5 reads element 2.
    /// </summary>
    public static int ChapterVersion(int chapterIndex) { return ChapterVersions[chapterIndex - Inst.firstOtaChapterIndex]; }
    /// <summary>
    /// Set when the server cannot be reached but every OTA bundle was loaded before; size requests
    /// and progress readouts are skipped and bundles load from cache under the saved versions.
    /// </summary>
    public static bool SkipDownload { get; private set; }
    /// <summary>
    /// Each flag is true when the server's version differs from the one saved after the last
    /// complete load.
    /// </summary>
    public static bool DesignDownloadRequired { get; private set; }
    public static bool ArtDownloadRequired { get; private set; }
    public static bool DownloadRequired { get; private set; }
	/// <summary>
	/// Set at the very end of Init; the deep-link popup waits for it.
	/// </summary>
	public static bool InitComplete { get; private set; }

	/// <summary>
	/// Map prefab and icon names to the chapter whose bundle holds them; built by the
	/// Create*ChapterLookup methods during InitGame.
	/// </summary>
	public static Dictionary<string, int> CharacterChapterLookup { get; private set; }
	public static Dictionary<string, int> CharacterIconChapterLookup { get; private set; }
	public static Dictionary<string, int> EnvironmentChapterLookup { get; private set; }

    /// <summary>
    /// Set by InitGame; guards it against a second run and makes RestartChapterDownload do nothing
    /// before startup finishes.
    /// </summary>
    bool initialised = false;
    /// <summary>
    /// The one download in flight; the watchdog lambdas read whatever instance is current, so
    /// bundles must load one at a time.
    /// </summary>
    public static WWW WwwConnection { get; private set; }
    /// <summary>
    /// Fraction 0 to 1 of TotalFileSize done, updated each frame by GetAssetBundle.
    /// </summary>
    public static float ChapterDownloadProgress { get; private set; }
    /// <summary>
    /// Set by a failed chapter size request or chapter bundle load; CheckChapterDownloadCR reads
    /// it, skips the remaining steps and clears it.
    /// </summary>
    public static bool ChapterDownloadFailed { get; private set; }
    /// <summary>
    /// Progress seen on the previous frame; the watchdog compares it with the current progress to
    /// detect a stall.
    /// </summary>
    public static float PrevBundleProgress { get; private set; }

    public static bool ChapterDownloadRequired(int chapterIndex)
    {
        // A chapter needs downloading unless both its character and environment bundles are
        // cached.
        return !(ChapterCharacterDownloaded(chapterIndex) && ChapterEnvironmentDownloaded(chapterIndex));
    }

    public static bool ChapterCharacterDownloaded(int chapterIndex)
    {
        // Checks against the overall Version, the same version GetAssetBundle passes to
        // LoadFromCacheOrDownload, so the check matches what a load would find.
        return Caching.IsVersionCached(Inst.FullBundlePath + GetChapterBundleName(Inst.characterBundleName, chapterIndex), Version);
    }

    public static bool ChapterEnvironmentDownloaded(int chapterIndex)
    {
        return Caching.IsVersionCached(Inst.FullBundlePath + GetChapterBundleName(Inst.environmentBundleName, chapterIndex), Version);
    }

    public static string GetChapterBundleName(string bundleName, int chapterIndex)
    {
        // Chapter indices are zero-based but names are one-based; index 3 with "characters" gives
        // "characters_ch4".
        return bundleName + "_ch" + (chapterIndex + 1);
    }

    /// <summary>
    /// Kept so Init can stop the loading-text cycle once startup ends.
    /// </summary>
    IEnumerator stringCycleCoroutine;
    /// <summary>
    /// The bundle coroutine now running; the watchdog's timeout action stops this one.
    /// </summary>
    IEnumerator currentBundleCoroutine;

    public void Awake()
	{
        // -1 is Unity's never-sleep value, keeping the screen on through the downloads.
        Screen.sleepTimeout = -1;
		StartCoroutine(stringCycleCoroutine = StringCycler());
        // Accepts a server certificate only when .NET reports no SSL policy errors; this covers
        // System.Net requests such as the HEAD size requests.
        ServicePointManager.ServerCertificateValidationCallback =
            delegate(object s, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
            {
                return sslPolicyErrors == SslPolicyErrors.None;
            };
        // Full startup when the title screen runs; otherwise startup goes through the chapter
        // check, which ends in CachePrefabs and InitGame.
        if (!PanelManager.SkipTitle)
        {
            StartCoroutine(Init());
        }
        else
		{
            CheckChapterDownload();
        }
    }

	public void SetEditorTextAssets()
	{
        // Copies the inspector tables into the static properties so the parsers can run without
        // the design bundle; eventData must be assigned, since its text is read directly.
        AllyList = allyList;
		EnemyList = enemyList;
		LevelList = levelList;
		BlockSetupList = blockSetupList;
		DailyRewardsList = dailyRewardsList;
		LevelRewardsList = levelRewardsList;
		BoxRewardsList = boxRewardsList;
		StoreList = storeList;
		DailyStoreList = dailyStoreList;
		SpecialEvent.Data = eventData.text;
	}

    public void CheckChapterDownload()
    { StartCoroutine(chapterDownloadCr = CheckChapterDownloadCR()); }
    IEnumerator CheckChapterDownloadCR()
    {
        // Waits one frame before reading save data.
        yield return null;
        if(SaveData.DownloadingNextChapter)
        {
            // Keeps the screen awake and blocks input while the chapter downloads.
            Screen.sleepTimeout = -1;
            ChapterDownloadProgress = 0f;
            chapterDownloadInProgress = true;
            MonoSingleton<NUF>.Inst.DisableButtons();
            // The chapter is worked out after the delay, from the story level saved at that point.
            yield return new WaitForSeconds(newChapterDownloadDelay);
            int newChIndex = MonoSingleton<Levels>.Inst.LevelToChapter(SaveData.StoryLevel);
            // Slot in CharacterBundles and EnvironmentBundles for the new chapter.
            int newChArrayIndex = newChIndex - firstOtaChapterIndex;
            PopupGeneric.Trigger("Downloading Next Chapter", "Progress: ...", null, true, false);
            StartCoroutine(UpdateChapterDownloadProgressCR());
            // A Unity object converts to false when null or destroyed, so only bundles not yet
            // loaded are sized.
            if (!CharacterBundles[newChArrayIndex])
            {
                // Passing true makes a failed HEAD request set ChapterDownloadFailed instead of
                // only logging.
                characterBundleSizes[newChArrayIndex] = GetFileSize(GetChapterBundleName(characterBundleName, newChIndex), true);
            }
            // Once the character size request fails, the environment request is skipped.
            if(!EnvironmentBundles[newChArrayIndex] && !ChapterDownloadFailed)
            {
                enviromentBundleSizes[newChArrayIndex] = GetFileSize(GetChapterBundleName(environmentBundleName, newChIndex), true);
            }
            // TotalFileSize is narrowed to this chapter's two bundles so GetAssetBundle's
            // percentages span just this download.
            TotalFileSize = characterBundleSizes[newChArrayIndex] + enviromentBundleSizes[newChArrayIndex];
            if (!ChapterDownloadFailed)
            {
                // singleDownload true makes a failure set ChapterDownloadFailed and return,
                // instead of showing the quit popup.
                yield return StartCoroutine(GetAssetBundle(BundleType.Characters, false, newChIndex, true));
            }
            if (!ChapterDownloadFailed)
            {
                yield return StartCoroutine(GetAssetBundle(BundleType.Environments, false, newChIndex, true));
            }
            chapterDownloadInProgress = false;
            MonoSingleton<NUF>.Inst.EnableButtons();
            // -2 hands screen sleep back to the system setting.
            Screen.sleepTimeout = -2;
            if (ChapterDownloadFailed)
            {
                ChapterDownloadFailed = false;
                // Waits a frame so the progress coroutine, which hides its popup once
                // chapterDownloadInProgress is false, does so before the failure popup is shown.
                yield return null;
                PopupGeneric.Trigger("Download Failed!", "To download and unlock chapter " + (newChIndex + 1) + " an internet connection is needed. Please connect and retry", null, true, true);
            }
            else
            {
				// The chapter unlocks and the pending flag clears only after both bundles loaded.
				MonoSingleton<Map>.Inst.UnlockChapter(newChIndex);
				SaveData.DownloadingNextChapter = false;
			}
		}


        // Runs whether or not a chapter was pending; this is how a skipped-title start reaches
        // CachePrefabs and InitGame.
        yield return StartCoroutine(CachePrefabs(true));
        InitGame();
    }

    public void RestartChapterDownload(bool resetPopup)
    {
        // Before InitGame has run, a restart is ignored.
        if (!initialised)
        { return; }
        if (chapterDownloadCr != null)
        {
            // Cleared before stopping so the progress coroutine ends and hides its popup.
            chapterDownloadInProgress = false;
            StopCoroutine(chapterDownloadCr);
        }
        CheckChapterDownload();
    }

    public IEnumerator UpdateChapterDownloadProgressCR()
    {
        while (chapterDownloadInProgress)
        {
            yield return null;
            // Shows whole percent, truncated; a progress of 0.437 shows "43%".
            PopupGeneric.UpdateBody("Progress: " + (int)(ChapterDownloadProgress * 100) + "%", true);
        }
        PopupGeneric.Hide();
    }

    public void InitGame()
    {
        // InitGame can be reached from both Init and the chapter check; the flag makes any later
        // call do nothing.
        if (initialised)
		{ return; }
        // Sprites and textures come from ArtBundle, which must be loaded by now.
        LoadImages();
        MonoSingleton<SpecialEvent>.Inst.Init();
        if (!PanelManager.SkipTitle)
        {
            // Reads the store table when the title ran; on a skipped-title start, the handler and
            // timer are re-initialised instead.
            MonoSingleton<PurchaseHandlerDatabase>.Inst.ReadStoreDatabase(StoreList);
        }
        else
        {
            // The database is static and survives the reload; the handler and timer the reload
            // built again take up the kept products and the saved countdown.
            PurchaseHandler.instance.Init();
            MonoSingleton<StoreFreeOrigamiBoxTimer>.Inst.Init();
        }
        // The chapter lookup builders below read CharacterManager.AllyLookup, its EnemyLookup, the
        // level segments and DailyRewards.RewardsLookup, so they run after these Init calls.
        MonoSingleton<Board>.Inst.Init();
        MonoSingleton<Levels>.Inst.Init();
        MonoSingleton<CharacterManager>.Inst.Init();
        MonoSingleton<DailyRewards>.Inst.Init();
        CreateCharacterChapterLookup();
        CreateEnvironmentChapterLookup();
        MonoSingleton<Game>.Inst.Init();
        MonoSingleton<Map>.Inst.Init();
        MonoSingleton<PromoLadder>.Inst.AppResumeCheck();

        // Opens the matching reward panel when a reward source is saved but its reward has not
        // been received.
        if (PlayerPrefs.GetString("RewardSource") == "Facebook" && PlayerPrefs.GetInt("RewardRecieved") == 0)
        {
            MonoSingleton<PanelManager>.Inst.Transition(PanelID.FPPFacebook, "On");
        }

        if (PlayerPrefs.GetString("RewardSource") == "Fandango" && PlayerPrefs.GetInt("RewardRecieved") == 0)
        {
            MonoSingleton<PanelManager>.Inst.Transition(PanelID.FPPFandango, "On");
        }
        // Set last, so an exception above leaves InitGame able to run again.
        initialised = true;
    }

    public static int currentServer = -1;

    /// <summary>
    /// Runs the full startup sequence; each network failure either falls back to saved data or
    /// blocks on a quit popup.
    /// </summary>
    IEnumerator Init()
	{
		// One slot per chapter from firstOtaChapterIndex on; with 6 map scrolls and
		// firstOtaChapterIndex 2 this gives 4 bundle slots and 5 size slots.
		int numExtraBundles = MonoSingleton<Map>.Inst.mapScrollNames.Length - firstOtaChapterIndex;
		CharacterBundles = new AssetBundle[numExtraBundles];
		EnvironmentBundles = new AssetBundle[numExtraBundles];
		characterBundleSizes = new float[numExtraBundles + 1];
		enviromentBundleSizes = new float[numExtraBundles + 1];
		UiHookup<TextField.DataField, UnityEngine.UI.Text, string>.UpdateUiElement(TextField.DataField.LoadingLabel, "Loading...");
		// Unity's cache must be ready before Caching or LoadFromCacheOrDownload are used.
		yield return new WaitForSeconds(initialDelay);
		while (!Caching.ready)
		{ yield return null; }
		
		bool unableToCheckBinary = false;
        Debug.Log("UseChinaServers: " + UseChinaServers);
        // UseChinaServers and BundlePath depend on the region, so no request goes out until it is
        // known.
        while (!Region.regionDetermined)
        {
            yield return null;
        }
        while (true)
        {
            // The timestamp query gives each request a distinct URL, so an intermediate cache does
            // not serve an old copy of the file.
            WwwConnection = new WWW(BundlePath + binaryFileName + "?t=" + DateTime.Now.ToString("dhhmmss"));
            using (WwwConnection)
            {
                yield return WwwConnection;
                if (WwwConnection.error != null)
                {
                    // Moves to the next China server and retries; once the list is used up, falls
                    // through to the offline handling.
                    if (UseChinaServers && currentServer < cnBundlePaths.Length - 1)
                    {
                        Debug.Log("Unable to connect to server [" + BundlePath + "]!");
                        currentServer++;
                        Debug.Log("Failing over to server [" + BundlePath + "]!");
                        continue;
                    }
                    // Offline but with a complete earlier load: versions come from save data, the
                    // version and event files are skipped, and bundles load from cache.
                    if (SaveData.AllOtaLoaded)
                    {
                        unableToCheckBinary = true;
                        SkipDownload = true;
                        DesignVersion = SaveData.PrevDesignOtaVersion;
                        ArtVersion = SaveData.PrevArtOtaVersion;
                        Version = SaveData.PrevOtaVersion;
                        Debug.Log("Unable to check binary version, continuing with old data");
                        break;
                    }
                    else
                    {
                        Debug.LogError(WwwConnection.error);
                        // First install with no connection: the popup's action quits, and the
                        // coroutine never advances.
                        PopupGeneric.Trigger("Internet Connection Required", "For the first install an internet connection is needed. Please connect and retry", MonoSingleton<Game>.Inst.Quit, true, true);
                        while (true)
                        { yield return null; }
                    }
                }
                // Int32.Parse throws on text that is not an integer; any number other than
                // currentBinaryNumber blocks the game behind an update popup.
                if (Int32.Parse(WwwConnection.text) != currentBinaryNumber)
                {
                    Debug.Log("Success connecting to server [" + BundlePath + "]!");
                    PopupGeneric.Trigger("Update Required", "Please download the new version of Jalrovex: A Samurai's Tale from the app store.", OpenAppStoreURL, true, true);
                    while(true)
                    { yield return null; }
                }
                Debug.Log("Success connecting to server [" + BundlePath + "]!");
                break;
            }
        }
        // Each check step moves the bar by a tenth of the version-check portion.
        progressBar.fillAmount = progressBarVerCheckPortion * 0.1f;
        yield return null;

        // Reached only on the offline fallback; ArtDownloadRequired keeps its default of false.
        if (unableToCheckBinary)
        {
            DesignDownloadRequired = false;
            DownloadRequired = false;
        }
        else
        {
            WwwConnection = new WWW(BundlePath + versionFileName + "?t=" + DateTime.Now.ToString("dhhmmss"));
            using (WwwConnection)
            {
                yield return WwwConnection;
                if (WwwConnection.error != null)
                {
                    // Same offline fallback as for the binary check, but here the binary check
                    // already succeeded.
                    if (SaveData.AllOtaLoaded)
                    {
                        SkipDownload = true;
                        DesignVersion = SaveData.PrevDesignOtaVersion;
                        ArtVersion = SaveData.PrevArtOtaVersion;
                        Version = SaveData.PrevOtaVersion;
                        Debug.LogError(WwwConnection.error + " - EXITING");
                        Debug.Log("Web error - Previous OTA data version: " + Version);
                    }
                    else
                    {
                        Debug.LogError(WwwConnection.error);
                        PopupGeneric.Trigger("Download Failed!", "Unable to download game data, please check your internet connection and try again.", MonoSingleton<Game>.Inst.Quit, true, true);
                        while (true)
                        { yield return null; }
                    }
                }
                else
                {
                    // Only the second line is read; a line of "5,3,9,9,9" gives design 5, art 3,
                    // version 9, with ChapterVersions taken from index 2 on.
                    string[] vers = WwwConnection.text.Split('\n')[1].Split(',');
                    DesignVersion = Int32.Parse(vers[0]);
                    ArtVersion = Int32.Parse(vers[1]);
                    Version = Int32.Parse(vers[2]);
                    ChapterVersions = new List<int>();
                    for (int i = 2; i < vers.Length; i++)
                    { ChapterVersions.Add(Int32.Parse(vers[i])); }
                    // Versions differ from the last completed load, so progress is shown and the
                    // cache may be cleared.
                    DesignDownloadRequired = (DesignVersion != SaveData.PrevDesignOtaVersion);
                    ArtDownloadRequired = (ArtVersion != SaveData.PrevArtOtaVersion);
                    DownloadRequired = (Version != SaveData.PrevOtaVersion);
                    // A changed overall version empties Unity's whole bundle cache, so every
                    // bundle is fetched again.
                    if (DownloadRequired)
                    { Caching.CleanCache(); }
                    Debug.Log("OTA design data version: " + DesignVersion);
                    Debug.Log("OTA art data version: " + ArtVersion);
                    Debug.Log("OTA data version: " + Version);
                }
            }
        }
        yield return null;

        progressBar.fillAmount = progressBarVerCheckPortion * 0.2f;
        // The event file is fetched only when not in offline mode; on an error, or offline, the
        // saved event name and data are used.
        if (!SkipDownload)
        {
            WwwConnection = new WWW(BundlePath + eventFileName + "?t=" + DateTime.Now.ToString("dhhmmss"));
            using (WwwConnection)
            {
                yield return WwwConnection;
                if (WwwConnection.error != null)
                {
                    SpecialEvent.EventCode = SaveData.PrevEventName;
                    SpecialEvent.Data = SaveData.PrevEventData;
                    Debug.LogError("Web error: [" + WwwConnection.error + "] - Previous event: [" + SpecialEvent.EventCode + "]");
                }
                else
                {
                    SpecialEvent.Data = WwwConnection.text;
                }
            }
        }
        else
        {
            SpecialEvent.EventCode = SaveData.PrevEventName;
            SpecialEvent.Data = SaveData.PrevEventData;
        }

        progressBar.fillAmount = progressBarVerCheckPortion * 0.3f;
        yield return null;

		// Chapters up to the player's current one are downloaded now; later chapters are fetched
		// when reached.
		int curChapterIndex = MonoSingleton<Levels>.Inst.LevelToChapter(SaveData.StoryLevel);
		if (!SkipDownload)
        {
            UiHookup<TextField.DataField, UnityEngine.UI.Text, string>.UpdateUiElement(TextField.DataField.LoadingLabel, "Downloading...");
            // Each size is a blocking HEAD request on the main thread; the yields between them let
            // the bar redraw.
            designSize = GetFileSize(designBundleName);

            progressBar.fillAmount = progressBarVerCheckPortion * 0.4f;
            yield return null;

			// Slot 0 is the main bundle; with firstOtaChapterIndex 2 and current chapter 3,
			// chapters 2 and 3 go to slots 1 and 2.
			characterBundleSizes[0] = GetFileSize(characterBundleName);
			for (int i = firstOtaChapterIndex; i <= curChapterIndex; i++)
			{ characterBundleSizes[i - firstOtaChapterIndex + 1] = GetFileSize(GetChapterBundleName(characterBundleName, i)); }

            progressBar.fillAmount = progressBarVerCheckPortion * 0.5f;
            yield return null;

			enviromentBundleSizes[0] = GetFileSize(environmentBundleName);
			for (int i = firstOtaChapterIndex; i <= curChapterIndex; i++)
			{ enviromentBundleSizes[i - firstOtaChapterIndex + 1] = GetFileSize(GetChapterBundleName(environmentBundleName, i)); }

            progressBar.fillAmount = progressBarVerCheckPortion * 0.6f;
            yield return null;

            storySize = GetFileSize(storyBundleName);
            progressBar.fillAmount = progressBarVerCheckPortion * 0.7f;
            yield return null;

			artSize = GetFileSize(artBundleName);
            progressBar.fillAmount = progressBarVerCheckPortion * 0.8f;
            yield return null;

			propSize = GetFileSize(propBundleName);
            progressBar.fillAmount = progressBarVerCheckPortion * 0.9f;
            yield return null;

			eventSize = GetFileSize(eventBundleName);
            progressBar.fillAmount = progressBarVerCheckPortion * 1f;
            yield return null;

			// Sum of every size gathered above; it becomes the denominator of all download
			// percentages.
			TotalFileSize = designSize + EdUtils.Sum(characterBundleSizes) + EdUtils.Sum(enviromentBundleSizes) + storySize + artSize + propSize + levelSize + eventSize;
			UpsightJalrovex.AppPackageDownloadBegin(SaveData.FirstDownload);
		}
		
        // Design must load first; each bundle coroutine is stored so the watchdog's timeout can
        // stop it. Each call runs even when SkipDownload is set, so bundles then come from cache.
        yield return StartCoroutine(currentBundleCoroutine = GetDesignData());
		yield return StartCoroutine(currentBundleCoroutine = GetAssetBundle(BundleType.Characters));
		for (int i = firstOtaChapterIndex; i <= curChapterIndex; i++)
		{ yield return StartCoroutine(currentBundleCoroutine = GetAssetBundle(BundleType.Characters, false, i)); }
		yield return StartCoroutine(currentBundleCoroutine = GetAssetBundle(BundleType.Environments));
		for (int i = firstOtaChapterIndex; i <= curChapterIndex; i++)
		{ yield return StartCoroutine(currentBundleCoroutine = GetAssetBundle(BundleType.Environments, false, i)); }
		
        yield return StartCoroutine(currentBundleCoroutine = GetAssetBundle(BundleType.Story));
        yield return StartCoroutine(currentBundleCoroutine = GetAssetBundle(BundleType.Art));
		yield return StartCoroutine(currentBundleCoroutine = GetAssetBundle(BundleType.Props));
        yield return StartCoroutine(currentBundleCoroutine = GetAssetBundle(BundleType.Event));
        yield return null;

        // Versions are saved only after every bundle loaded, so an interrupted run compares
        // against the older versions next launch.
        SaveData.PrevDesignOtaVersion = DesignVersion;
        SaveData.PrevArtOtaVersion = ArtVersion;
        SaveData.PrevOtaVersion = Version;
        UiHookup<TextField.DataField, UnityEngine.UI.Text, string>.UpdateUiElement(TextField.DataField.LoadingLabel, "Loading...");
        // Prefabs are cached from the loaded bundles before InitGame builds the game.
        yield return StartCoroutine(CachePrefabs(true));
        InitGame();

        UiHookup<AnimationField.DataField, Animator, string>.UpdateUiElement(AnimationField.DataField.TitleScreen, "Jalrovex");
        UpsightJalrovex.AppPackageDownloadProgress(1.0f);

        if (PlayerPrefs.GetString("RewardSource") == "Facebook" && PlayerPrefs.GetInt("RewardRecieved") == 0)
        {
            facebookReward.SetActive(true);
        }

        if (PlayerPrefs.GetString("RewardSource") == "Fandango" && PlayerPrefs.GetInt("RewardRecieved") == 0)
        {
            fandangoReward.SetActive(true);
        }

		// Waits until startup ends and UpsightJalrovex.DvdLink is true, then shows the deep-link
		// panel once, capturing A15M and marking the popup shown.
		if (!SaveData.DvdPopupShown)
		{
			MonoSingleton<Game>.Inst.StartCoroutine(EdUtils.WaitForCondition(() => InitComplete && UpsightJalrovex.DvdLink,
				() =>
				{
					MonoSingleton<PanelManager>.Inst.Transition(PanelID.DeepLink, "On");
					SaveData.SetCaptured("A15M", true);
					SaveData.DvdPopupShown = true;
				}));
		}

		if (!FacebookJalrovex.isLoggedIn && !SaveData.InitialFacebookPromptShown)
		{
	        UiHookup<AnimationField.DataField, Animator, string>.UpdateUiElement(AnimationField.DataField.FacebookInitialLogin, "On");
		}
		
		// Stops the cycling loading text and fills the bar.
		if (stringCycleCoroutine != null)
		{ StopCoroutine(stringCycleCoroutine); }
		progressBar.fillAmount = 1f;
		yield return null;
        InitComplete = true;
        SaveData.FirstDownload = false;
	}
	
	// forces a HTTP HEAD request to get file sizes
	float GetFileSize(string bundleName, bool chapterDownload = false)
	{
        // Returns the size in decimal megabytes; on any exception, returns 0 after logging.
        Debug.Log("Getting size of [" + FullBundlePath + bundleName + "]");
        try
        {
            WebRequest req = WebRequest.Create(FullBundlePath + bundleName);
            // Timeout is in milliseconds; for example, 10 seconds gives 10000.
            req.Timeout = (int)(getSizeTimeoutSeconds * 1000);
            req.Method = "HEAD";
            float fileSize;
            using (WebResponse resp = req.GetResponse())
            {
                // ContentLength is a long; converting it to text and parsing gives a float without
                // an explicit cast.
                float.TryParse(resp.ContentLength.ToString(), out fileSize);
            }
            // Bytes to decimal megabytes: 2,500,000 becomes 2.5.
            fileSize /= 1000000;
            Debug.Log("Size: " + fileSize);
            return fileSize;
        }
        catch (Exception ex)
        {
            // During a chapter download a failed size marks the whole chapter download failed.
            if (chapterDownload)
            { ChapterDownloadFailed = true; }
            Debug.LogError(ex.Message + "\n" + ex.StackTrace);
            // 0 lets the totals still be summed.
            return 0;
        }
	}
	
    // Get the design data. This should always be the FIRST asset bundle requested
	IEnumerator GetDesignData()
	{
		// Unload(false) drops the old bundle but keeps assets already loaded from it.
		if (DesignBundle != null)
		{ DesignBundle.Unload(false); }

		// The bundle's own size sets the share of TotalFileSize shown while it downloads; it stays
		// 0 in offline mode or when the request fails.
		float fileSize = 0;
        if (!SkipDownload)
        {
            try
            {
                WebRequest req = WebRequest.Create(FullBundlePath + designBundleName);
                req.Method = "HEAD";
                using (WebResponse resp = req.GetResponse())
                {
                    float.TryParse(resp.ContentLength.ToString(), out fileSize);
                }
                fileSize /= 1000000;
            }
            catch (Exception ex)
            { Debug.LogError(ex.Message); }
        }
		yield return null;
        // The design bundle is cached under its own DesignVersion, so design data can change
        // without re-downloading art.
        WwwConnection = WWW.LoadFromCacheOrDownload(FullBundlePath + designBundleName, DesignVersion);
        using (WwwConnection)
        {
            PrevBundleProgress = 0f;
            // The watchdog is given a stall test (progress unchanged since last frame), the
            // timeout, and an action that shows the quit popup and stops the current bundle
            // coroutine.
            var timeoutCr = EdUtils.WaitForConditionForDuration(
                () => WwwConnection != null && PrevBundleProgress == WwwConnection.progress,
                bundleDownloadTimeoutSeconds,
                () =>
                {
                    PopupGeneric.Trigger("Download Failed!", "Unable to download game data, please check your internet connection and try again.", MonoSingleton<Game>.Inst.Quit, true, true);
                    StopCoroutine(currentBundleCoroutine);
                }, float.PositiveInfinity);
            StartCoroutine(timeoutCr);
            while (!WwwConnection.isDone)
            {
                // Progress is shown only for a real design download; a cache load just waits.
                if (!SkipDownload && DesignDownloadRequired)
                {
                    UiHookup<BarField.DataField, RectTransform, float>.UpdateUiElement(BarField.DataField.LoadingProgress, WwwConnection.progress);
                    if (showPercentage)
                    {
                        // Design is the first bundle, so nothing earlier is added: 1.5 MB of a 3
                        // MB bundle done with a 60 MB total shows 2%.
                        UiHookup<TextField.DataField, UnityEngine.UI.Text, string>.UpdateUiElement(TextField.DataField.LoadingProgress, (int)(fileSize * WwwConnection.progress * 100 / TotalFileSize) + "%");
                    }
                    else
                    {
                        UiHookup<TextField.DataField, UnityEngine.UI.Text, string>.UpdateUiElement(TextField.DataField.LoadingProgress, (fileSize * WwwConnection.progress).ToString("0.00") + " / " + TotalFileSize.ToString("0.00") + " MB");
                    }
                    // With a 0.1 check portion, 0.7 download portion and 3 of 60 MB done, fill is
                    // 0.1 + 0.05 × 0.7 = 0.135.
                    progressBar.fillAmount = progressBarVerCheckPortion + ((fileSize * WwwConnection.progress) / TotalFileSize) * progressBarMainDlPortion;
					float downloaded = (fileSize * WwwConnection.progress) / TotalFileSize;
				    UpsightJalrovex.AppPackageDownloadProgress(downloaded);
                }
                // Updated every frame, even when nothing is shown, so the watchdog sees real
                // movement.
                PrevBundleProgress = WwwConnection.progress;
                yield return null;
            }
            // Stopped once the request finishes so the stall action cannot fire afterward.
            StopCoroutine(timeoutCr);
            if (WwwConnection.error != null && !SkipDownload)
            {
                PopupGeneric.Trigger("Download Failed!", "Unable to download game data, please check your internet connection and try again.", MonoSingleton<Game>.Inst.Quit, true, true);
                while (true)
                { yield return null; }
            }
            if (!SkipDownload)
            {
                Debug.Log("Design data download complete.");
            }
            // Offline, an error falls through to here, and the bundle comes from whatever WWW
            // returned.
            DesignBundle = WwwConnection.assetBundle;

            SaveData.DesignOtaLoaded = true;

            // Tables are loaded by file name; any exception is kept and shown through
            // ShowErrorPopup, which never returns, so Init stops there.
            string designError = null;
			try
			{
				AllyList = DesignBundle.LoadAsset<TextAsset>("AllyDefinitions_v2.csv");
				EnemyList = DesignBundle.LoadAsset<TextAsset>("EnemyDefinitions.csv");
				LevelList = DesignBundle.LoadAsset<TextAsset>("LevelDefinitions v2.csv");
				BlockSetupList = DesignBundle.LoadAsset<TextAsset>("BlockSetDefinitions.csv");
				DailyRewardsList = DesignBundle.LoadAsset<TextAsset>("DailyRewardDefinitions.csv");
				LevelRewardsList = DesignBundle.LoadAsset<TextAsset>("LevelRewardDefinitions.csv");
				BoxRewardsList = DesignBundle.LoadAsset<TextAsset>("BoxRewardDefinitions.csv");
				StoreList = DesignBundle.LoadAsset<TextAsset>("Store.csv");
				DailyStoreList = DesignBundle.LoadAsset<TextAsset>("DailyStoreDefinitions.csv");
				AdList = DesignBundle.LoadAsset<TextAsset>("AdDefinitions.csv");
				EffortRewardsList = DesignBundle.LoadAsset<TextAsset>("EffortChestDefinitions.csv");
			}
			catch(Exception e)
			{ designError = e.Message; }
			
			if (designError != null)
			{ yield return StartCoroutine(ShowErrorPopup(designError)); }
		}
	}

	// get the asset bundles. This should NOT be the first asset bundle requested
	IEnumerator GetAssetBundle(BundleType type)
    { return GetAssetBundle(type, false); }
	
	/// <summary>
	/// Loads one bundle and stores it in its static slot; chapterIndex 0 means the main character
	/// or environment bundle, and singleDownload marks a lone chapter download.
	/// </summary>
	IEnumerator GetAssetBundle(BundleType type, bool forceDownload, int chapterIndex = 0, bool singleDownload = false)
	{
		// Totals over every size slot; used to place this bundle's bytes after those loaded before
		// it.
		float charactersTotalSize = EdUtils.Sum(characterBundleSizes);
		float environmentsTotalSize = EdUtils.Sum(enviromentBundleSizes);
		// Array slot for a chapter bundle; not used when chapterIndex is 0.
		int chBundleIndex = chapterIndex - firstOtaChapterIndex;
		bool downloadRequired = true;
		string assetTypeName;
		string url;
		float cumulativeSize;
		switch (type)
		{
			// Covers Characters, and any type without its own case.
			default:
				assetTypeName = "Characters";
                if (chapterIndex == 0)
                {
                    if (MainCharacterBundle != null)
                    { MainCharacterBundle.Unload(false); }
                    url = FullBundlePath + characterBundleName;
                    // Main characters load right after design, so only the design size lies before
                    // it.
                    cumulativeSize = designSize;
                }
                else
                {
                    if (CharacterBundles[chBundleIndex] != null)
                    { CharacterBundles[chBundleIndex].Unload(false); }
                    url = FullBundlePath + GetChapterBundleName(characterBundleName, chapterIndex);
                    // A lone chapter download starts its count at 0, since TotalFileSize then
                    // holds only this chapter; otherwise it counts design plus the character slots
                    // before this one.
                    cumulativeSize = singleDownload? 0f : designSize + EdUtils.SumTo(characterBundleSizes, chapterIndex - firstOtaChapterIndex + 1);
                }
				// Characters, environments and events show progress on an overall version change;
				// story, art and props on an art version change.
				downloadRequired = DownloadRequired;
				break;

            case BundleType.Environments:
                assetTypeName = "Environments";
                if (chapterIndex == 0)
                {
                    if (MainEnvironmentBundle != null)
                    { MainEnvironmentBundle.Unload(false); }
                    url = FullBundlePath + environmentBundleName;
                    cumulativeSize = designSize + charactersTotalSize;
                }
                else
                {
                    if (EnvironmentBundles[chBundleIndex] != null)
                    { EnvironmentBundles[chBundleIndex].Unload(false); }
                    url = FullBundlePath + GetChapterBundleName(environmentBundleName, chapterIndex);
                    // A lone chapter's environment bundle follows its character bundle, so that
                    // size lies before it.
                    cumulativeSize = singleDownload?
                        characterBundleSizes[chapterIndex - firstOtaChapterIndex] :
                        designSize + charactersTotalSize + EdUtils.SumTo(enviromentBundleSizes, chapterIndex - firstOtaChapterIndex + 1);
                }
				downloadRequired = DownloadRequired;
                break;
			
			case BundleType.Story:
				if (StoryBundle != null) { StoryBundle.Unload(false); }
				assetTypeName = "Story";
				url = FullBundlePath + storyBundleName;
				// Story loads after design and all character and environment bundles, so all of
				// them lie before it.
				cumulativeSize = designSize + charactersTotalSize + environmentsTotalSize;
				downloadRequired = ArtDownloadRequired;
				break;
			
            case BundleType.Art:
				if (ArtBundle != null) { ArtBundle.Unload(false); }
				assetTypeName = "Art";
				url = FullBundlePath + artBundleName;
				cumulativeSize = designSize + charactersTotalSize + environmentsTotalSize + storySize;
				downloadRequired = ArtDownloadRequired;
                break;

            case BundleType.Props:
				if (PropBundle != null) { PropBundle.Unload(false); }
				assetTypeName = "Props";
				url = FullBundlePath + propBundleName;
				cumulativeSize = designSize + charactersTotalSize + environmentsTotalSize + storySize + artSize;
				downloadRequired = ArtDownloadRequired;
                break;

            case BundleType.Event:
				if (EventBundle != null) { EventBundle.Unload(false); }
				assetTypeName = "Events";
				url = FullBundlePath + eventBundleName;
				cumulativeSize = designSize + charactersTotalSize + environmentsTotalSize + storySize + artSize + propSize;
				downloadRequired = DownloadRequired;
                break;
        }
        
		float fileSize = 0;
        // Sized again here, because this size, not Init's, scales this bundle's share of the
        // readout.
        if (!SkipDownload)
        {
            try
            {
                WebRequest req = WebRequest.Create(url);
                req.Method = "HEAD";
                using (WebResponse resp = req.GetResponse())
                {
                    float.TryParse(resp.ContentLength.ToString(), out fileSize);
                }
                fileSize /= 1000000;
            }
            catch (Exception ex)
            { Debug.LogError(ex.Message); }
        }
		Debug.Log("Loading bundle [" + url + "]");
		// forceDownload bypasses the cache with a plain request; otherwise the cache is checked
		// against the overall Version.
		WwwConnection = forceDownload ? new WWW(url) : WWW.LoadFromCacheOrDownload(url, Version);
        using (WwwConnection)
        {
            PrevBundleProgress = 0f;
            // The same watchdog as in GetDesignData; on a cache load PrevBundleProgress stays 0,
            // as the comment below notes.
            var timeoutCr = EdUtils.WaitForConditionForDuration(
                () => WwwConnection != null && PrevBundleProgress == WwwConnection.progress,
                bundleDownloadTimeoutSeconds,
                () =>
                {
                    PopupGeneric.Trigger("Download Failed!", "Unable to download game data, please check your internet connection and try again.", MonoSingleton<Game>.Inst.Quit, true, true);
                    StopCoroutine(currentBundleCoroutine);
                }, float.PositiveInfinity);
            StartCoroutine(timeoutCr);
			float time = Time.time;
            while (!WwwConnection.isDone)
            {
                // When nothing needs downloading, the bundle loads from cache and neither the
                // readouts nor the watchdog's progress are updated. A single chapter download
                // shows its progress and errors whatever the overall version says.
                if (!SkipDownload && (downloadRequired || singleDownload))
                {
                    // An error seen mid-download: a lone chapter fails quietly to its caller;
                    // startup blocks on the quit popup.
                    if (WwwConnection.error != null)
                    {
                        Debug.LogError(WwwConnection.error);
                        if (singleDownload)
                        {
                            ChapterDownloadFailed = true;
                            StopCoroutine(timeoutCr);
                            yield break;
                        }
                        else
                        {
                            PopupGeneric.Trigger("Download Failed!", "Unable to download game data, please check your internet connection and try again.", MonoSingleton<Game>.Inst.Quit, true, true);
                            while (true)
                            { yield return null; }
                        }
                    }
                    UiHookup<BarField.DataField, RectTransform, float>.UpdateUiElement(BarField.DataField.LoadingProgress, WwwConnection.progress);
                    if (showPercentage)
                    {
                        UiHookup<TextField.DataField, UnityEngine.UI.Text, string>.UpdateUiElement(TextField.DataField.LoadingProgress, (int)(((cumulativeSize + (fileSize * WwwConnection.progress)) / TotalFileSize) * 100) + "%");
                    }
                    else
                    {
                        UiHookup<TextField.DataField, UnityEngine.UI.Text, string>.UpdateUiElement(TextField.DataField.LoadingProgress, (cumulativeSize + (fileSize * WwwConnection.progress)).ToString("N2") + " / " + TotalFileSize.ToString("N2") + " MB");
                    }
                    // Main environments with design 2 MB, characters 17 MB, this bundle 8 MB at
                    // 0.5 and a 40 MB total give (2 + 17 + 4) / 40 = 0.575.
                    ChapterDownloadProgress = (cumulativeSize + (fileSize * WwwConnection.progress)) / TotalFileSize;
                    // With a 0.1 check portion and 0.7 download portion, 0.575 fills the bar to
                    // 0.5025.
                    progressBar.fillAmount = progressBarVerCheckPortion + ChapterDownloadProgress * progressBarMainDlPortion;
                    float downloaded = ((cumulativeSize + (fileSize * WwwConnection.progress)) / TotalFileSize);
                    UpsightJalrovex.AppPackageDownloadProgress(downloaded);
                    PrevBundleProgress = WwwConnection.progress;
                }
                yield return null;
            }
            // Stopped once the request finishes so the stall action cannot fire afterward.
            StopCoroutine(timeoutCr);
            // Offline, an error falls through to the success branch.
            if (WwwConnection.error != null && !SkipDownload)
            {
                if (singleDownload)
                {
                    ChapterDownloadFailed = true;
                    yield return null;
                }
                else
                {
                    PopupGeneric.Trigger("Download Failed!", "Unable to download game data, please check your internet connection and try again.", MonoSingleton<Game>.Inst.Quit, true, true);
                    while (true)
                    { yield return null; }
                }
            }
            else
            {
                // Stores the bundle and marks that bundle kind as loaded in save data.
                switch (type)
                {
                    case BundleType.Characters:
                        if (chapterIndex == 0)
                        { MainCharacterBundle = WwwConnection.assetBundle; }
                        else
                        { CharacterBundles[chBundleIndex] = WwwConnection.assetBundle; }
                        SaveData.CharactersOtaLoaded = true;
                        break;

                    case BundleType.Environments:
                        if (chapterIndex == 0)
                        { MainEnvironmentBundle = WwwConnection.assetBundle; }
                        else
                        { EnvironmentBundles[chapterIndex - firstOtaChapterIndex] = WwwConnection.assetBundle; }
                        SaveData.EnvironmentOtaLoaded = true;
                        break;                    
                    case BundleType.Story:
                        StoryBundle = WwwConnection.assetBundle;
                        SaveData.StoryOtaLoaded = true;
                        break;

                    case BundleType.Art:
                        ArtBundle = WwwConnection.assetBundle;
                        SaveData.ArtOtaLoaded = true;
                        break;

                    case BundleType.Props:
                        PropBundle = WwwConnection.assetBundle;
                        SaveData.PropOtaLoaded = true;
                        break;

                    case BundleType.Event:
                        EventBundle = WwwConnection.assetBundle;
                        SaveData.EventOtaLoaded = true;
                        break;
                }
                // Copies the pending CRC for this type into the current one, with "1" when none is
                // pending.
                PlayerPrefs.SetString("CurrentCRC" + type.ToString(), PlayerPrefs.GetString("PendingCRC" + type.ToString(), "1"));
            }
        }
	}
	
	/// <summary>
	/// Polls a download until it finishes, starting ShowErrorPopup while it reports an error.
	/// </summary>
	IEnumerator MonitorDownload(WWW wwwConnection)
	{
		while (!wwwConnection.isDone)
		{
			if (wwwConnection.error != null)
			{
				StartCoroutine(ShowErrorPopup(wwwConnection.error));
			}
			yield return null;
		}
	}

	/// <summary>
	/// Never finishes: a caller that yields on it stops there for good, and the popup's action
	/// quits the game.
	/// </summary>
	IEnumerator ShowErrorPopup(string error)
	{
		Debug.LogError(error);
		PopupGeneric.Trigger("Download Failed!", "Unable to download game data, please check your internet connection and try again.", MonoSingleton<Game>.Inst.Quit, true, true);
		while (true) { yield return null; }
	}

    public void GetChapterAssetBundles(int chapterIndex)
    { StartCoroutine(GetChapterAssetBundlesCR(chapterIndex)); }
    IEnumerator GetChapterAssetBundlesCR(int chapterIndex)
    {
        // Chapters already cached open at once.
        if(!ChapterDownloadRequired(chapterIndex))
        {
            MonoSingleton<Map>.Inst.SelectChapter(chapterIndex);
            yield break;
        }
        PopupGeneric.Trigger("Chapter Download", "Downloading data for Chapter " + (chapterIndex + 1) + "\n0%");
        // Each bundle is loaded only if not cached under Version; these loads are not lone
        // downloads, so an error blocks on the quit popup.
        if (!ChapterCharacterDownloaded(chapterIndex))
        {
            yield return StartCoroutine(GetAssetBundle(BundleType.Characters, false, chapterIndex));
        }
        if (!ChapterEnvironmentDownloaded(chapterIndex))
        {
            yield return StartCoroutine(GetAssetBundle(BundleType.Environments, false, chapterIndex));
        }
        PopupGeneric.Hide();
        MonoSingleton<Map>.Inst.SelectChapter(chapterIndex);
    }

    public void LoadImages()
	{
        // Pushes art-bundle sprites into the UI slots by name; GetSprite logs each name it cannot
        // find.
        UiHookup<ImageField.DataField, UnityEngine.UI.Image, Sprite>.UpdateUiElement(ImageField.DataField.AllySelectBg, GetSprite("bckg_grassplain"));
        UiHookup<ImageField.DataField, UnityEngine.UI.Image, Sprite>.UpdateUiElement(ImageField.DataField.ChapterBg1, GetSprite("chapter_bckg_01"));
        UiHookup<ImageField.DataField, UnityEngine.UI.Image, Sprite>.UpdateUiElement(ImageField.DataField.ChapterBg2, GetSprite("chapter_bckg_02"));
        UiHookup<ImageField.DataField, UnityEngine.UI.Image, Sprite>.UpdateUiElement(ImageField.DataField.ChapterBg3, GetSprite("chapter_bckg_03"));
        UiHookup<ImageField.DataField, UnityEngine.UI.Image, Sprite>.UpdateUiElement(ImageField.DataField.ChapterBg4, GetSprite("chapter_bckg_04"));
        UiHookup<ImageField.DataField, UnityEngine.UI.Image, Sprite>.UpdateUiElement(ImageField.DataField.ChapterBg5, GetSprite("chapter_bckg_05"));
        UiHookup<ImageField.DataField, UnityEngine.UI.Image, Sprite>.UpdateUiElement(ImageField.DataField.ChapterBg6, GetSprite("chapter_bckg_06"));
        UiHookup<ImageField.DataField, UnityEngine.UI.Image, Sprite>.UpdateUiElement(ImageField.DataField.BuyBg, GetSprite("main_image_buy"));
        UiHookup<ImageField.DataField, UnityEngine.UI.Image, Sprite>.UpdateUiElement(ImageField.DataField.EventsBg, GetSprite("main_image_events"));
        UiHookup<ImageField.DataField, UnityEngine.UI.Image, Sprite>.UpdateUiElement(ImageField.DataField.SettingsBg, GetSprite("main_image_settings"));
        UiHookup<ImageField.DataField, UnityEngine.UI.Image, Sprite>.UpdateUiElement(ImageField.DataField.BuyBg, GetSprite("main_image_buy"));
        UiHookup<ImageField.DataField, UnityEngine.UI.Image, Sprite>.UpdateUiElement(ImageField.DataField.StoriesBg, GetSprite("main_image_stories"));
        UiHookup<ImageField.DataField, UnityEngine.UI.Image, Sprite>.UpdateUiElement(ImageField.DataField.StoryBg, GetSprite("story_bckg_village"));
        UiHookup<ImageField.DataField, UnityEngine.UI.Image, Sprite>.UpdateUiElement(ImageField.DataField.BeetleAction, GetSprite("storychar_beetle_action"));
        UiHookup<ImageField.DataField, UnityEngine.UI.Image, Sprite>.UpdateUiElement(ImageField.DataField.BeetleAngry, GetSprite("storychar_beetle_angry"));
        UiHookup<ImageField.DataField, UnityEngine.UI.Image, Sprite>.UpdateUiElement(ImageField.DataField.BeetleHappy, GetSprite("storychar_beetle_happy"));
        UiHookup<ImageField.DataField, UnityEngine.UI.Image, Sprite>.UpdateUiElement(ImageField.DataField.JalrovexDefeated, GetSprite("storychar_jalrovex_defeated"));
        UiHookup<ImageField.DataField, UnityEngine.UI.Image, Sprite>.UpdateUiElement(ImageField.DataField.JalrovexFeisty, GetSprite("storychar_jalrovex_feisty"));
        UiHookup<ImageField.DataField, UnityEngine.UI.Image, Sprite>.UpdateUiElement(ImageField.DataField.JalrovexHappy, GetSprite("storychar_jalrovex_happy"));
        UiHookup<ImageField.DataField, UnityEngine.UI.Image, Sprite>.UpdateUiElement(ImageField.DataField.MonkeyAngryJump, GetSprite("storychar_monkey_angryjump"));
        UiHookup<ImageField.DataField, UnityEngine.UI.Image, Sprite>.UpdateUiElement(ImageField.DataField.MonkeyAngryLook, GetSprite("storychar_monkey_angrylook"));
        UiHookup<ImageField.DataField, UnityEngine.UI.Image, Sprite>.UpdateUiElement(ImageField.DataField.MonkeyNormal, GetSprite("storychar_monkey_normal"));
        UiHookup<ImageField.DataField, UnityEngine.UI.Image, Sprite>.UpdateUiElement(ImageField.DataField.MonkeyNormal_Old, GetSprite("storychar_monkey_normal_OLD"));
        // Tutorial images are .png assets loaded with GetTutorialSprite, which does not log a
        // missing one.
        UiHookup<ImageField.DataField, UnityEngine.UI.Image, Sprite>.UpdateUiElement(ImageField.DataField.TutorialMatch5, GetTutorialSprite("Match-5_a"));
        UiHookup<ImageField.DataField, UnityEngine.UI.Image, Sprite>.UpdateUiElement(ImageField.DataField.TutorialGrass, GetTutorialSprite("Grass_Tiles_a"));
        UiHookup<ImageField.DataField, UnityEngine.UI.Image, Sprite>.UpdateUiElement(ImageField.DataField.TutorialSword, GetTutorialSprite("Sword_Powerup_(Battle)_a"));
        UiHookup<ImageField.DataField, UnityEngine.UI.Image, Sprite>.UpdateUiElement(ImageField.DataField.TutorialMatchL, GetTutorialSprite("L-Match_a"));
        UiHookup<ImageField.DataField, UnityEngine.UI.Image, Sprite>.UpdateUiElement(ImageField.DataField.TutorialMatchT, GetTutorialSprite("T-Match_a"));
        UiHookup<ImageField.DataField, UnityEngine.UI.Image, Sprite>.UpdateUiElement(ImageField.DataField.TutorialBrambles, GetTutorialSprite("Brabble_Tiles_a"));
        UiHookup<ImageField.DataField, UnityEngine.UI.Image, Sprite>.UpdateUiElement(ImageField.DataField.TutorialNavigation, GetTutorialSprite("Navigation_Levels_a"));
        UiHookup<ImageField.DataField, UnityEngine.UI.Image, Sprite>.UpdateUiElement(ImageField.DataField.TutorialIce, GetTutorialSprite("ICE_Blocks_a"));
        UiHookup<ImageField.DataField, UnityEngine.UI.Image, Sprite>.UpdateUiElement(ImageField.DataField.TutorialArmour, GetTutorialSprite("Armor_Powerup_(Ice)_a"));
        UiHookup<ImageField.DataField, UnityEngine.UI.Image, Sprite>.UpdateUiElement(ImageField.DataField.TutorialPots, GetTutorialSprite("Сlay_Pots_a"));
        UiHookup<ImageField.DataField, UnityEngine.UI.Image, Sprite>.UpdateUiElement(ImageField.DataField.TutorialLanterns, GetTutorialSprite("Lantern_Levels_a"));
        UiHookup<ImageField.DataField, UnityEngine.UI.Image, Sprite>.UpdateUiElement(ImageField.DataField.TutorialHelmet, GetTutorialSprite("Helmet"));
        UiHookup<ImageField.DataField, UnityEngine.UI.Image, Sprite>.UpdateUiElement(ImageField.DataField.TutorialSisterTile, GetTutorialSprite("TutorialSisterTile"));
        UiHookup<ImageField.DataField, UnityEngine.UI.Image, Sprite>.UpdateUiElement(ImageField.DataField.TutorialSwampvine, GetTutorialSprite("Swamp_Tiles"));
        UiHookup<ImageField.DataField, UnityEngine.UI.Image, Sprite>.UpdateUiElement(ImageField.DataField.FPP_IceBackground, GetSprite("FPP_SnowPrize"));
        UiHookup<ImageField.DataField, UnityEngine.UI.Image, Sprite>.UpdateUiElement(ImageField.DataField.Jalrovex_Title, GetSprite("title_jalrovex"));
        UiHookup<ImageField.DataField, UnityEngine.UI.Image, Sprite>.UpdateUiElement(ImageField.DataField.IAP_Coins_Mountain, GetSprite("IAP_Coins_Mountain"));
		UiHookup<ImageField.DataField, UnityEngine.UI.Image, Sprite>.UpdateUiElement(ImageField.DataField.FPP_Lion, GetSprite("FPP_lion"));
		UiHookup<ImageField.DataField, UnityEngine.UI.Image, Sprite>.UpdateUiElement(ImageField.DataField.FPP_Oryx, GetSprite("FPP_oryx"));
		UiHookup<ImageField.DataField, UnityEngine.UI.Image, Sprite>.UpdateUiElement(ImageField.DataField.FPP_IceLion, GetSprite("FPP_icelion"));
		UiHookup<ImageField.DataField, UnityEngine.UI.Image, Sprite>.UpdateUiElement(ImageField.DataField.FPP_MoonBeetle, GetSprite("FPP_MoonBeetle"));
		UiHookup<ImageField.DataField, UnityEngine.UI.Image, Sprite>.UpdateUiElement(ImageField.DataField.HudVictory, GetSprite("HUD_victory"));
		
		// Chapter map textures go to renderers rather than UI images.
		UiHookup<TextureField.DataField, Renderer, Texture>.UpdateUiElement(TextureField.DataField.ChapterMap1, GetTexture("scroll_mainimage_chap01"));
		UiHookup<TextureField.DataField, Renderer, Texture>.UpdateUiElement(TextureField.DataField.ChapterMap2, GetTexture("scroll_mainimage_chap02"));
		UiHookup<TextureField.DataField, Renderer, Texture>.UpdateUiElement(TextureField.DataField.ChapterMap3, GetTexture("scroll_mainimage_chap03"));
		UiHookup<TextureField.DataField, Renderer, Texture>.UpdateUiElement(TextureField.DataField.ChapterMap4, GetTexture("scroll_mainimage_chap04"));
		UiHookup<TextureField.DataField, Renderer, Texture>.UpdateUiElement(TextureField.DataField.ChapterMap5, GetTexture("scroll_mainimage_chap05"));
		UiHookup<TextureField.DataField, Renderer, Texture>.UpdateUiElement(TextureField.DataField.ChapterMap6, GetTexture("scroll_mainimage_chap06"));
	}

    /// <summary>
    /// Picks the bundle for a character prefab: the event bundle for event characters, otherwise
    /// the bundle of the chapter CharacterChapterLookup gives.
    /// </summary>
    public static GameObject GetCharacter(string prefabName, bool eventCharacter)
    {
        GameObject retObj;
        if (eventCharacter)
        {
            Debug.Log("Loading character prefab [" + prefabName + "] from events bundle ");
            retObj = EventBundle.LoadAsset<GameObject>(prefabName);
        }
        else
        {
            // A prefab missing from the lookup is treated as chapter 0.
            int chIndex = CharacterChapterLookup.ContainsKey(prefabName) ? CharacterChapterLookup[prefabName] : 0;
            Debug.Log("Loading character prefab [" + prefabName + "] from characters" + (chIndex > 0 ? "_ch" + chIndex : string.Empty) + " bundle");
            // Any chapter below firstOtaChapterIndex, including the -1 used for event-unlocked
            // allies when that index is not negative, reads the main bundle; a chapter not yet
            // downloaded leaves a null slot.
            retObj = (chIndex < Inst.firstOtaChapterIndex ? MainCharacterBundle : CharacterBundles[chIndex - Inst.firstOtaChapterIndex]).LoadAsset<GameObject>(prefabName);
        }
        return retObj;
    }

    public static GameObject GetEnvironment(string prefabName)
    {
        // The indexer throws KeyNotFoundException for a name not in EnvironmentChapterLookup.
        int chIndex = EnvironmentChapterLookup[prefabName];
        return (chIndex < Inst.firstOtaChapterIndex ? MainEnvironmentBundle : EnvironmentBundles[chIndex - Inst.firstOtaChapterIndex]).LoadAsset<GameObject>(prefabName);
    }

    public static GameObject GetStoryCharacter(string prefabName)
	{ return StoryBundle.LoadAsset<GameObject>(prefabName); }
    
	public static Sprite GetSprite(string spriteName, bool eventSprite = false)
	{
		Sprite s = null;
		// Event sprites come from the event bundle only when it is loaded; otherwise the art
		// bundle is used.
		if (eventSprite && EventBundle)
		{
			s = EventBundle.LoadAsset<Sprite>(spriteName + ".tga");
		}
		else
		{
			s = ArtBundle.LoadAsset<Sprite>(spriteName + ".tga");
		}
		// A missing sprite is logged and returned as null.
		if (!s) { Debug.LogError("Could not find sprite [" + spriteName + "]!"); }
		return s;
	}

	public static Sprite GetTutorialSprite(string spriteName)
	{
        return ArtBundle.LoadAsset<Sprite>(spriteName + ".png");
	}
	
    public static Texture GetTexture(string textureName, bool eventTexture = false)
    {
		// Picks the event or art bundle, then loads the name with ".tga" added.
		Texture t = (eventTexture ? EventBundle : ArtBundle).LoadAsset<Texture>(textureName + ".tga");
		if (!t) { Debug.LogError("Could not find texture [" + textureName + "]!"); }
		return t;
    }

	public static GameObject GetPrefab(string prefabName, bool eventPrefab = false)
	{
		// Freeze effects and other props come from PropBundle, and event prefabs from EventBundle.
		return (eventPrefab ? EventBundle : PropBundle).LoadAsset<GameObject>(prefabName + ".prefab");
    }
	
	public static LevelSegment GetLevelSegment(string prefabName)
	{
		// Level segments and blocker setups are prefabs in the design bundle.
		return DesignBundle.LoadAsset<GameObject>(prefabName + ".prefab").GetComponent<LevelSegment>();
	}
	
	public static LevelBlockSetup GetLevelBlockSetup(string prefabName)
	{
		return DesignBundle.LoadAsset<GameObject>(prefabName + ".prefab").GetComponent<LevelBlockSetup>();
	}

    public static Shader GetShader(string shaderName)
    {
        return EventBundle.LoadAsset<Shader>(shaderName + ".shader");
    }
	
	/// <summary>
	/// Builds levels keyed by code from LevelList; Board.BlockSetupLookup must already be filled,
	/// since block sets are looked up in it.
	/// </summary>
	public Dictionary<string, Level> GetLevels()
	{
		Dictionary<string, Level> retLookup = new Dictionary<string, Level>();
		int levelNumber = 0;
		List<string> stringSplit = new List<string>(LevelList.text.Split('\n'));
		stringSplit.RemoveAt(0); // these are headers
        // Two header rows are skipped.
        stringSplit.RemoveAt(0);
		foreach (string entry in stringSplit)
		{
			string[] parts = entry.TrimEnd('\r').Split(',');
			// Parsing stops at the first row too short to reach OrigamiStarCost, such as a
			// trailing blank line.
			if (parts.Length <= (int)LevelDataField.OrigamiStarCost) { break; }
			Level item = new Level();
			item.code = parts[(int)LevelDataField.Code];
			item.name = parts[(int)LevelDataField.Name];
			// Numbers follow row order from 0, whatever the codes are.
			item.number = levelNumber++;
			item.energyRequired = Int32.Parse(parts[(int)LevelDataField.EnergyRequired]);
            // A block set name not in the lookup leaves levelBlocks null.
            Board.BlockSetupLookup.TryGetValue(parts[(int)LevelDataField.LevelBlocks], out item.levelBlocks);
			try
			{ item.levelBlockers = GetLevelBlockSetup(parts[(int)LevelDataField.LevelBlockers]); }
			catch
			{ Debug.LogError("Cannot find level block setup [" + parts[(int)LevelDataField.LevelBlockers] + "]"); }
			// Invariant culture keeps "0.5" parsing the same on devices that use a decimal comma.
			item.cascadeChance = float.Parse(parts[(int)LevelDataField.CascadeChance], CultureInfo.InvariantCulture);
			item.starScores = new int[3];
			item.starScores[0] = Int32.Parse(parts[(int)LevelDataField.ScoreFor1Star]);
			item.starScores[1] = Int32.Parse(parts[(int)LevelDataField.ScoreFor2Stars]);
			item.starScores[2] = Int32.Parse(parts[(int)LevelDataField.ScoreFor3Stars]);
            item.buffedRetryCost = Int32.Parse(parts[(int)LevelDataField.BuffedRetryCost]);
            item.hasBoss = (parts[(int)LevelDataField.HasBoss] == "Y");
			item.segmentPrefabs = new List<LevelSegment>();
			try
			{ item.segmentPrefabs.Add(GetLevelSegment(parts[(int)LevelDataField.SegmentPrefabs])); }
			catch
			{ Debug.LogError("Cannot find Level Segment prefab [" + parts[(int)LevelDataField.SegmentPrefabs] + "]"); }

			item.dropChances = new List<List<float>>();
			// Drop chances come in groups of 4 consecutive columns, one list per group, until
			// the OrigamiStarCost column is reached.
			for (int i = (int)LevelDataField.DropChances; i < (int)LevelDataField.OrigamiStarCost; )
			{
				List<float> newList = new List<float>();
				for (int j = 0; j < 4; j++, i++)
				{ newList.Add(float.Parse(parts[i], CultureInfo.InvariantCulture)); }
				item.dropChances.Add(newList);
			}
            // The origami cost is read only for levels whose first segment is of the Origami type.
            if (item.segmentPrefabs.Count > 0 && item.segmentPrefabs[0].type == LevelSegment.Type.Origami)
            { item.origamiPlayCost = Int32.Parse(parts[(int)LevelDataField.OrigamiStarCost]); }
            // Dictionary.Add throws ArgumentException on a repeated level code.
            retLookup.Add(item.code, item);
            // Level names are collected, once each, into the shared localisation list.
            if(LocalisationStrings.list == null)
            { LocalisationStrings.list = new List<string>(); }
            if (!LocalisationStrings.list.Contains(item.name))
            { LocalisationStrings.list.Add(item.name); }
		}
		return retLookup;
	}
	
	// block setup:
	// numRows lines for a set, each line representing a row
	// each row is numCols comma-separated entries, each column is an element code
	// the entire thing then moves on to the next set, so on and so forth until the file ends
	public Dictionary<string, LevelSpecifiedBlocks> GetBlockSets()
	{
		Dictionary<string, LevelSpecifiedBlocks> retLookup = new Dictionary<string, LevelSpecifiedBlocks>();
		// TrimEnd drops trailing blank lines, so no empty set is read at the end.
		List<string> stringSplit = new List<string>(BlockSetupList.text.TrimEnd().Split('\n'));
		stringSplit.RemoveAt(0); // these are headers
		while (stringSplit.Count > 0)
		{
			// The set name is the first column of its first row.
			string name = stringSplit[0].Split(',')[0];
			LevelSpecifiedBlocks LSB = new LevelSpecifiedBlocks();
			// Every set must have exactly Settings.Inst.rows lines, or the next set's rows are
			// read into this one.
			LSB.elements = new Element[Settings.Inst.rows][];
			LSB.eggBlocks = new List<CustomUtils.GridPos>();
			for (int j = 0; j < Settings.Inst.rows; j++)
			{
				string[] entries = stringSplit[0].Split(',');
				LSB.elements[j] = new Element[Settings.Inst.cols];
				// Column 0 holds the name, so cells run from 1 to cols and are stored one place
				// left.
				for (int k = 1; k < Settings.Inst.cols + 1; k++)
				{
					bool eggAllowed = false;
					// Only the first character picks the element; each cell needs at least one
					// character, and any letter not listed gives Empty.
					switch (entries[k][0])
					{
						case 'E': LSB.elements[j][k - 1] = Element.Nature; break;
						case 'F': LSB.elements[j][k - 1] = Element.Fire; eggAllowed = true; break;
						case 'M': LSB.elements[j][k - 1] = Element.Moon; break;
						case 'S': LSB.elements[j][k - 1] = Element.Sun; eggAllowed = true; break;
						case 'W': LSB.elements[j][k - 1] = Element.Water; eggAllowed = true; break;
						case 'A': LSB.elements[j][k - 1] = Element.Attack; break;
						case 'B': LSB.elements[j][k - 1] = Element.Ability; break;
						case 'H': LSB.elements[j][k - 1] = Element.Heal; break;
						case 'G':   //gacha
                            LSB.elements[j][k - 1] = Element.Gacha; break;
						case 'O':
                            LSB.elements[j][k - 1] = Element.Origami; break;
                        case 'T':
                            LSB.elements[j][k - 1] = Element.Teal; break;
                        case 'R':
                            LSB.elements[j][k - 1] = Element.Orange; break;
                        
						default:
							LSB.elements[j][k - 1] = Element.Empty;
							break;
					}
					// A '*' after the letter marks an egg, allowed only on Fire, Sun and Water;
					// for example, "F*" in row 2, column 3 adds grid position (2, 2).
					if (entries[k].Length > 1 && entries[k][1] == '*')  //egg block
					{ if (eggAllowed) { LSB.eggBlocks.Add(new CustomUtils.GridPos(j, k - 1)); } else { Debug.LogError("Invalid egg assignment to " + LSB.elements[j][k - 1] + " block at [" + j + "," + (k - 1) + "] in block set definition for [" + name + "]!"); } }
				}
				stringSplit.RemoveAt(0);
			}
			// Dictionary.Add throws on a repeated set name.
			retLookup.Add(name, LSB);
		}
		return retLookup;
	}

	// allies.csv
	// use to populate AllyVariant objects
	public Dictionary<string, AllyVariant> GetAllies()
	{
		Dictionary<string, AllyVariant> retLookup = new Dictionary<string, AllyVariant>();
		// Builds allies keyed by code, with one evolution level per row.
		List<string> stringSplit = new List<string>(AllyList.text.Split('\n'));
		stringSplit.RemoveAt(0); // these are headers
		for (int j = 0; j < stringSplit.Count; j++)
		{
			string[] parts = stringSplit[j].Trim('\r', '\n').Split(',');
			// Stops at the first row with fewer columns than AllyDataField has values.
			if (parts.Length < Enum.GetValues(typeof(AllyDataField)).Length) { break; }

			string allyCode = parts[(int)AllyDataField.Code];

			string eventCode = parts[(int)AllyDataField.EventCode].Trim();
			// An event ally not yet captured is kept only while its event is the current
			// SpecialEvent.
			if (!SaveData.IsCaptured(allyCode) && eventCode != string.Empty && eventCode != SpecialEvent.EventCode)
			{
				// Event has expired or is not current so skip it
				while (j + 1 < stringSplit.Count
					&& stringSplit[j + 1].Trim('\r', '\n').Split(',')[(int)AllyDataField.Code] == string.Empty
					&& stringSplit[j + 1].Trim('\r', '\n').Split(',').Length > 1)
				{ ++j; }
				continue;
			}
			
			// Any event code marks every level of this ally as event-unlocked.
			bool eventUnlocked = (eventCode != string.Empty);
			AllyVariant item = new AllyVariant();
			item.code = allyCode;
			item.name = parts[(int)AllyDataField.Name];

			// The element is read from the first character; a letter not listed becomes Nature.
			switch (parts[(int)AllyDataField.Element][0])
			{
				case 'E':
				default: item.element = Element.Nature; break;
				case 'F': item.element = Element.Fire; break;
				case 'M': item.element = Element.Moon; break;
				case 'S': item.element = Element.Sun; break;
				case 'W': item.element = Element.Water; break;
			}
			item.rarity = Int32.Parse(parts[(int)AllyDataField.Rarity]);
            // Any text in the origami-only column sets the flag.
            item.origamiUnlockOnly = parts[(int)AllyDataField.OrigamiUnlockedOnly].Trim() != string.Empty;
			item.unlockStoryLevel = Int32.Parse(parts[(int)AllyDataField.UnlockStoryLevel].Trim());
            
            float tmp;
            // A blank or unparsable shader value becomes 0 rather than throwing.
            item.eventShaderProptery1 = float.TryParse(parts[(int)AllyDataField.EventShaderProperty1], NumberStyles.Float, CultureInfo.InvariantCulture, out tmp) ? tmp : 0f;
            item.eventShaderProptery2 = float.TryParse(parts[(int)AllyDataField.EventShaderProperty2], NumberStyles.Float, CultureInfo.InvariantCulture, out tmp) ? tmp : 0f;

			item.levels = new List<AllyVariantLevel>();
			item.levels.Add(GetEvolution(parts, item.element, eventUnlocked));
			// "Y" keeps this ally in the main character bundle whatever its unlock level;
			// CreateCharacterChapterLookup maps it to chapter 0.
			item.mainBundleOverride = parts[(int)AllyDataField.MainBundleOverride].Trim() == "Y";
			if(item.mainBundleOverride)
			{
				Debug.Log("Overriding ally [" + item.code + "] to main character assetbundle");
			}
			// Following rows with an empty code column and more than one column are this ally's
			// further evolution levels.
			while (j + 1 < stringSplit.Count
				&& stringSplit[j + 1].Trim('\r', '\n').Split(',')[(int)AllyDataField.Code] == string.Empty
				&& stringSplit[j + 1].Trim('\r', '\n').Split(',').Length > 1)
			{
				parts = stringSplit[++j].Trim('\r', '\n').Split(',');
				item.levels.Add(GetEvolution(parts, item.element, eventUnlocked));
			}

			// A repeated ally code is logged and skipped instead of throwing.
			try
			{ retLookup.Add(item.code, item); }
			catch (ArgumentException ae)
			{ Debug.LogError("Error adding ally code [" + item.code + "]!\n" + ae.Message); }
            if(LocalisationStrings.list == null)
            { LocalisationStrings.list = new List<string>(); }
			if (!LocalisationStrings.list.Contains(item.name))
			{ LocalisationStrings.list.Add(item.name); }
            // Only allies not limited to origami are marked available for unlock.
            if (!item.origamiUnlockOnly)
            { SaveData.SetAllyAvailableForUnlock(item.code, true); }
		}
		return retLookup;
	}
	
	// checks to see if the next line is for the next evolution level of a given ally
	public bool IsLineNextEvo(string line, int currentEvos)
	{
		// A row is the next evolution when it has exactly AllyDataField's column count and a stage
		// above currentEvos.
		string[] parts = line.TrimEnd('\r').Split(',');
		return (parts.Length == Enum.GetValues(typeof(AllyDataField)).Length && (Int32.Parse(parts[(int)AllyDataField.EvolutionStage])) > currentEvos);
	}
	
	public AllyVariantLevel GetEvolution(string[] data, Element ele, bool eventUnlocked)
	{
		// Builds one evolution level from one CSV row; the prefab and icon names drive the chapter
		// lookups.
		return new AllyVariantLevel()
		{
			prefabName = data[(int)AllyDataField.PrefabName],
			iconName = data[(int)AllyDataField.IconName],
			matchesTilAbility = Int32.Parse(data[(int)AllyDataField.MatchesTilAbility]),
			health = Int32.Parse(data[(int)AllyDataField.Health]),
			attackPower = Int32.Parse(data[(int)AllyDataField.AttackPower]),
            abilityPower = Int32.Parse(data[(int)AllyDataField.AbilityPower]),
            evoCost = Int32.Parse(data[(int)AllyDataField.EvolveCost]),
			dupesForLevel = Int32.Parse(data[(int)AllyDataField.DupesForLevel]),
			eventUnlocked = eventUnlocked
		};
	}
	
	public Dictionary<string, EnemyVariant> GetEnemies()
	{
		// Builds enemies keyed by code, one row each.
		Dictionary<string, EnemyVariant> retLookup = new Dictionary<string, EnemyVariant>();
		List<string> stringSplit = new List<string>(EnemyList.text.Split('\n'));
		stringSplit.RemoveAt(0); // these are headers
		foreach (string data in stringSplit)
		{
			string[] parts = data.TrimEnd('\r').Split(',');
			// Stops at the first row with fewer columns than EnemyDataField has values.
			if (parts.Length < Enum.GetValues(typeof(EnemyDataField)).Length) { break; }
			EnemyVariant item = new EnemyVariant();
			item.code = parts[(int)EnemyDataField.Code];
			item.name = parts[(int)EnemyDataField.Name];
			item.prefabName = parts[(int)EnemyDataField.PrefabName];
			item.iconName = parts[(int)EnemyDataField.IconName];
			// The element is read from the first character; a letter not listed becomes Nature.
			switch (parts[(int)EnemyDataField.Element][0])
			{
				case 'E':
				default: item.element = Element.Nature; break;
				case 'F': item.element = Element.Fire; break;
				case 'M': item.element = Element.Moon; break;
				case 'S': item.element = Element.Sun; break;
				case 'W': item.element = Element.Water; break;
			}
			item.health = Int32.Parse(parts[(int)EnemyDataField.Health]);
			item.attackPower = Int32.Parse(parts[(int)EnemyDataField.AttackPower]);
			item.trapTurnInterval = Int32.Parse(parts[(int)EnemyDataField.TrapTurnInterval]);
			item.trapPower = Int32.Parse(parts[(int)EnemyDataField.TrapPower]);
			item.matchesTilAbility = Int32.Parse(parts[(int)EnemyDataField.MatchesTilAbility]);
			item.abilityPower = Int32.Parse(parts[(int)EnemyDataField.AbilityPower]);
			item.healCap = Int32.Parse(parts[(int)EnemyDataField.HealCap]);
			item.tier = Int32.Parse(parts[(int)EnemyDataField.Tier]);
            // Unlike in GetAllies, these must parse, or float.Parse throws.
            item.eventShaderProptery1 = float.Parse(parts[(int)EnemyDataField.EventShaderProperty1], CultureInfo.InvariantCulture);
            item.eventShaderProptery2 = float.Parse(parts[(int)EnemyDataField.EventShaderProperty2], CultureInfo.InvariantCulture);
			retLookup.Add(item.code, item);
            if(LocalisationStrings.list == null)
            { LocalisationStrings.list = new List<string>(); }
			if (!LocalisationStrings.list.Contains(item.name))
			{ LocalisationStrings.list.Add(item.name); }
		}
		return retLookup;
	}
	
	// all rewards are retrieved as items
	public List<Item> GetRewards(TextAsset rewardsList)
	{
		List<Item> retList = new List<Item>();
		// Rows with one column or fewer, such as blank lines, are skipped rather than ending the
		// read.
		List<string> stringSplit = new List<string>(rewardsList.text.Split('\n'));
		stringSplit.RemoveAt(0); // these are headers
		foreach (string data in stringSplit)
		{
			string[] parts = data.TrimEnd('\r').Split(',');
			if (parts.Length > 1)
			{
				Item item = new Item();
				// Column 1 must be a RewardType name, or Enum.Parse throws; column 0 is not read.
				item.type = (RewardType)Enum.Parse(typeof(RewardType), parts[1]);
				item.quantity = Int32.Parse(parts[2]);
                item.OrigamiCode = parts[3];
                // A fifth column, when present, sets the cost.
                if(parts.Length > 4)
                { item.cost = Int32.Parse(parts[4]); }
				retList.Add(item);
			}
		}
		return retList;
	}
	
	// level rewards are different because they're the same for each row, except for the replay rewards
	// as a result, it should be stored as a list of three rewards lists rather than a list of... whatever all the others are
	public List<List<LevelReward>> GetLevelRewards()
	{
		// Returns one list per RewardContainer, each of 11 rewards.
		List<List<LevelReward>> retList = new List<List<LevelReward>>();
		List<string> stringSplit = new List<string>(LevelRewardsList.text.Split('\n'));
		stringSplit.RemoveAt(0);
		stringSplit.RemoveAt(0);
		// Each container takes three consecutive rows: drop chances, lower limits, upper limits.
		for (int i = 0; i < Enum.GetNames(typeof(RewardContainer)).Length; i++)
		{
			// there are going to be three lines per starting data, but we don't know how to read the first 2, so just join them all
			string[] dropChanceData = stringSplit[i * 3].TrimEnd('\r').Split(',');
			string[] lowerData = stringSplit[i * 3 + 1].TrimEnd('\r').Split(',');
			string[] upperData = stringSplit[i * 3 + 2].TrimEnd('\r').Split(',');
			List<LevelReward> container = new List<LevelReward>();
			// The 11 first-clear columns start at FirstReward and the 11 replay columns follow;
			// with FirstReward 2, these are columns 2–12 and 13–23.
			for (int lim = 11, k = (int)LevelRewardDataField.FirstReward; k < lim + (int)LevelRewardDataField.FirstReward; k++)
			{
				LevelReward item = new LevelReward();
				item.dropChanceFirst = float.Parse(dropChanceData[k], CultureInfo.InvariantCulture);
				item.lowerLimitFirst = Int32.Parse(lowerData[k]);
				item.upperLimitFirst = Int32.Parse(upperData[k]);
				item.dropChanceReplay = float.Parse(dropChanceData[k + lim], CultureInfo.InvariantCulture);
				item.lowerLimitReplay = Int32.Parse(lowerData[k + lim]);
				item.upperLimitReplay = Int32.Parse(upperData[k + lim]);
				container.Add(item);
			}
			retList.Add(container);
		}
		return retList;
	}
	
	public List<RewardBoxDefinition> GetBoxRewards()
    {
        List<RewardBoxDefinition> retList = new List<RewardBoxDefinition>();
        List<string> stringSplit = new List<string>(BoxRewardsList.text.Split('\n'));
        stringSplit.RemoveAt(0);    // header row
        // Every row is split once up front so the grouping loop can compare box types.
        List<string[]> keySplit = new List<string[]>();
        foreach (string data in stringSplit)
        { keySplit.Add(data.TrimEnd('\r').Split(',')); }
        for (int i = 0; i < keySplit.Count; )
        {
            // A row with fewer than two columns ends the table.
            if (keySplit[i].Length < 2) { break; }
            string curKeyId = keySplit[i][(int)BoxDataField.BoxType];
            RewardBoxDefinition container = new RewardBoxDefinition();
            container.boxes = new List<RewardBox>();
            // The unlock time comes from the first row of each group.
            container.unlockTime = float.Parse(keySplit[i][(int)BoxDataField.UnlockTime], CultureInfo.InvariantCulture);
            // Consecutive rows with the same box type form one definition, each row one box.
            for (; i < stringSplit.Count && keySplit[i][(int)BoxDataField.BoxType] == curKeyId; i++)
            {
                RewardBox box = new RewardBox();
                box.frequency = float.Parse(keySplit[i][(int)BoxDataField.Frequency], CultureInfo.InvariantCulture);
                box.rewards = new Queue<int>();
                for (int j = (int)BoxDataField.RewardRarities; j < (int)BoxDataField.RewardRarities + Enum.GetNames(typeof(Rarity)).Length; j++)
                {
                    // Each rarity column gives how many times that rarity index is queued; counts
                    // 3, 1, 0 queue 0, 0, 0, 1.
                    for (int k = 0; k < Int32.Parse(keySplit[i][j]); k++)
                    { box.rewards.Enqueue(j - (int)BoxDataField.RewardRarities); }
                }
                container.boxes.Add(box);
            }
            retList.Add(container);
        }
        return retList;
    }

	// one row per category: label, weight, then a drop chance, lower and upper limit for each reward type in RewardType order
	public List<ChestRewardCategory> GetEffortRewards()
	{
		List<ChestRewardCategory> retList = new List<ChestRewardCategory>();
		List<string> stringSplit = new List<string>(EffortRewardsList.text.Split('\n'));
		stringSplit.RemoveAt(0); // these are headers
		foreach (string data in stringSplit)
		{
			string[] parts = data.TrimEnd('\r').Split(',');
			// A row with fewer than two columns ends the table.
			if (parts.Length < 2) { break; }
			ChestRewardCategory category = new ChestRewardCategory();
			// Column 0 is the label and is not read.
			category.PercentageChance = float.Parse(parts[1], CultureInfo.InvariantCulture);
			category.rewards = new List<ChestReward>();
			// Triples are read while all three columns exist; with 9 columns, the triples start at
			// 2 and 5, and column 8 is ignored.
			for (int k = 2; k + 2 < parts.Length; k += 3)
			{ category.rewards.Add(new ChestReward() { dropChance = float.Parse(parts[k], CultureInfo.InvariantCulture), lowerLimit = Int32.Parse(parts[k + 1]), upperLimit = Int32.Parse(parts[k + 2]) }); }
			retList.Add(category);
		}
		return retList;
	}

    public List<DailyStore.PossibleItem> GetDailyStoreItems()
    {
        List<DailyStore.PossibleItem> retList = new List<DailyStore.PossibleItem>();
        List<string> stringSplit = new List<string>(DailyStoreList.text.Split('\n'));

        // The first header row holds settings at odd columns 1, 3, 5 and 7.
        string[] headerLine = stringSplit[0].Split(',');
        DailyStore.HoursTilRefresh = float.Parse(headerLine[1], CultureInfo.InvariantCulture);
        DailyStore.RefreshCost = Int32.Parse(headerLine[3]);
        DailyStore.UnlockCost = Int32.Parse(headerLine[5]);
        DailyStore.NumLockedButtons = Int32.Parse(headerLine[7]);
        
        // All three header rows are dropped before the item rows.
        stringSplit.RemoveRange(0, 3);      // 3 header rows
        List<string[]> keySplit = new List<string[]>();
        foreach (string data in stringSplit)
        {
            keySplit.Add(data.TrimEnd('\r').Split(','));
        }
        for (int i = 0; i < keySplit.Count; )
        {
            // A row with fewer than two columns ends the table.
            if (keySplit[i].Length < 2) { break; }
            DailyStore.PossibleItem newItem = new DailyStore.PossibleItem();
            newItem.item = new Item();
            // Each item row is type name, quantity, cost and chance, in that order.
            newItem.item.type = (RewardType)Enum.Parse(typeof(RewardType), keySplit[i][0]);
            newItem.item.quantity = Int32.Parse(keySplit[i][1]);
            newItem.item.cost = Int32.Parse(keySplit[i][2]);
            
            newItem.PercentageChance = float.Parse(keySplit[i][3], CultureInfo.InvariantCulture);
            retList.Add(newItem);
            i++;
        }

        return retList;
    }
    
    public IEnumerator CachePrefabs(bool updateProgressBar)
    {
        // Later calls return at once while the flag is set.
        if (PrefabsCaching) { yield break; }
        PrefabsCaching = true;
        int numScrolls = MonoSingleton<Map>.Inst.mapScrollNames.Length;
        int numFreezeEffects = 0;
        for (int i = 0; i < Game.Inst.elements.Length; i++)
        { numFreezeEffects += Game.Inst.elements[i].freezeEffectNames.Length; }
        // Used to spread the bar's last portion over each cached prefab.
        int totalPrefabs = numScrolls + numFreezeEffects;
        int curPrefab = 0;
        // The caching share is what the bar has left; with a 0.1 check portion and 0.7 download
        // portion it is 0.19 after a download, or 0.89 when loads came from cache.
        float progressBarCachePortion = 1f - progressBarVerCheckPortion - 0.01f;
        if (DownloadRequired)   //should only be the first download or an update, (as opposed to extra chapters)
        { progressBarCachePortion -= progressBarMainDlPortion; }
        
        Map.MapScrolls = new MapArt[numScrolls];
        for (int i = 0; i < numScrolls; i++)
        {
            Map.MapScrolls[i] = MonoSingleton<Map>.Inst.GetScrollArt(i);
            if (updateProgressBar)
            {
                // With 10 prefabs and a 0.19 share, the first sets 1 - 0.19 × 0.9 = 0.829 and the
                // last sets 1.
                progressBar.fillAmount = 1f - (progressBarCachePortion * ((totalPrefabs - (++curPrefab)) / (float)totalPrefabs));
                yield return null;
            }
        }

		// Freeze effect prefabs are loaded from PropBundle, grouped by element.
		Game.FreezeEffects = new Dictionary<Element, GameObject[]>();
        for (int i = 0; i < Game.Inst.elements.Length; i++)
        {
            GameObject[] feArray = new GameObject[Game.Inst.elements[i].freezeEffectNames.Length];
            for (int j = 0; j < Game.Inst.elements[i].freezeEffectNames.Length; j++)
            {
                feArray[j] = GetPrefab(Game.Inst.elements[i].freezeEffectNames[j]);
                if (updateProgressBar)
                {
                    progressBar.fillAmount = 1f - (progressBarCachePortion * ((totalPrefabs - (++curPrefab)) / (float)totalPrefabs));
                    yield return null;
                }
            }
		    // A second entry for the same element is logged and skipped.
		    try
		    { Game.FreezeEffects.Add(Game.Inst.elements[i].element, feArray); }
		    catch(ArgumentException ae)
		    { Debug.Log("Skipping frozen trap prefab caching for [" + Game.Inst.elements[i].element + "]:\n" + ae.Message); }
        }

        yield return null;
    }

	public void CreateCharacterChapterLookup()
	{
		// Maps each prefab to the earliest chapter that needs it; icon names all map to 0.
		CharacterChapterLookup = new Dictionary<string, int>();
		CharacterIconChapterLookup = new Dictionary<string, int>();
		foreach (AllyVariant ally in CharacterManager.AllyLookup.Values)
		{
			// An ally's chapter is the chapter of its unlock level, or 0 when kept in the main
			// bundle.
			int unlockChapter = ally.mainBundleOverride ? 0 : MonoSingleton<Levels>.Inst.LevelToChapter(ally.unlockStoryLevel);
			foreach (AllyVariantLevel allyLevel in ally.levels)
			{
				// Event-unlocked levels get -1; Dictionary.Add throws if two allies share a prefab
				// name.
				CharacterChapterLookup.Add(allyLevel.prefabName, allyLevel.eventUnlocked ? -1 : unlockChapter);
				if (!CharacterIconChapterLookup.ContainsKey(allyLevel.iconName))
				{ CharacterIconChapterLookup.Add(allyLevel.iconName, 0); }
			}
		}

		LevelSegment segment = null;
		int index = 0;
		// Walks level segments by level index until GetLevelSegment returns null.
		while ((segment = MonoSingleton<Levels>.Inst.GetLevelSegment(index)) != null)
		{
			if (segment is CombatSegment)
			{
				CombatSegment cs = (CombatSegment)(segment);
				foreach (string code in cs.enemyCodes)
				{
					// An enemy's chapter is the chapter of the level it fights in.
					int chID = MonoSingleton<Levels>.Inst.LevelToChapter(index);
					string prefabName = CharacterManager.EnemyLookup[code].prefabName;
					if (CharacterChapterLookup.ContainsKey(prefabName))
					{
						// Only an earlier chapter replaces the stored one, so each prefab keeps
						// its lowest chapter.
						if (CharacterChapterLookup[prefabName] > chID)
						{
							CharacterChapterLookup[prefabName] = chID;
							CharacterIconChapterLookup[CharacterManager.EnemyLookup[code].iconName] = 0;
						}
					}
					else
					{
						if (!CharacterChapterLookup.ContainsKey(prefabName))
						{ CharacterChapterLookup.Add(prefabName, chID); }
						if (!CharacterIconChapterLookup.ContainsKey(CharacterManager.EnemyLookup[code].iconName))
						{ CharacterIconChapterLookup.Add(CharacterManager.EnemyLookup[code].iconName, 0); }
					}
				}
			}
			++index;
		}

        // Allies given as daily origami rewards are forced to chapter 0 so they load from the main
        // bundle; the -1 of event allies is left alone.
        foreach (Item reward in DailyRewards.RewardsLookup)
        {
            if (reward.IsOrigami)
            {
                foreach (AllyVariantLevel allyLevel in CharacterManager.AllyLookup[reward.OrigamiCode].levels)
                {
                    if (CharacterChapterLookup.ContainsKey(allyLevel.prefabName))
                    {
                        if (CharacterChapterLookup[allyLevel.prefabName] > 0)
                        {
                            CharacterChapterLookup[allyLevel.prefabName] = 0;
                            CharacterIconChapterLookup[allyLevel.iconName] = 0;
                        }
                    }
                    else
                    {
                        if (!CharacterChapterLookup.ContainsKey(allyLevel.prefabName))
                        { CharacterChapterLookup.Add(allyLevel.prefabName, 0); }
                        if (!CharacterIconChapterLookup.ContainsKey(allyLevel.iconName))
                        { CharacterIconChapterLookup.Add(allyLevel.iconName, 0); }
                    }
                }
            }
        }
	}

	public void CreateEnvironmentChapterLookup()
	{
		// Maps each environment and story backdrop prefab to the earliest chapter that uses it.
		EnvironmentChapterLookup = new Dictionary<string, int>();
		LevelSegment segment = null;
		int index = 0;
		while ((segment = MonoSingleton<Levels>.Inst.GetLevelSegment(index)) != null)
		{
			// Mathf.Min keeps the lowest chapter across repeat uses.
			if (EnvironmentChapterLookup.ContainsKey(segment.environmentPrefabName))
			{ EnvironmentChapterLookup[segment.environmentPrefabName] = Mathf.Min(EnvironmentChapterLookup[segment.environmentPrefabName], MonoSingleton<Levels>.Inst.LevelToChapter(index)); }
			else
			{ EnvironmentChapterLookup.Add(segment.environmentPrefabName, MonoSingleton<Levels>.Inst.LevelToChapter(index)); }

			// The segment's story backdrop index selects a prefab from Story.backdrops.
			string backdrop = MonoSingleton<Story>.Inst.backdrops[(int)segment.storyBackdrop].prefabName;
			if (EnvironmentChapterLookup.ContainsKey(backdrop))
			{ EnvironmentChapterLookup[backdrop] = Mathf.Min(EnvironmentChapterLookup[backdrop], MonoSingleton<Levels>.Inst.LevelToChapter(index)); }
			else
			{ EnvironmentChapterLookup.Add(backdrop, MonoSingleton<Levels>.Inst.LevelToChapter(index)); }
			++index;
		}
	}

    public void OpenAppStoreURL()
    {
        // Opens the store page, then quits, since the blocked startup cannot continue.
        Application.OpenURL("https://itunes.apple.com/us/app/jalrovex-a-samurai-quest/id1112071930?ls=1&mt=8");
        MonoSingleton<Game>.Inst.Quit();
    }

    void OnApplicationPause(bool paused)
    {
        // On resume, the same reward-panel checks as in InitGame run again.
        if (!paused)
        {
            if (PlayerPrefs.GetString("RewardSource") == "Facebook" && PlayerPrefs.GetInt("RewardRecieved") == 0)
            {
                MonoSingleton<PanelManager>.Inst.Transition(PanelID.FPPFacebook, "On");
            }

            if (PlayerPrefs.GetString("RewardSource") == "Fandango" && PlayerPrefs.GetInt("RewardRecieved") == 0)
            {
                MonoSingleton<PanelManager>.Inst.Transition(PanelID.FPPFandango, "On");
            }
        }
    }

    #region localisation functions
    public List<string> GetLocStrings()
    {
        // Calling Awake starts Init or the chapter check as well as the string cycler.
        Awake();
        List<string> retVal = new List<string>();
        retVal.AddRange(GetLevelLocStrings());
        retVal.AddRange(GetAllyLocStrings());
        retVal.AddRange(GetEnemyLocStrings());
        return retVal;
    }

    public List<string> GetLevelLocStrings()
    {
        List<string> retVal = new List<string>();
        // Points the static tables at the inspector copies so parsing needs no downloaded bundle.
        LevelList = levelList;
        BlockSetupList = blockSetupList;
        // Block sets are parsed first because GetLevels looks each level's blocks up in
        // Board.BlockSetupLookup.
        Board.BlockSetupLookup = GetBlockSets();
        foreach (Level level in GetLevels().Values)
        { retVal.Add(level.name); }
        return retVal;
    }

    public List<string> GetAllyLocStrings()
    {
        List<string> retVal = new List<string>();
        AllyList = allyList;
        foreach (AllyVariant ally in GetAllies().Values)
        { retVal.Add(ally.name); }
        return retVal;
    }

    public List<string> GetEnemyLocStrings()
    {
        List<string> retVal = new List<string>();
        EnemyList = enemyList;
        foreach (EnemyVariant enemy in GetEnemies().Values)
        { retVal.Add(enemy.name); }
        return retVal;
    }
    #endregion

    IEnumerator StringCycler()
	{
		// Loops forever: on the last string, i drops by the array length and the loop's i++ brings
		// it back to 0; with 3 strings, i goes 2, -1, then 0. An empty array ends at once.
		for (int i = 0; i < progressStrings.Length; i++)
		{
			UiHookup<TextField.DataField, UnityEngine.UI.Text, string>.UpdateUiElement(TextField.DataField.LoadingStatus, progressStrings[i]);
			yield return new WaitForSeconds(progressStringTime);
			if (i == progressStrings.Length - 1)
			{ i -= progressStrings.Length; }
		}
	}
}
