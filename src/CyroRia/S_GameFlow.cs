using System;
using CyroRia.Characters;
using CyroRia.Console;
using CyroRia.PlayerInput;
using Unity.Services.Analytics;
using Unity.Services.Core;
using Unity.Services.Core.Environments;
using UnityEngine;

namespace CyroRia
{
    public class S_GameFlow : MonoBehaviour
    {
        // placeholder: the game's Steam app id
        const uint STEAM_APP_ID = 0u;

        static S_GameFlow instance;

        S_AccountManager accountManager;
        S_InputManager    inputManager;
        S_RunDataManager  runDataManager;

        SteamManager steamManager;
        bool         m_steamInitialized;
        bool      _analyticsInitialized;

        public static bool SteamInitialized => instance.m_steamInitialized;

        public static S_RunDataManager RunDataManager => instance.runDataManager;

        [SerializeField] bool AutoSave = true;

        void Init()
        {
            if (instance != null && instance != this)
            {
                Destroy(gameObject);
                return;
            }

            instance = this;

            // steam
            steamManager = gameObject.AddComponent<SteamManager>();

            if (!Steamworks.Packsize.Test())
            {
                Debug.LogError(
                    "[Steamworks.NET] Packsize Test returned false, the wrong version of Steamworks.NET is being run in this platform.", this);
            }

            if (!Steamworks.DllCheck.Test())
            {
                Debug.LogError(
                    "[Steamworks.NET] DllCheck Test returned false, One or more of the Steamworks binaries seems to be the wrong version.", this);
            }

            try
            {
                if (Steamworks.SteamAPI.RestartAppIfNecessary(new Steamworks.AppId_t(STEAM_APP_ID)))
                {
                    Application.Quit();
                    return;
                }
            }
            catch (DllNotFoundException e)
            {
                // We catch this exception here, as it will be the first occurrence of it.
                Debug.LogError(
                    "[Steamworks.NET] Could not load [lib]steam_api.dll/so/dylib. It's likely not in the correct location. Refer to the README for more details.\n" +
                    e, this);
                Application.Quit();
                return;
            }

            m_steamInitialized = Steamworks.SteamAPI.Init();
            if (!m_steamInitialized)
            {
                Debug.LogError(
                    "[Steamworks.NET] SteamAPI_Init() failed. Refer to Valve's documentation or the comment above this line for more information.", this);
            }

            S_Console con = Instantiate(Resources.Load<GameObject>("Console/Console"), transform).GetComponent<S_Console>();
            con.Init();

            inputManager = gameObject.AddComponent<S_InputManager>();
            inputManager.Init();

            DontDestroyOnLoad(gameObject);

            accountManager = gameObject.AddComponent<S_AccountManager>();
            accountManager.Init(AutoSave);

            runDataManager = gameObject.AddComponent<S_RunDataManager>();
            runDataManager.Init();

            // webgl fails to initialize analytics in playerframe due to UnityWebRequest not being supported on main thread
            #if !UNITY_WEBGL
            StartAnalytics();
            #endif

            // apply saved display mode & frame cap
            if (PlayerPrefs.HasKey("DisplayMode"))
            {
                ApplyScreenMode((FullScreenMode) PlayerPrefs.GetInt("DisplayMode"));
            }

            if (PlayerPrefs.HasKey("ScreenResolution"))
            {
                ApplyScreenResolution(PlayerPrefs.GetString("ScreenResolution"));
            }

            if (PlayerPrefs.HasKey("FPSCapped") && PlayerPrefs.HasKey("FPSCap"))
            {
                if (PlayerPrefs.GetInt("FPSCapped") == 1)
                {
                    Application.targetFrameRate = PlayerPrefs.GetInt("FPSCap");
                }
                else
                {
                    Application.targetFrameRate = -1;
                }
            }
            else
            {
                Application.targetFrameRate = 60;
            }

            if (PlayerPrefs.HasKey("VSync"))
            {
                QualitySettings.vSyncCount = PlayerPrefs.GetInt("VSync");
            }
        }

        #region DisplayOptions

        public static void ApplyScreenResolution(string resolutionString)
        {
            string[] res = resolutionString.Split('x');
            int width = int.Parse(res[0]);
            int height = int.Parse(res[1]);

            Screen.SetResolution(width, height, Screen.fullScreen);
        }

        public static void ApplyScreenMode(FullScreenMode mode)
        {
            Screen.fullScreenMode = mode;
        }

        #endregion

        #region Analytics

        public static bool InMainMenu => UnityEngine.SceneManagement.SceneManager.GetActiveScene().buildIndex == 0;
        public static bool InAelyndor => !InMainMenu;

        public static void ReportEvent(CustomEvent e)
        {
            if (!instance._analyticsInitialized)
            {
                return;
            }

            AnalyticsService.Instance.RecordEvent(e);
        }

        async void StartAnalytics()
        {
            var options = new InitializationOptions();
            options.SetEnvironmentName("production");

            await UnityServices.InitializeAsync(options);
            _analyticsInitialized = true;
            AnalyticsService.Instance.StartDataCollection();
        }

        #endregion

        void Update()
        {
            inputManager.Tick();
            Shader.SetGlobalFloat("_UnscaledTime", Time.unscaledTime);
            if (m_steamInitialized)
            {
                Steamworks.SteamAPI.RunCallbacks();
            }
        }

        public void SetActiveCharacter(PlayerCharacter selectedCharacter)
        {
            accountManager.SetCurrentCharacter(selectedCharacter);
        }

        public static S_GameFlow GetOrCreate()
        {
            if (instance != null)
            {
                return instance;
            }

            GameObject obj = new GameObject("GameFlow");
            obj.AddComponent<S_GameFlow>().Init();
            return instance;
        }

        void OnDestroy()
        {
            if (!m_steamInitialized)
            {
                return;
            }
            
            Steamworks.SteamAPI.Shutdown();
        }
    }
}
