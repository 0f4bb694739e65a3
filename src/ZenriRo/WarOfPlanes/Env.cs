/*
 * Holds one lazily created instance that owns the game's subsystems and exposes them through
 * static properties. The first access to any of them builds every component and runs gui.Init.
 * GameConfigs is created first and handed to GameplayLauncher. gameNet is not owned by Env and
 * forwards to GameplayNetwork.instance. Boot drives the later phases: OnBootInit, then
 * OnStartInit, which loads configs and then user preferences.
 */
using UnityEngine;

namespace ZenriRo.WarOfPlanes
{
    /// <summary>
    /// Класс-окружение, агрегирующий компоненты системы
    /// </summary>
    public class Env
    {
        public class InitParams
        {
            public string configsFolder;
        }

        public enum InitState
        {
            None,
            AfterBoot,
            AfterStart,
        }

        private InitState _initState = InitState.None;

        private GameConfigs _configs;

        private GameplayLauncher _gameplay;

        private GUIManager _gui;

        private LocalUserData _user;

        private WOPAnalytic _analytic;

        private AdsController _ads;

        private GameServer _server;

        private Env()
        {
            _configs = new GameConfigs();

            _gameplay = new GameplayLauncher(_configs);
            _gui = new GUIManager();

            _user = new LocalUserData();

            _analytic = new WOPAnalytic();

            _ads = new AdsController();

            _server = new GameServer();
        }

        private static Env _instance = null;

        /// <summary>
        /// _instance is assigned before OnInit runs. Any Env property read during gui.Init
        /// therefore gets this same instance instead of building another.
        /// </summary>
        private static Env _inst
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new Env();
                    _instance.OnInit();
                }
                return _instance;
            }
        }

        public static InitState initState
        {
            get { return _inst._initState; }
        }

        public static GameConfigs configs
        {
            get { return _inst._configs; }
        }

        public static GameplayLauncher game
        {
            get { return _inst._gameplay; }
        }

        public static GUIManager gui
        {
            get { return _inst._gui; }
        }

        public static GameplayNetwork gameNet
        {
            get { return GameplayNetwork.instance; }
        }

        public static LocalUserData user
        {
            get { return _inst._user; }
        }

        public static WOPAnalytic analytic
        {
            get { return _inst._analytic; }
        }

        public static AdsController ads
        {
            get { return _inst._ads; }
        }

        public static GameServer server
        {
            get { return _inst._server; }
        }

        private void OnInit()
        {
            _gui.Init();
        }

        /// <summary>
        /// Reading _inst forces creation and gui.Init to happen now, instead of on the first
        /// property access.
        /// </summary>
        public static void Create()
        {
            _instance = _inst;
        }

        /// <summary>
        /// Инициализация после загрузки
        /// </summary>
        public static void OnBootInit()
        {

        }

        /// <summary>
        /// Инициализация после стартового экрана
        /// </summary>
        public static void OnStartInit(InitParams param)
        {
            // Configs load before user preferences. A null or empty configsFolder makes
            // GameConfigs use the built-in resources.
            configs.Load(param.configsFolder);

            user.LoadFromPreferences();
        }
    }
}
