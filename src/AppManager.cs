/*
 * Holds app-wide settings and drives startup. Start subscribes to the sign-in and first-progress
 * events and calls Load, which starts a sign-in and, if enabled, an internet check. When sign-in
 * succeeds or fails, player progress is loaded, appLoaded is set and an APP_LOADED event is sent,
 * which other managers wait on. It also mails exception logs outside the editor, can force garbage
 * collection every few frames, and exposes the current screen state with a change event. Because
 * it runs in edit mode, play-only work is guarded by Application.isPlaying.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using Reign;

[ExecuteInEditMode()]
public class AppManager : MonoBehaviour
{
    public enum AppVersionType
    {
        Alpha = 0,
        Beta = 1,
        Release = 2,
    }

    [HideInInspector]
    public static bool createdInstance = false;

    [Header("Settings:")]
    public string AppName = string.Empty;

    public float versionNumber = 1f;

    public Vector2 UISize = new Vector2(1080, 1920);

    [HideInInspector]
    public bool internetConnection = false;

    public AppVersionType versionType;

    public bool testForInternet = true;

    public string testForInternetAddress = "74.125.79.99";

    public int testForInternetCount = 5;

    public int testForInternetDelay = 3;

    public bool autoGarbageCollect = false;

    public int garbageCollectFrameInterval = 60;

    public bool SendEmailOnCrash = true;

    public string Email = "support@studio.example";

    [HideInInspector]
    public bool appLoaded = false;
    
    private string _currentScreenState;
    [HideInInspector]
    public string currentScreenState
    {
        get
        {
            return _currentScreenState;
        }
        set
        {
            if(_currentScreenState != value)
            {
                _currentScreenState = value;
                EventManager.instance.dispatchEvent(new GameEvent(GameEvent.SCREEN_STATE_CHANGE));
                Debug.Log("Screen State : "+_currentScreenState);
            }
        }
    }
    
    /// <summary>
    /// Number of connection attempts in the current round of testConnection; reset to 0 when it
    /// gives up.
    /// </summary>
    private int _testedForInternet = 0;

	// Singleton Setup Start--------------------------------------------------------------------
	public static AppManager instance = null;

	void Awake()
	{
        // ExecuteInEditMode makes Awake run in the editor too, so only play mode claims the
        // singleton.
        if(Application.isPlaying)
        {
    		if(!createdInstance)
    		{
    			DontDestroyOnLoad(this);
    			instance = this;
                createdInstance = true;
                Setup();
    		}
    		else
    		{
                Destroy(this.gameObject);
    		}
        }
	}
    
    void Setup()
    {

    }

    void OnEnable()
    {
        if(Application.isPlaying)
        {
            Application.logMessageReceived += OnLog;
        }
    }

    void OnDisable()
    {
        if(Application.isPlaying)
        {
            Application.logMessageReceived -= OnLog;
        }
    }

    void Start()
    {
        if(Application.isPlaying)
        {
            // Listen for these events to load the rest of the app
            EventManager.instance.addEventListener(GameEvent.SOCIAL_AUTHENTICATED_EVENT, gameObject, "OnSocialAuthenticatedOrFailed");
            EventManager.instance.addEventListener(GameEvent.SOCIAL_FAILED_AUTHENTICATION_EVENT, gameObject, "OnSocialAuthenticatedOrFailed");
            EventManager.instance.addEventListener(GameEvent.PLAYER_PROGRESS_FIRST_LOAD, gameObject, "OnPlayerProgressFirstLoad");

            Load();
        }
    }

    void OnDestroy()
    {
        if(Application.isPlaying)
        {
            EventManager.instance.removeAllEventListeners(gameObject);
        }
    }

    /// <summary>
    /// Only exceptions send mail, and only outside the editor with SendEmailOnCrash on. The body
    /// holds the app name, version type, version to two decimals, local time, message and stack
    /// trace.
    /// </summary>
    void OnLog(string logString, string stackTrace, LogType type)
    {
        if(type == LogType.Error || type == LogType.Exception || type == LogType.Log)
        {
            // Error, Assert, Warning, Log, Exception

            if(!Application.isEditor && SendEmailOnCrash)
            {
                if(type == LogType.Exception)
                {
                    string body = AppName + " " + versionType.ToString() + " " + versionNumber.ToString("0.00") + "\n";
                    body += System.DateTime.Now.ToString() + "\n\n";
                    body += logString + "\n\n";
                    body += stackTrace;

                    SendEmail( Email, AppName+" Crashed!", body );
                }
            }
        }
    }

    public void SendEmail( string address, string subject, string body )
    {
        Reign.EmailManager.Send( address, subject, body );
    }

    /// <summary>
    /// Sign-in is started first; its success or failure event, handled below, finishes the load.
    /// </summary>
    public void Load()
    {
        AchievementController.controller.Login();


    	if(testForInternet)
    	{
    		StartCoroutine(testConnection(0));
    	}
    }

    /// <summary>
    /// Either sign-in outcome loads player progress if it is not loaded yet and, the first time,
    /// marks the app loaded.
    /// </summary>
    void OnSocialAuthenticatedOrFailed(GameEvent evt)
    {
        if(!PlayerController.controller.IsLoaded)
        {
            PlayerController.controller.Load();
        }

        if(!appLoaded)
        {
            OnPlayerProgressFirstLoad(null);
        }
    }
    
    /// <summary>
    /// Has no appLoaded check of its own, so each call dispatches APP_LOADED again.
    /// </summary>
    void OnPlayerProgressFirstLoad(GameEvent evt)
    {
        appLoaded = true;
        EventManager.instance.dispatchEvent(new GameEvent(GameEvent.APP_LOADED));
    }
    
    void LateUpdate()
    {
        if(Application.isPlaying)
        {
            if(autoGarbageCollect)
            {
                // With the default interval of 60, collection runs on frames 60, 120 and so on.
                // The interval must not be 0, because int modulo by zero throws.
                if(Time.frameCount % garbageCollectFrameInterval == 0)
                {
                    System.GC.Collect();
                }
            }

            if(Input.GetKeyUp(KeyCode.M))
            {
                Cursor.visible = !Cursor.visible;
            }
        }
    }

	/// <summary>
	/// Pings the configured address once per call; if no reply comes within maxTime (2 seconds,
	/// counted in frame time), it starts a fresh call after testForInternetDelay seconds. With
	/// testForInternetCount at 5 it pings five times in all, then resets the counter and gives up,
	/// leaving internetConnection false.
	/// </summary>
	IEnumerator testConnection(float delay)
	{
        yield return new WaitForSeconds(delay);
        _testedForInternet++;

		float timeTaken = 0;
		float maxTime = 2;
		while(true)
		{
            Ping testPing = new Ping(testForInternetAddress);

			timeTaken = 0;
			// Each frame adds its delta time until the ping completes or the total passes maxTime.
			while(!testPing.isDone)
			{
                timeTaken += Time.deltaTime;
				
				if( timeTaken > maxTime )
				{
					internetConnection = false;
					break;
				}

				yield return null;
			}
        
            if(timeTaken <= maxTime)
            {
                Debug.Log("Internet connected");
                internetConnection = true;
                break;
            }
            else
            {
                if(_testedForInternet < testForInternetCount)
                {
                    Debug.Log("No internet connection found. Testing for connection again in "+testForInternetDelay+" seconds...");
                    StartCoroutine(testConnection(testForInternetDelay));
                    break;
                }
                else
                {
                    _testedForInternet = 0;

                    Debug.Log("Giving up on testing for internet connection");
                }
            }

			break;
		}
	}
}
