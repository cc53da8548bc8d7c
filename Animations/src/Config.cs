/*
 * Holds the player's settings as a static front over a nested serializable record whose setters
 * write each value straight to PlayerPrefs under a "c_" prefixed key. The static constructor reads
 * the stored values and resolves the current language and culture. It then runs Load, which pushes
 * the volumes to FMOD VCAs, applies the saved graphics quality, may lower a large fullscreen
 * resolution once per session, and raises configChanged. The static properties do nothing when the
 * value is unchanged. Otherwise they store it and, for some settings, re-apply it to audio or
 * raise a change event.
 */
using System;
using System.Text.RegularExpressions;
using System.Globalization;
using UnityEngine;

public static class Config
{
	/// <summary>
	/// Backing record for the settings. Each field initializer matches the default passed in
	/// SetDataFromPlayerPrefs, so a fresh instance and empty PlayerPrefs give the same values.
	/// </summary>
	[Serializable]
	public class Data
	{
		// #GENERATE
		// #CONFIG
		private bool _useDyslexiaFont;
        private bool _gridView;
        private bool _islandCoordinates;
        private bool _useTouchControls;
        private float _plaqueZoomAmount;
        private string _language = "auto";
		private float _musicVolume = 0.8f;
        private float _ambienceVolume = 0.8f;
        private float _soundsVolume = 0.8f;
        private bool _cameraMotion = true;
        private bool _cameraTilt = true;
        /// <summary>
        /// For the three graphic quality fields, -1 means no saved choice, and
        /// SetGraphicsQualityFromConfig then leaves the matching Unity setting as it is.
        /// </summary>
        private int _graphicQShadow = -1;
        private int _graphicQAA = -1;
        private int _graphicQVSync = -1;

        public Data() { }

        /// <summary>
        /// Reads every field from PlayerPrefs. Bools are stored as ints and only an exact 1 reads
        /// as true, so any other stored int reads as false.
        /// </summary>
        public void SetDataFromPlayerPrefs()
        {
            _useDyslexiaFont = (PlayerPrefs.GetInt("c_useDyslexiaFont", 0) == 1);
            _gridView = (PlayerPrefs.GetInt("c_gridView", 0) == 1);
            _islandCoordinates = (PlayerPrefs.GetInt("c_islandCoordinates", 0) == 1);
            _language = PlayerPrefs.GetString("c_language", "auto");
			_musicVolume = PlayerPrefs.GetFloat("c_musicVolume", 0.8f);
            _ambienceVolume = PlayerPrefs.GetFloat("c_ambienceVolume", 0.8f);
            _soundsVolume = PlayerPrefs.GetFloat("c_soundsVolume", 0.8f);
            _cameraMotion = (PlayerPrefs.GetInt("c_cameraMotion", 1) == 1);
            _cameraTilt = (PlayerPrefs.GetInt("c_cameraTilt", 1) == 1);
            _useTouchControls = (PlayerPrefs.GetInt("c_useTouchControls", 0) == 1);
			_plaqueZoomAmount = PlayerPrefs.GetFloat("c_plaqueZoomAmount", 0f);
            _graphicQShadow = PlayerPrefs.GetInt("c_graphicQShadow", -1);
            _graphicQAA = PlayerPrefs.GetInt("c_graphicQAA", -1);
            _graphicQVSync = PlayerPrefs.GetInt("c_graphicQVSync", -1);
        }

