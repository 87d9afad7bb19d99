using UnityEngine;

public class Region : MonoBehaviour
{
    public enum ERegion
    {
        Unknown = 0,
        US,
        CA,
        AU,
        GB,
        BE,
        NZ,
        ES,
        MX,
        HK,
        CN,
        TW,
        TH,
        JP,
        BR,
        FR,
        DE,
        NL,
        IT,
        RU,
        CH,
        SG,
        MO,
        AR,
        BO,
        CL,
        CO,
        PA,
        PR,
        UY,
        VE,
        PE,
        Count,
    }

    private readonly string[] ViewTrailerStrings = {
		"https://video.example/trailer",
		"https://video.example/trailer",
		"https://video.example/trailer",
		"https://video.example/trailer-alt",
		"https://video.example/trailer",
		"https://video.example/trailer",
		"https://video.example/trailer",
		"https://video.example/trailer",
		"https://video.example/trailer",
		"https://video.example/trailer",
		"https://video.example/trailer",
		"https://video.example/trailer",
		"https://video.example/trailer",
		"https://video.example/trailer",
		"https://video.example/trailer",
		"https://video.example/trailer",
		"https://video.example/trailer",
		"https://video.example/trailer",
		"https://video.example/trailer",
		"https://video.example/trailer",
		"https://video.example/trailer",
		"https://video.example/trailer",
		"https://video.example/trailer",
		"https://video.example/trailer",
		"https://video.example/trailer",
		"https://video.example/trailer",
		"https://video.example/trailer",
		"https://video.example/trailer",
		"https://video.example/trailer",
	};

    private readonly string[] VisitWebsiteStrings = {
		"http://site.example",
		"http://site.example",
		"http://site-au.example",
		"https://site-gb.example/home",
		"https://social.example/site-be",
        "http://site-nz.example",
		"http://site-es.example/",
		"http://site-es.example/",
		"http://site-asia.example",
		"http://site-asia.example",
		"http://site-asia.example",
		"http://site-th.example/",
		"http://site-jp.example",
		"http://site-br.example",
		"https://site-fr.example",
		"http://site-de.example",
		"http://site-nl.example",
		"http://site-it.example/home/",
        "http://site-ru.example",
		"http://site-asia.example",
		"http://site-latam.example/",
		"http://site-latam.example/",
		"http://site-latam.example/",
		"http://site-latam.example/",
		"http://site-latam.example/",
		"http://site-latam.example/",
		"http://site-latam.example/",
		"http://site-latam.example/",
		"http://site-latam.example/",
	};


    private const string PPID_Region = "Region";
    private const string REGION_ERROR_STRING = "Not set!";

    public static Region instance { get; private set; }

    [SerializeField]
    private ERegion m_editorRegion;

    public static bool regionDetermined = false;

    public static ERegion S_Region
    {
        get
        {
            string s = PlayerPrefs.GetString(PPID_Region, REGION_ERROR_STRING);	
            try
            {
                return (ERegion)System.Enum.Parse(typeof(ERegion), s);
            }
            catch
            {
                if (s == REGION_ERROR_STRING)
                    Debug.LogError("Region has requested but not set!");
                else
                    Debug.LogError("Unkown region: [" + s + "]");

                return ERegion.Unknown;
            }
        }
        set { PlayerPrefs.SetString(PPID_Region, value.ToString()); }
    }

    void Awake()
    {
        Debug.Log("regiondetectionstarted");
        instance = this;
#if UNITY_ANDROID && !UNITY_EDITOR
        GetAndroidRegion();
#else
        S_Region = m_editorRegion;
#endif
        DetermineRegion();
    }

    private void GetAndroidRegion()
    {
        AndroidJavaClass locale = new AndroidJavaClass("java.util.Locale");
        AndroidJavaObject defaultLocale = locale.CallStatic<AndroidJavaObject>("getDefault");
        string country = defaultLocale.Call<string>("getCountry");
        PlayerPrefs.SetString(PPID_Region, country);      
    }
    
    private void DetermineRegion()
    {

        if (S_Region == ERegion.CA)
        {
            PlayerPrefs.SetString(PPID_Region, "US");
            Debug.Log("Region is US or Canada");
        }
        Debug.Log("Region code is " + S_Region);

        regionDetermined = true;
    }

    void SetLanguage()
    {
        switch (S_Region)
        {
            case ERegion.US:
            case ERegion.AU:
            case ERegion.GB:
            case ERegion.NZ:
            case ERegion.DE:
                break;
            case ERegion.FR:
            case ERegion.CH:
                break;
            case ERegion.ES:
                break;
            case ERegion.MX:
                break;
            case ERegion.HK:
                break;
            case ERegion.CN:
                break;
            case ERegion.TW:
                break;
            case ERegion.TH:
                break;
            case ERegion.JP:
                break;
            case ERegion.BE:
            case ERegion.NL:
                break;
            case ERegion.IT:
                break;
            case ERegion.RU:
                break;
            case ERegion.BR:
            case ERegion.AR:
            case ERegion.BO:
            case ERegion.CL:
            case ERegion.CO:
            case ERegion.PA:
            case ERegion.PR:
            case ERegion.UY:
            case ERegion.VE:
            case ERegion.PE:
                break;
        }
    }


    public string viewTrailerString
    {
        get
        {
            // The list starts at US, one after Unknown.
            int index = (int)S_Region - 1;
            if (index < 0 || index >= ViewTrailerStrings.Length)
                index = 0;
            return ViewTrailerStrings[index];
        }
    }

    public string visitWebsiteString
    {
        get
        {
            int index = (int)S_Region - 1;
            if (index < 0 || index >= VisitWebsiteStrings.Length)
                index = 0;
            return VisitWebsiteStrings[index];
        }
    }
}
