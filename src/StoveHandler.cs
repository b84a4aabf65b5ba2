/*
 * Starts the Stove PC SDK on one persistent object. Awake keeps only the first instance, registers
 * it and its StoveMatchmakingHandler with SDK, loads the JSON config and initializes. A successful
 * Initialize starts a coroutine that pumps StovePC.RunCallback. The callbacks then chain:
 * initialization requests the user, OnUser requests ownership, and OnOwnership checks the
 * purchase. A failure at any of these steps quits the application. Stat updates go to
 * StovePC.SetStat under an upper-cased name.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;

using UnityEngine;
using UnityEngine.UI;
using Stove.PCSDK.NET;

public class StoveHandler : MonoBehaviour, ISDK
{
	#region Json
	/// <summary>
	/// Public fields are serialized by Unity, so values set in the inspector remain in use when
	/// LoadConfig finds no file.
	/// </summary>
	public string Env;
    public string AppKey;
    public string AppSecret;
    public string GameId;
    public StovePCLogLevel LogLevel;
    public string LogPath;

    /// <summary>
    /// Builds a new StovePCConfig from the fields on every read, so it always reflects the latest
    /// LoadConfig.
    /// </summary>
    private StovePCConfig Config
    {
        get { return new StovePCConfig() { Env = this.Env, AppKey = this.AppKey, AppSecret = this.AppSecret, GameId = this.GameId, LogLevel = this.LogLevel, LogPath = this.LogPath }; }
    }
    
	public void LoadConfig()
	{
		string fullPath = Application.streamingAssetsPath + "/Text/StovePCConfig.Unity.txt";
		if (File.Exists(fullPath))
		{
			string jsonString = File.ReadAllText(fullPath);
			// This local Config hides the property; JsonUtility maps JSON keys onto StovePCConfig
			// field names.
			StovePCConfig Config = JsonUtility.FromJson<StovePCConfig>(jsonString);
			Env = Config.Env;
			AppKey = Config.AppKey;
			AppSecret = Config.AppSecret;
			GameId = Config.GameId;
			LogLevel = Config.LogLevel;
			LogPath = Config.LogPath;
			WriteLog(string.Format("Config loaded : {0}", fullPath));
		}
		else
		{
			// A missing file is only logged; Initialize still runs with the current field values.
			string errMessage = string.Format("File not found : {0}", fullPath);
			WriteLog(errMessage);
		}
	}
	#endregion

	#region 초기화 + 메서드
	private StovePCCallback callback;
    private Coroutine runcallbackCoroutine;

    /// <summary>
    /// Calls StovePC.RunCallback on the main thread every intervalSeconds, and reuses one
    /// WaitForSeconds so each pass allocates nothing new; the loop ends only when the coroutine is
    /// stopped.
    /// </summary>
    private IEnumerator RunCallback(float intervalSeconds)
    {
        WaitForSeconds wfs = new WaitForSeconds(intervalSeconds);
        while (true)
        {
            StovePC.RunCallback();

            yield return wfs;
        }
    }

	private void Awake()
    {
		// The first instance persists across scenes, and later copies destroy themselves; a copy's
		// OnDestroy then sees SDK.Instance != this and leaves the SDK running.
		if (SDK.Instance == null)
		{
			DontDestroyOnLoad(transform.gameObject);
			SDK.Instance = this;
			SDK.Matchmaking = GetComponent<StoveMatchmakingHandler>();

            // LoadConfig must run before Initialize because the Config property reads the fields
            // it fills.
            LoadConfig();
			Initialize();
		}
        else
        {
			Destroy(gameObject);
		}
    }

    private void OnDestroy()
    {
        // Only the registered instance stops the callback pump and uninitializes the SDK.
        if (SDK.Instance == this)
        {
            if (runcallbackCoroutine != null)
            {
                StopCoroutine(runcallbackCoroutine);
                runcallbackCoroutine = null;
            }

            StovePC.Uninitialize();
        }
    }

    #endregion
    public void Initialize()
    {
        // The callback set is kept in a field, so its delegates stay referenced for the life of
        // this component.
        callback = new StovePCCallback()
        {
            OnError = OnError,

            OnInitializationComplete = OnInitializationComplete,

            OnToken = OnToken,
            OnUser = OnUser,

            OnOwnership = OnOwnership,

            OnStat = OnStat,
            OnSetStat = OnSetStat,

            OnAchievement = OnAchievement,
            OnAllAchievement = OnAllAchievement
        };

        StovePCResult result = StovePC.Initialize(Config, callback);
        if (result == StovePCResult.Success)
        {
            // The callback pump starts only after a successful Initialize and runs every 0.5
            // seconds.
            runcallbackCoroutine = StartCoroutine(RunCallback(0.5f));
        }
        else
        {
            Application.Quit();
        }

        // The result is logged on both paths, because Application.Quit does not stop the current
        // method.
        WriteLog("Initialize", result);
    }

    private void OnInitializationComplete()
    {
        WriteLog("PC SDK initialization success");

        // GetUser only requests the user; the data arrives later in OnUser.
        StovePCResult result = StovePC.GetUser();
        if (result != StovePCResult.Success)
        {
            WriteLog("GetUser", result);
            Application.Quit();
        }
    }
    /// <summary>
    /// Set in OnUser and compared in OnOwnership; it stays 0 until OnUser has run.
    /// </summary>
    private ulong memberNo;

    private void ToggleRunCallback(bool isOn)
    {
        GameObject.Find("ToggleRunCallback").GetComponent<Toggle>().isOn = isOn;
    }

    private void OnError(StovePCError error)
    {
        StringBuilder sb = new StringBuilder();
        sb.AppendLine("OnError");
        sb.AppendFormat(" - error.FunctionType : {0}{1}", error.FunctionType.ToString(), Environment.NewLine);
        sb.AppendFormat(" - error.Result : {0}{1}", error.Result.ToString(), Environment.NewLine);
        sb.AppendFormat(" - error.Message : {0}{1}", error.Message, Environment.NewLine);
        sb.AppendFormat(" - error.ExternalError : {0}", error.ExternalError.ToString());

        WriteLog(sb.ToString());

        // Only failures of Initialize, GetUser or GetOwnership quit the application; errors from
        // stats or achievements are only logged.
        if (error.FunctionType == StovePCFunctionType.Initialize
            || error.FunctionType == StovePCFunctionType.GetUser
            || error.FunctionType == StovePCFunctionType.GetOwnership)
        {
            Application.Quit();
        }
    }

    private void OnUser(StovePCUser user)
    {
        StringBuilder sb = new StringBuilder();
        sb.AppendLine("OnUser");
        sb.AppendFormat(" - user.MemberNo : {0}{1}", user.MemberNo.ToString(), Environment.NewLine);
        sb.AppendFormat(" - user.Nickname : {0}{1}", user.Nickname, Environment.NewLine);
        sb.AppendFormat(" - user.GameUserId : {0}", user.GameUserId);
        // memberNo is stored before GetOwnership is requested, so OnOwnership can compare against
        // it.
        memberNo = user.MemberNo;

        // Requires a StoveMatchmakingHandler on the same GameObject.
        GetComponent<StoveMatchmakingHandler>().InitUser(user.MemberNo, user.Nickname);
        WriteLog(sb.ToString());
        StovePCResult result = StovePC.GetOwnership();
        if (result != StovePCResult.Success)
        {
            WriteLog("GetOwnership", result);
            Application.Quit();
        }
    }

    private void OnSetStat(StovePCStatValue statValue)
    {
        StringBuilder sb = new StringBuilder();
        sb.AppendLine("OnSetStat");
        sb.AppendFormat(" - statValue.CurrentValue : {0}{1}", statValue.CurrentValue.ToString(), Environment.NewLine);
        sb.AppendFormat(" - statValue.Updated : {0}{1}", statValue.Updated.ToString(), Environment.NewLine);
        sb.AppendFormat(" - statValue.ErrorMessage : {0}", statValue.ErrorMessage);

        WriteLog(sb.ToString());
    }

    private void OnStat(StovePCStat stat)
    {
        StringBuilder sb = new StringBuilder();
        sb.AppendLine("OnStat");
        sb.AppendFormat(" - stat.StatFullId.GameId : {0}{1}", stat.StatFullId.GameId, Environment.NewLine);
        sb.AppendFormat(" - stat.StatFullId.StatId : {0}{1}", stat.StatFullId.StatId, Environment.NewLine);
        sb.AppendFormat(" - stat.MemberNo : {0}{1}", stat.MemberNo.ToString(), Environment.NewLine);
        sb.AppendFormat(" - stat.CurrentValue : {0}{1}", stat.CurrentValue.ToString(), Environment.NewLine);
        sb.AppendFormat(" - stat.UpdatedAt : {0}", stat.UpdatedAt.ToString());

        WriteLog(sb.ToString());
    }

    private void OnAllAchievement(StovePCAchievement[] achievements)
    {
        StringBuilder sb = new StringBuilder();
        sb.AppendLine("OnAllAchievement");
        sb.AppendFormat(" - achievements.Length : {0}{1}", achievements.Length, Environment.NewLine);
        for (int i = 0; i < achievements.Length; i++)
        {
            sb.AppendFormat(" - achievements[{0}].AchievementId : {1}{2}", i, achievements[i].AchievementId, Environment.NewLine);
            sb.AppendFormat(" - achievements[{0}].Name : {1}{2}", i, achievements[i].Name, Environment.NewLine);
            sb.AppendFormat(" - achievements[{0}].Description : {1}{2}", i, achievements[i].Description, Environment.NewLine);
            sb.AppendFormat(" - achievements[{0}].DefaultImage : {1}{2}", i, achievements[i].DefaultImage, Environment.NewLine);
            sb.AppendFormat(" - achievements[{0}].AchievedImage : {1}{2}", i, achievements[i].AchievedImage, Environment.NewLine);
            sb.AppendFormat(" - achievements[{0}].Condition.GoalValue : {1}{2}", i, achievements[i].Condition.GoalValue.ToString(), Environment.NewLine);
            sb.AppendFormat(" - achievements[{0}].Condition.ValueOperation : {1}{2}", i, achievements[i].Condition.ValueOperation, Environment.NewLine);
            sb.AppendFormat(" - achievements[{0}].Condition.Type : {1}{2}", i, achievements[i].Condition.Type, Environment.NewLine);
            sb.AppendFormat(" - achievements[{0}].Value : {1}{2}", i, achievements[i].Value.ToString(), Environment.NewLine);
            sb.AppendFormat(" - achievements[{0}].Status : {1}", i, achievements[i].Status);

            // Entries are separated by a newline, but none is added after the last one.
            if (i < achievements.Length - 1)
            {
                sb.AppendFormat(Environment.NewLine);
            }
        }
        Debug.Log(sb.ToString());
    }

    private void OnAchievement(StovePCAchievement achievement)
    {
        StringBuilder sb = new StringBuilder();
        sb.AppendLine("OnAchievement");
        sb.AppendFormat(" - achievement.AchievementId : {0}{1}", achievement.AchievementId, Environment.NewLine);
        sb.AppendFormat(" - achievement.Name : {0}{1}", achievement.Name, Environment.NewLine);
        sb.AppendFormat(" - achievement.Description : {0}{1}", achievement.Description, Environment.NewLine);
        sb.AppendFormat(" - achievement.DefaultImage : {0}{1}", achievement.DefaultImage, Environment.NewLine);
        sb.AppendFormat(" - achievement.AchievedImage : {0}{1}", achievement.AchievedImage, Environment.NewLine);
        sb.AppendFormat(" - achievement.Condition.GoalValue : {0}{1}", achievement.Condition.GoalValue.ToString(), Environment.NewLine);
        sb.AppendFormat(" - achievement.Condition.ValueOperation : {0}{1}", achievement.Condition.ValueOperation, Environment.NewLine);
        sb.AppendFormat(" - achievement.Condition.Type : {0}{1}", achievement.Condition.Type, Environment.NewLine);
        sb.AppendFormat(" - achievement.Value : {0}{1}", achievement.Value.ToString(), Environment.NewLine);
        sb.AppendFormat(" - achievement.Status : {0}", achievement.Status);

        WriteLog(sb.ToString());
    }

    private void OnToken(StovePCToken token)
    {
        StringBuilder sb = new StringBuilder();

        WriteLog(sb.ToString());
    }

    private void OnOwnership(StovePCOwnership[] ownerships)
    {
        bool isPurchased = false;
        foreach (var item in ownerships)
        {
            // Ownership needs one entry where all four conditions hold; for example, an entry
            // matching in everything but GameCode 2 does not count, and an empty array leads to
            // quitting.
            if (item.MemberNo == memberNo && item.OwnershipCode == 1 && item.GameId == GameId && item.GameCode == 3)
            {
                isPurchased = true;
            }
        }

        if (isPurchased == true)
        {
            WriteLog("소유권이 있는 유저입니다.");
        }
        else
        {
            WriteLog("소유권이 없는 유저입니다.");
            Application.Quit();
        }
    }

    /// <summary>
    /// A null or empty name is logged as "Unknown"; for example ("SetStat", a failing result) logs
    /// "SetStat Fail : " followed by the result name.
    /// </summary>
    private void WriteLog(string functionName, StovePCResult result)
    {
		if (string.IsNullOrEmpty(functionName))
		{
			functionName = "Unknown";
		}

		string log = string.Format("{0} Success", functionName);
        if (result != StovePCResult.Success)
        {
            log = string.Format("{0} Fail : {1}", functionName, result.ToString());
        }
        Debug.Log(log + Environment.NewLine);
    }

    private void WriteLog(string log)
    {
        Debug.Log(log + Environment.NewLine);
    }
	#region SDK Get
    #region SetAchievement
	public void DeleteFile(string name)
	{

	}
	public void WriteFile(string name, byte[] contents)
	{

	}
		
	public IEnumerable<string> ListFile()
	{
		return null;
	}

	public byte[] ReadFile(string name)
	{
		return null;
	}

	public void SetAchievement(string name)
	{
	}

	public void AddStatInt(string stat, int added)
	{
        // The stat name is upper-cased with StringExt.ToEnUpper and sent with added as its value;
        // a failure is only logged.
        StovePCResult result = StovePC.SetStat(StringExt.ToEnUpper(stat), added);
        if (result != StovePCResult.Success)
        {
            WriteLog("SetStat", result);
        }
    }

    /// <summary>
    /// Holds the last value sent for each upper-cased stat name during this session, so MaxStatInt
    /// can skip values that would not raise it.
    /// </summary>
    Dictionary<string, int> LastStat= new Dictionary<string, int>();
    public void MaxStatInt(string stat, int value)
	{
        string upperStat = StringExt.ToEnUpper(stat);
        if(LastStat.ContainsKey(upperStat))
        {
            // For example, 5 is sent, then 3 is skipped, then 8 is sent; a value equal to the
            // cached one is also skipped.
            if (LastStat[upperStat] >= value)
                return;
        }
        // The cache is updated before SetStat is called, so a failed send still blocks later
        // values that are equal or lower.
        LastStat[upperStat] = value;
       

        StovePCResult result = StovePC.SetStat(upperStat, value);
        if (result != StovePCResult.Success)
        {
            WriteLog("SetStat", result);
        }
    }
	#endregion

	public DateTime FileTime(string path)
	{
        // Returns DateTime.MinValue for every path.
        return new DateTime();
	}

    #endregion

    public bool CanMultiplay()
    {
        // Delegates to the StoveMatchmakingHandler on the same GameObject.
        return GetComponent<StoveMatchmakingHandler>().CanMultiplay();
    }
}