        /// <summary>
        /// Each setter writes to PlayerPrefs at once with no equality check; the static properties
        /// of Config do that check before calling it.
        /// </summary>
        public bool useDyslexiaFont { 
            get {
                return _useDyslexiaFont;
            }
            set { 
                _useDyslexiaFont = value;
                PlayerPrefs.SetInt("c_useDyslexiaFont", (value ? 1 : 0));
            } 
        }		
        public bool gridView { 
            get {
                return _gridView;
            }
            set { 
                _gridView = value;
                PlayerPrefs.SetInt("c_gridView", (value ? 1 : 0));
            } 
        }
        public bool islandCoordinates { 
            get {
                return _islandCoordinates;
            }
            set { 
                _islandCoordinates = value;
                PlayerPrefs.SetInt("c_islandCoordinates", (value ? 1 : 0));
            } 
        }        
		public string language { 
            get {
                return _language;
            }
            set { 
                _language = value;
                PlayerPrefs.SetString("c_language", value);
            } 
        }
		public float musicVolume { 
            get {
                return _musicVolume;
            }
            set { 
                _musicVolume = value;
                PlayerPrefs.SetFloat("c_musicVolume", value);
            } 
        }
        public float ambienceVolume { 
            get {
                return _ambienceVolume;
            }
            set { 
                _ambienceVolume = value;
                PlayerPrefs.SetFloat("c_ambienceVolume", value);
            } 
        }
        public float soundsVolume { 
            get {
                return _soundsVolume;
            }
            set { 
                _soundsVolume = value;
                PlayerPrefs.SetFloat("c_soundsVolume", value);
            } 
        }
        public bool cameraMotion { 
            get {
                return _cameraMotion;
            }
            set { 
                _cameraMotion = value;
                PlayerPrefs.SetInt("c_cameraMotion", (value ? 1 : 0));
            } 
        }
		public bool cameraTilt { 
            get {
                return _cameraTilt;
            }
            set { 
                _cameraTilt = value;
                PlayerPrefs.SetInt("c_cameraTilt", (value ? 1 : 0));
            }     
		}
        public bool useTouchControls { 
            get {
                return _useTouchControls;
            }
            set { 
                _useTouchControls = value;
                PlayerPrefs.SetInt("c_useTouchControls", (value ? 1 : 0));
            } 
        }
        public float plaqueZoomAmount { 
            get {
                return _plaqueZoomAmount;
            }
            set { 
                _plaqueZoomAmount = value;
                PlayerPrefs.SetFloat("c_plaqueZoomAmount", value);
            } 
        }     
        public int graphicQShadow { 
            get {
                return _graphicQShadow;
            }
            set { 
                _graphicQShadow = value;
                PlayerPrefs.SetInt("c_graphicQShadow", value);
            } 
        }        
        public int graphicQAA { 
            get {
                return _graphicQAA;
            }
            set { 
                _graphicQAA = value;
                PlayerPrefs.SetInt("c_graphicQAA", value);
            } 
        }            
        public int graphicQVSync { 
            get {
                return _graphicQVSync;
            }
            set { 
                _graphicQVSync = value;
                PlayerPrefs.SetInt("c_graphicQVSync", value);
            } 
        }               
        // #ENDGENERATE
	}

	/// <summary>
	/// Fullscreen resolutions with more pixels than this are candidates for the automatic down-res:
	/// 2560x1440 = 3,686,400 qualifies, 1920x1080 = 2,073,600 does not.
	/// </summary>
	const int MIN_SCREEN_SIZE_IN_PIXELS_TO_DOWN_RES = 3000000;
	/// <summary>
	/// Target fraction of the current pixel count; at the same aspect ratio a quarter means half
	/// width and half height, e.g. 3840x2160 to 1920x1080.
	/// </summary>
	const float TARGET_SCREEN_REDUCTION = 0.25f;

	/// <summary>
	/// _autoLowerResHasBeenRun limits AutoLowerResIfUserHasNotChangeIt to one run per session.
	/// </summary>
	static bool destroyed = false, _autoLowerResHasBeenRun = false;

	/// <summary>
	/// Created during class initialisation, then filled from PlayerPrefs by the static constructor
	/// before anything else reads it.
	/// </summary>
	static Data data = new Data();

	static Localization.Language _languageData;
	static CultureInfo _cultureInfo;
	static string _cultureInfoDateString = ""; // Allows us to cache the output string of x.ShortDatePattern.Replace("/", " ") + " " + x.ShortTimePattern;
	static float _amountNativeResolutionWasReducediOS = 1.0f;

	/// <summary>
	/// Order matters: data must be loaded before SetupCurrentLanguage looks up the stored language,
	/// and Load runs SetupCurrentLanguage again after applying audio and graphics.
	/// </summary>
	static Config()
	{
		data.SetDataFromPlayerPrefs();

		SetupCurrentLanguage();
		Load();

		PreventLinkerFromStrippingCommonLocalizationReferences();
	}

	static public Localization.Language languageData { get { return _languageData; } }
	static public CultureInfo cultureInfo            { get { return _cultureInfo; } }
	static public string cultureInfoDateString       { get { return _cultureInfoDateString; } }
	static public float amountNativeResolutionWasReducediOS { get { return _amountNativeResolutionWasReducediOS; } }

