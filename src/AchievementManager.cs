/*
 * Wraps the Reign ScoreManager to sign the player in to Game Center or Google Play, report
 * leaderboard scores and achievement progress, and open the native score and achievement pages.
 * Login turns the Inspector's leaderboard groups and achievements into descriptors, and
 * ScoreManager.Init then calls OnInit. OnInit starts Authenticate, which calls OnAuthenticated; on
 * success that may load achievement state and open a popup that was requested while signed out.
 * Nearly every public action does nothing until authenticated is true, and the _cacheAchievements
 * table built in Login holds each achievement's completed flag for quick checks. Results reach the
 * rest of the game as EventManager events.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Reign;

public class AchievementManager : MonoBehaviour
{
    /// <summary>
    /// Popup to open once a sign-in started by a popup request succeeds; None means nothing is
    /// pending.
    /// </summary>
    public enum LoginCallbackAction
    {
        None = 0,
        OpenAchievements = 1,
        OpenLeaderboards = 2,
    }

    [HideInInspector]
    public static bool createdInstance = false;

    [Header("Leaderboards:")]
    public LocalLeaderboardGroup[] Leaderboards;

    public LocalAchievement[] Achievements;

    [HideInInspector]
    public bool authenticated = false;

    [HideInInspector]
    public LoginCallbackAction CallbackAction = LoginCallbackAction.None;

    public bool AutoLoginOnFocus = true;

    public bool AutoLoginOnOpenPopups = true;

    [Header("Achievements:")]
    public bool AutoLoadAchievements = true;

    [HideInInspector]
    public string Username = string.Empty;

    /// <summary>
    /// True from Login until OnInit fails or OnAuthenticated runs, so overlapping Login calls start
    /// no second sign-in.
    /// </summary>
    private bool _authenticating = false;

    /// <summary>
    /// True while a RequestAchievements call is outstanding; OnLoadAchievements clears it whether
    /// the request succeeded or failed.
    /// </summary>
    private bool _loadingAchievements = false;

    /// <summary>
    /// Maps each achievement Id, exactly as configured, to its completed flag; it is created anew
    /// in each Login, so it is null until the first Login.
    /// </summary>
    private Hashtable _cacheAchievements;

    private int _testAchievementIndex = 0;

    // Singleton Setup Start--------------------------------------------------------------------
    public static AchievementManager instance = null;


    public virtual void Awake()
    {
        // Only play mode claims or rejects the singleton.
        if(Application.isPlaying)
        {
            if(!createdInstance)
            {
                // The first instance persists across scene loads; any later one removes its whole
                // GameObject, not just this component.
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

    /// <summary>
    /// Empty hook, called once right after the first instance claims the singleton; subclasses can
    /// override it.
    /// </summary>
    public virtual void Setup()
    {

    }
    
    public virtual void OnApplicationPause(bool paused)
    {
        if(!Application.isPlaying)
            return;

        if(AutoLoginOnFocus)
        {
            if(!ScoreManager.IsAuthenticated)
            {
                // Resuming (paused is false) while signed out retries sign-in; Login ignores the
                // call if a sign-in is already in progress.
                if(!paused)
                {
                    Login();
                }
            }
        }
    }

    /// <summary>
    /// Passes a progress of 100 for the achievement at the test index through
    /// UpdateAchievementProgress, then advances the index.
    /// </summary>
    public void TestAchievementCompleted()
    {
        UpdateAchievementProgress(Achievements[_testAchievementIndex], 100);
        _testAchievementIndex++;
        _testAchievementIndex = Mathf.Clamp(_testAchievementIndex, 0, Achievements.Length-1);
        _testAchievementIndex = (_testAchievementIndex == Achievements.Length-1) ? 0 : _testAchievementIndex;
    }

    public virtual void Login()
    {
        if(!_authenticating)
        {
            _authenticating = true;

            ScoreDesc scoreDesc = new ScoreDesc();

            List<LeaderboardDesc> leaderBoardsDesc = new List<LeaderboardDesc>();

            // Each leaderboard takes its sort order, score format and decimal places from its
            // group, and its ID also serves as its description.
            for(int i = 0; i < Leaderboards.Length; i++)
            {
                for(int j = 0; j < Leaderboards[i].Leaderboards.Length; j++)
                {
                    LeaderboardDesc leaderBoardDesc = new LeaderboardDesc();
                    leaderBoardDesc.SortOrder = Leaderboards[i].LeaderboardOrder;
                    leaderBoardDesc.ScoreFormat = Leaderboards[i].LeaderboardFormat;
                    leaderBoardDesc.ScoreFormat_DecimalPlaces = Leaderboards[i].LeaderboardDecimalPlaces;
                    leaderBoardDesc.ID = Leaderboards[i].Leaderboards[j].Id;
                    leaderBoardDesc.Desc = leaderBoardDesc.ID;
                    leaderBoardDesc.iOS_GameCenter_ID = Leaderboards[i].Leaderboards[j].iOS_ID;
                    leaderBoardDesc.Android_GooglePlay_ID = Leaderboards[i].Leaderboards[j].Android_ID;
                    leaderBoardsDesc.Add(leaderBoardDesc);
                }
            }

            scoreDesc.LeaderboardDescs = leaderBoardsDesc.ToArray();

            // Rebuilt on each Login, so every configured achievement counts as not completed until
            // OnLoadAchievements fills in real state. Hashtable.Add throws on a duplicate Id,
            // which would end Login before Init with _authenticating still true.
            _cacheAchievements  = new Hashtable();
            List<AchievementDesc> achievementDescs = new List<AchievementDesc>();
            
            for(int i = 0; i < Achievements.Length; i++)
            {
                AchievementDesc achievementDesc = new AchievementDesc();
                achievementDesc.ID = Achievements[i].Id;
                achievementDesc.Desc = achievementDesc.ID;
                achievementDesc.iOS_GameCenter_ID = Achievements[i].iOS_ID;
                achievementDesc.Android_GooglePlay_ID = Achievements[i].Android_ID;
                achievementDesc.IsIncremental = Achievements[i].IsIncremental;
                // Passed to Reign as PercentCompletedAtValue; it is the same count that progress
                // is divided by in UpdateAchievementProgress.
                achievementDesc.PercentCompletedAtValue = Achievements[i].CompletedCount;
                achievementDescs.Add(achievementDesc);

                _cacheAchievements.Add(achievementDesc.ID,false);
            }

            scoreDesc.AchievementDescs = achievementDescs.ToArray();
            scoreDesc.iOS_ScoreAPI = ScoreAPIs.GameCenter; // Default GameCenter
            scoreDesc.Android_ScoreAPI = ScoreAPIs.GooglePlay; // Default GooglePlay
            
            Debug.Log("Logging into "+((Application.platform == RuntimePlatform.Android) ? "Android Google Play" : "iOS GameCenter")+"...");

            // Control returns through OnInit once the score API has been created.
            ScoreManager.Init(scoreDesc, new CreatedScoreAPICallbackMethod(OnInit));
        }
    }

    /// <summary>
    /// On success this chains into Authenticate. On failure it clears the pending popup and the
    /// in-progress flag so a later Login can retry, and it raises the failure event, which
    /// AppManager also treats as the end of sign-in.
    /// </summary>
    public virtual void OnInit(bool success, string errorMessage)
    {
        if(success)
        {
            ScoreManager.Authenticate(new AuthenticateCallbackMethod(OnAuthenticated));
        }
        else
        {
            CallbackAction = LoginCallbackAction.None;
            _authenticating = false;
            authenticated = false;
            Debug.Log("Failed to init ScoreManager : "+errorMessage);
            EventManager.instance.dispatchEvent(new GameEvent(GameEvent.SOCIAL_FAILED_AUTHENTICATION_EVENT));
        }
    }

    /// <summary>
    /// Clears the in-progress flag before branching, so both outcomes allow another Login call; a
    /// failure also drops the pending popup action, as a failed init does.
    /// </summary>
    public virtual void OnAuthenticated(bool succeeded, string errorMessage)
    {
        _authenticating = false;

        Debug.Log("Authenticated: " + succeeded );

        if(succeeded)
        {
            authenticated = true;
            // Username is copied only on success; after a failure it keeps its earlier value.
            Username = ScoreManager.Username;

            Debug.Log("Login successful : " + Username );

            EventManager.instance.dispatchEvent(new GameEvent(GameEvent.SOCIAL_AUTHENTICATED_EVENT));

            // The request is asynchronous and is sent after the authenticated event, so listeners
            // to that event still see the cache from Login, with every entry false.
            if(AutoLoadAchievements)
            {
                LoadAchievments();
            }

            // A popup requested while signed out opens now. DoCallbackAction calls it with default
            // arguments, so a leaderboard request opens the first board of group 0.
            if(CallbackAction != LoginCallbackAction.None)
            {
                DoCallbackAction();
            }
        }
        else
        {
            CallbackAction = LoginCallbackAction.None;
            authenticated = false;
            Debug.Log("Failed to authenticate : " + errorMessage );
            EventManager.instance.dispatchEvent(new GameEvent(GameEvent.SOCIAL_FAILED_AUTHENTICATION_EVENT));
        }
    }

    private void DoCallbackAction()
    {
        switch(CallbackAction)
        {
            case LoginCallbackAction.OpenAchievements:
                ShowNativeAchievmentPopup();
                break;

            case LoginCallbackAction.OpenLeaderboards:
                ShowNativeLeaderBoardPopup();
                break;
        }

        // Cleared after the popup call so the next signed-out popup request can queue its own
        // action.
        CallbackAction = LoginCallbackAction.None;
    }

    /// <summary>
    /// Scores are dropped silently while signed out or for an empty Id; unlike the popups, this
    /// never starts a sign-in. A null Id throws on Length.
    /// </summary>
    public virtual void UpdateLeaderboard(string leaderboardId, int score)
    {
        if(authenticated)
        {
            if(leaderboardId.Length > 0)
            {
                ScoreManager.ReportScore( leaderboardId, score, new ReportScoreCallbackMethod(OnUpdateLeaderboard) );
            }
        }
    }

    /// <summary>
    /// Same as the int overload but sends a TimeSpan, for time-based boards.
    /// </summary>
    public virtual void UpdateLeaderboard(string leaderboardId, System.TimeSpan score)
    {
        if(authenticated)
        {
            if(leaderboardId.Length > 0)
            {
                ScoreManager.ReportScore( leaderboardId, score, new ReportScoreCallbackMethod(OnUpdateLeaderboard) );
            }
        }
    }

    public virtual void OnUpdateLeaderboard(bool succeeded, string errorMessage)
    {
        if(succeeded)
        {
            Debug.Log("Leaderboard score updated");
        }
        else
        {
            Debug.Log(errorMessage);
        }
    }

    /// <summary>
    /// With no Id given, the first board of the chosen group is shown; a group with no boards shows
    /// nothing, and a groupIndex outside Leaderboards throws. While signed out, it queues
    /// OpenLeaderboards and logs in only when no action is queued yet, so a second request during
    /// sign-in is ignored rather than replacing the first.
    /// </summary>
    public virtual void ShowNativeLeaderBoardPopup(int groupIndex = 0, string leaderboardId = "")
    {
        if(authenticated)
        {
            if(leaderboardId.Length == 0)
            {
                if(Leaderboards[groupIndex].Leaderboards.Length > 0)
                {
                    leaderboardId = Leaderboards[groupIndex].Leaderboards[0].Id;
                }
            }
            
            if(leaderboardId.Length > 0)
            {
                ScoreManager.ShowNativeScoresPage(leaderboardId, new ShowNativeViewDoneCallbackMethod(OnShowNativeLeaderBoardPopup));
            }
        }
        else
        {
            if(AutoLoginOnOpenPopups)
            {
                if(CallbackAction == LoginCallbackAction.None)
                {
                    CallbackAction = LoginCallbackAction.OpenLeaderboards;
                    Login();
                }
            }
        }	
    }

    public virtual void OnShowNativeLeaderBoardPopup(bool succeeded, string errorMessage)
    {
        if(!succeeded)
        {
            Debug.Log(errorMessage);
        }
    }

    /// <summary>
    /// Asks the service for the player's achievement state; skipped while signed out or while an
    /// earlier request is still outstanding.
    /// </summary>
    public virtual void LoadAchievments()
    {
        if(authenticated)
        {
            if(!_loadingAchievements)
            {
                _loadingAchievements = true;

                ScoreManager.RequestAchievements( new RequestAchievementsCallbackMethod( OnLoadAchievements ) );
            }
        }
    }

    public virtual void OnLoadAchievements (Achievement[] loadedAchievements, bool succeeded, string errorMessage )
    {
        if(succeeded)
        {
            Debug.Log("Got " + loadedAchievements.Length + " Achievements");

            // Each returned achievement is matched, ignoring case, to the first local entry with
            // the same Id; returned ones with no local match are ignored.
            foreach ( Achievement loadedAchievement in loadedAchievements )
            {
                Debug.Log(string.Format("Achievement {0} PercentCompleted {1}", loadedAchievement.ID, loadedAchievement.PercentComplete));

                float progress = 0;
                for(int i = 0; i < Achievements.Length; i++)
                {
                    if(loadedAchievement.ID.ToLower() == Achievements[i].Id.ToLower())
                    {
                        // Completed only when the ratio is exactly 1: a PercentComplete of 10 with
                        // CompletedCount 10 gives 1 and marks it done, while 5 gives 0.5 and
                        // clears it.
                        progress = loadedAchievement.PercentComplete / (float)Achievements[i].CompletedCount;
                        Achievements[i].Completed = (progress == 1) ? true : false;

                        if(_cacheAchievements.ContainsKey(Achievements[i].Id))
                        {
                            _cacheAchievements[Achievements[i].Id] = Achievements[i].Completed;
                        }
                        break;
                    }
                }
            }

            // Sent only on success, after all matches have been applied.
            EventManager.instance.dispatchEvent(new GameEvent(GameEvent.ACHIEVEMENTS_LOADED_EVENT));
        }
        else
        {
            Debug.LogError("Request Achievements Error : " + errorMessage);
        }

        _loadingAchievements = false;
    }

    /// <summary>
    /// progress is in the same units as the entry's CompletedCount: progress 3 with CompletedCount
    /// 4 reports 0.75 and leaves Completed false, and only progress equal to CompletedCount gives
    /// 1. Nothing happens while signed out or for a null achievement.
    /// </summary>
    public virtual void UpdateAchievementProgress(LocalAchievement achievement, int progress)
    {
        if(authenticated)
        {
            if(achievement != null)
            {
                float progressValue = 0;
                // The entry is looked up in Achievements ignoring case; if none matches,
                // progressValue stays 0 and that 0 is still reported under the given Id.
                for(int i = 0; i < Achievements.Length; i++)
                {
                    if(achievement.Id.ToLower() == Achievements[i].Id.ToLower())
                    {
                        progressValue = (float)progress / (float)Achievements[i].CompletedCount;

                        Debug.Log("Achievement progress : "+achievement.Id+" : "+progressValue+"%");

                        Achievements[i].Completed = (progressValue == 1) ? true : false;

                        if(_cacheAchievements.ContainsKey(Achievements[i].Id))
                        {
                            _cacheAchievements[Achievements[i].Id] = Achievements[i].Completed;
                        }
                        break;
                    }
                }
                
                if(authenticated)
                {
                    Debug.Log("Reporting Achievement progress : "+achievement.Id+" : "+progressValue+"%");

                    ScoreManager.ReportAchievement( achievement.Id,  progressValue, new ReportAchievementCallbackMethod(OnUpdateAchievementProgress) );
                }

                // Dispatched right after the report is sent, before its result arrives.
                EventManager.instance.dispatchEvent(new GameEvent(GameEvent.ACHIEVEMENTS_PROGRESS_EVENT));
            }
        }
    }

    public virtual void OnUpdateAchievementProgress(bool success, string errorMessage)
    {
        if(success)
        {
            Debug.Log("Achievement progress updated");
        }
        else
        {
            Debug.Log("Failed to update achievement progress : "+errorMessage);
        }
    }

    /// <summary>
    /// Returns false while signed out or for an empty Id. The cache lookup is case-sensitive; an Id
    /// that misses it falls back to the case-insensitive search in GetAchievementBasedOnID.
    /// </summary>
    public virtual bool CheckAchievementProgress(string achievementId)
    {
        bool progress = false;
        if(authenticated)
        {
            if(achievementId.Length > 0)
            {
                if(_cacheAchievements.ContainsKey(achievementId))
                {
                    progress = (bool)_cacheAchievements[achievementId];
                }
                else
                {
                    LocalAchievement achievement = GetAchievementBasedOnID(achievementId);
                    if(achievement != null)
                    {
                        progress = achievement.Completed;
                    }
                }
            }
        }
        
        return progress;
    }

    public virtual void ResetAllAchievements()
    {
        if(authenticated)
        {
            ScoreManager.ResetUserAchievementsProgress(new ResetUserAchievementsCallbackMethod(OnResetAllAchievements));
        }
    }

    /// <summary>
    /// On success, clears every local Completed flag and cache entry; the indexer adds a key that
    /// is missing. A failure leaves local state unchanged.
    /// </summary>
    public virtual void OnResetAllAchievements(bool success, string errorMessage)
    {
        if(success)
        {
            Debug.Log("All achievements reset!");
            for(int i = 0; i < Achievements.Length; i++)
            {
                Achievements[i].Completed = false;
                _cacheAchievements[Achievements[i].Id] = false;
            }
        }
        else
        {
            Debug.Log("Failed to reset all achievements");        
        }
    }

    /// <summary>
    /// Queues sign-in the same way ShowNativeLeaderBoardPopup does, with OpenAchievements as the
    /// pending action.
    /// </summary>
    public virtual void ShowNativeAchievmentPopup()
    {
        if(authenticated)
        {
            ScoreManager.ShowNativeAchievementsPage(new ShowNativeViewDoneCallbackMethod(OnShowNativeAchievmentPopup));
        }
        else
        {
            if(AutoLoginOnOpenPopups)
            {
                if(CallbackAction == LoginCallbackAction.None)
                {
                    CallbackAction = LoginCallbackAction.OpenAchievements;
                    Login();
                }
            }
        }
    }

    public virtual void OnShowNativeAchievmentPopup(bool succeeded, string errorMessage)
    {
        if(!succeeded)
        {
            Debug.Log(errorMessage);
        }
    }

    /// <summary>
    /// Returns the first entry whose Id matches ignoring case, or null while signed out, for an
    /// empty Id, or when nothing matches.
    /// </summary>
    public virtual LocalAchievement GetAchievementBasedOnID(string achievementId)
    {
        LocalAchievement localAchievement = null;
        if(authenticated)
        {
            if(achievementId.Length > 0)
            {
                for(int i = 0; i < Achievements.Length; i++)
                {
                    if(achievementId.ToLower() == Achievements[i].Id.ToLower())
                    {
                        localAchievement = Achievements[i];
                        break;
                    }
                }
            }
        }
        
        return localAchievement;
    }
}