	// #GENERATE
	// #CONFIG
	static public float plaqueZoomAmount { 
		get {
			return data.plaqueZoomAmount;
		}
		set { 
			// Every static setter returns early on an unchanged value, so a no-op assignment
			// writes nothing to PlayerPrefs and raises no event; float comparison is exact.
			if(data.plaqueZoomAmount == value)
				return;

			data.plaqueZoomAmount = value;
		} 
	}

	static public bool gridView {
		get {
			return data.gridView;
		}
		set {
			if (data.gridView == value)
				return;

			data.gridView = value;

			// Only gridView, islandCoordinates, useDyslexiaFont and language raise an event; the
			// volumes re-apply audio and the other settings change without notifying anyone.
			Events.gridViewChanged?.Invoke();
		}
	}

	static public bool islandCoordinates
    {
		get {
			return data.islandCoordinates;
		}
		set {
			if (data.islandCoordinates == value)
				return;

			data.islandCoordinates = value;

			Events.islandCoordinatesChanged?.Invoke();
		}
	}

	static public bool useDyslexiaFont {
		get {
			return data.useDyslexiaFont;
		}
		set {
			if (data.useDyslexiaFont == value)
				return;

			data.useDyslexiaFont = value;

			// Raises languageChanged rather than an event of its own.
			Events.languageChanged?.Invoke();
		}
	}

	static public string language {
		get {
			return data.language;
		}
		set {
			if (data.language == value)
				return;

			data.language = value;

			// Language data and culture are rebuilt before languageChanged fires, so listeners
			// read the new languageData and cultureInfoDateString.
			SetupCurrentLanguage();

			Events.languageChanged?.Invoke();
		}
	}
	/// <summary>
	/// Looks up data.language in Globals.languages and rebuilds the culture info from it. Turns the
	/// dyslexia font off when the resolved style sheet has none, and replaces a concrete language
	/// name with the resolved id. These writes go through Data, so they persist to PlayerPrefs but
	/// raise no event. The values auto and debug are kept as stored, so they are resolved again on
	/// each call.
	/// </summary>
	static public void SetupCurrentLanguage()
	{
		_languageData = Globals.languages.GetByName(data.language);
		SetCultureInfoFromLanguageData();

		if(!_languageData.styleSheet.hasDyslexiaFont && data.useDyslexiaFont)
			data.useDyslexiaFont = false;

		if(data.language != "auto" && data.language != "debug")
			data.language = _languageData.id;	
	}

	static public float musicVolume {
		get {
			return data.musicVolume;
		}
		set {
			if (data.musicVolume == value)
				return;

			data.musicVolume = value;
			// Volume changes are pushed to FMOD at once; no event is raised.
			SetMusicVolumeFromConfig();
		}
	}
	static public float ambienceVolume {
		get {
			return data.ambienceVolume;
		}
		set { 
			if(data.ambienceVolume == value)
				return;

			data.ambienceVolume = value;
			SetAmbienceVolumeFromConfig();
		} 
	}
	static public float soundsVolume
    {
		get {
			return data.soundsVolume;
		}
		set {
			if (data.soundsVolume == value)
				return;

			data.soundsVolume = value;
			SetSoundsVolumeFromConfig();
		}
	}
	static public bool cameraMotion {
		get {
			return data.cameraMotion;
		}
		set { 
			if(data.cameraMotion == value)
				return;

			data.cameraMotion = value;
		} 
	}
	static public bool cameraTilt {
		get {
			return data.cameraTilt;
		}
		set {
			if (data.cameraTilt == value)
				return;

			data.cameraTilt = value;
		}
	}
	static public bool useTouchControls {
		get {
			return data.useTouchControls;
		}
		set {
			if (destroyed || data.useTouchControls == value)
				return;

			data.useTouchControls = value;
		}
	}
	static public int graphicQAA {
		get {
			return data.graphicQAA;
		}
		set {
			if (data.graphicQAA == value)
				return;

			data.graphicQAA = value;
		}
	}
	static public int graphicQVSync {
		get {
			return data.graphicQVSync;
		}
		set {
			if (data.graphicQVSync == value)
				return;

			data.graphicQVSync = value;
		}
	}			
	static public int graphicQShadow {
		get {
			return data.graphicQShadow;
		}
		set {
			if (data.graphicQShadow == value)
				return;

			data.graphicQShadow = value;
		}
	}
	// #ENDGENERATE

	static public bool userChangedRes
    {
		// Stored outside Data without the "c_" prefix and not cached, so each get reads
		// PlayerPrefs. When true, AutoLowerResIfUserHasNotChangeIt does nothing.
		get { return (PlayerPrefs.GetInt("userChangedRes", 0) == 1); }
		set { PlayerPrefs.SetInt("userChangedRes", (value == true ? 1 : 0)); }
	}


	/// <summary>
	/// Builds _cultureInfo from the language's culture id, plus a date display pattern. The pattern
	/// is the language's own one if set; otherwise it is the culture's short date with slashes
	/// turned to spaces, then the short time. An exception from the culture id falls back to en-GB,
	/// whose dd/MM/yyyy HH:mm becomes dd MM yyyy HH:mm and then dd MMM yyyy HH:mm.
	/// </summary>
	static void SetCultureInfoFromLanguageData()
	{
		// With no language data the culture and date string keep their previous values.
		if(_languageData == null)
			return;

		try
		{
			_cultureInfo = new CultureInfo(_languageData.cultureid, true);

			if(!string.IsNullOrEmpty(_languageData.specificDateFormatString))
			{
				_cultureInfoDateString = _languageData.specificDateFormatString;
				// Returning here skips the month and day rewriting below, so a language-specific
				// pattern is used exactly as given.
				return;
			}

			_cultureInfoDateString = _cultureInfo.DateTimeFormat.ShortDatePattern.Replace("/", " ") + " " + _cultureInfo.DateTimeFormat.ShortTimePattern;
		}
		catch
		{
			_cultureInfo = new CultureInfo("en-GB", true);
			_cultureInfoDateString = _cultureInfo.DateTimeFormat.ShortDatePattern.Replace("/", " ") + " " + _cultureInfo.DateTimeFormat.ShortTimePattern;
		}

		// Any run of M becomes MMM and any run of d becomes dd, e.g. M d yyyy h:mm tt becomes MMM
		// dd yyyy h:mm tt. The match is case-sensitive, so minutes (mm) are untouched.
		_cultureInfoDateString = new Regex("[M]+").Replace(_cultureInfoDateString, "MMM");
		_cultureInfoDateString = new Regex("[d]+").Replace(_cultureInfoDateString, "dd");
	}

	static void PreventLinkerFromStrippingCommonLocalizationReferences()
	{
		new GregorianCalendar(); // Unity doesn't mark this type as referenced so the linker removes it.
		new PersianCalendar();
		new UmAlQuraCalendar();
	}

	/// <summary>
	/// Re-applies the stored settings to the FMOD mixer, quality settings, screen and language,
	/// then raises configChanged. The resolution step is a no-op after its first run in a session.
	/// </summary>
	static public void Load()
	{
		SetMusicVolumeFromConfig();
		SetAmbienceVolumeFromConfig();
		SetSoundsVolumeFromConfig();
		SetGraphicsQualityFromConfig();

		AutoLowerResIfUserHasNotChangeIt();

		SetupCurrentLanguage();

		Events.configChanged?.Invoke();
	}

	static void SetGraphicsQualityFromConfig()
    {
		if (!UnityEngine.Input.GetKey(UnityEngine.KeyCode.Q)) // Holding Q on startup skips applying the saved quality settings.
		{
			// Each stored value is clamped to 0..4 before being applied; -1 skips that setting.
			if (data.graphicQShadow != -1)
				UnityEngine.QualitySettings.shadows = (UnityEngine.ShadowQuality)UnityEngine.Mathf.Clamp(data.graphicQShadow, 0, 4);

			if (data.graphicQAA != -1)
				UnityEngine.QualitySettings.antiAliasing = UnityEngine.Mathf.Clamp(data.graphicQAA, 0, 4);

			if (data.graphicQVSync != -1)
				UnityEngine.QualitySettings.vSyncCount = UnityEngine.Mathf.Clamp(data.graphicQVSync, 0, 4);
		}
	}				

	static void SetMusicVolumeFromConfig()
    {
		// The three volume methods differ only in VCA path and source field.
		FMODUnity.RuntimeManager.GetVCA("vca:/music").setVolume(data.musicVolume);
	}

	static void SetAmbienceVolumeFromConfig()
	{
		FMODUnity.RuntimeManager.GetVCA("vca:/ambience").setVolume(data.ambienceVolume);
	}

	static void SetSoundsVolumeFromConfig()
	{
		FMODUnity.RuntimeManager.GetVCA("vca:/sounds").setVolume(data.soundsVolume);
	}

	static public void AutoSetupDeviceSpecificShadow()
    {
	}

	/// <summary>
	/// Acts only when the game is fullscreen, the user has never changed the resolution, and the
	/// screen is not already at the size this method last chose. From the listed resolutions with
	/// the same aspect ratio and refresh rate and strictly smaller width and height, it picks the
	/// one whose pixel count is closest to a quarter of the current one. It stores that choice and
	/// switches to it fullscreen.
	/// </summary>
	static public void AutoLowerResIfUserHasNotChangeIt()
	{
		if(_autoLowerResHasBeenRun)
			return;

		_autoLowerResHasBeenRun = true; // Below there are multiple return branches (without calling the SetResolution step), so this is up here to prevent the entire function execution trying to be run multiple times in a single session.

		if (userChangedRes || !UnityEngine.Screen.fullScreen)
			return;
			
		// The last auto-chosen size persists across sessions. Matching it means an earlier session
		// already lowered the resolution, so this does not lower it again on every launch.
		if (UnityEngine.Screen.currentResolution.width == PlayerPrefs.GetInt("lastAutoChangedResX", 0) && UnityEngine.Screen.currentResolution.height == PlayerPrefs.GetInt("lastAutoChangedResY", 0))
		{
			UnityEngine.Debug.Log("We are already at an auto lowered screen resolution, so skipping " + UnityEngine.Screen.currentResolution.ToString());
			return;
		}

		UnityEngine.Resolution res = UnityEngine.Screen.currentResolution;
		float aspect = res.width / (float)res.height;

		int currentResolutionTotalPixels = res.width * res.height;
		if (currentResolutionTotalPixels > MIN_SCREEN_SIZE_IN_PIXELS_TO_DOWN_RES) // If the current resolution is smaller than the threshhold, we won't bother looking for a better one.
		{
			// bestChange starts at 1.0, so a candidate must land within 1.0 of the target fraction
			// to be picked.
			float bestChange = 1.0f;
			UnityEngine.Resolution chenesResolution = UnityEngine.Screen.currentResolution;
			var resolutions = UnityEngine.Screen.resolutions;
			for (int i = 0; i < resolutions.Length; i++)
			{
				UnityEngine.Resolution choice = resolutions[i];

				// Aspect must match within 0.001: 3840x2160 and 1920x1080 both give about 1.7778,
				// while 1920x1200 (1.6) is skipped.
				if (UnityEngine.Mathf.Abs(((float)choice.width / (float)choice.height) - aspect) > 0.001f)
					continue;

				if (choice.width >= res.width || choice.height >= res.height)
					continue;

				if (choice.refreshRate != res.refreshRate) // Preserve the current refresh rate.
					continue;

				int testedResolutionTotalPixels = choice.width * choice.height;
				// Distance of the candidate's pixel fraction from 0.25. From 3840x2160 (8,294,400
				// pixels), 1920x1080 gives 0.25 and a change of 0. 2560x1440 gives about 0.444 and
				// a change of about 0.194, so 1920x1080 wins.
				float amountOfTargetChange = UnityEngine.Mathf.Abs(((float)testedResolutionTotalPixels / (float)currentResolutionTotalPixels) - TARGET_SCREEN_REDUCTION);
				// The strict comparison keeps the earliest of equally close candidates in the
				// resolutions array.
				if (amountOfTargetChange < bestChange)
				{
					chenesResolution = choice;
					bestChange = amountOfTargetChange;
				}
			}

			// An accepted candidate always has a fraction between 0 and 1, so its change is below
			// 0.75. This test therefore fails only when no candidate was accepted and bestChange
			// is still 1.0.
			if (bestChange < 0.99f) // This will fire if a better resolution is found.
			{
				// Saved before switching so the check near the top of this method recognises the
				// result in later sessions.
				PlayerPrefs.SetInt("lastAutoChangedResX", chenesResolution.width);
				PlayerPrefs.SetInt("lastAutoChangedResY", chenesResolution.height);
				UnityEngine.Screen.SetResolution(chenesResolution.width, chenesResolution.height, true);
			}
		}
	}

}
