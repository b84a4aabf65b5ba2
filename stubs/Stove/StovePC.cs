// Stand-in for the STOVE PC SDK (Stove.PCSDK.NET): Initialize signs in a local user, name from the setting
// STOVE_USER_NAME (default the OS user name) and member number from STOVE_USER_ID (default derived from the
// name); results come back through the callbacks on RunCallback. No store is reachable, so the ownership
// answer holds no purchase: an empty list. Only a test may hand in ownership records (StovePC.TestOwnership).
// Stats are kept in the user's stats.json in the shared folder (see LocalPlatformUser).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using LocalPlatform;

namespace Stove.PCSDK.NET
{
    public enum StovePCResult { Success, Fail, NotInitialized }
    public enum StovePCFunctionType { Initialize, GetUser, GetOwnership, SetStat }
    public enum StovePCLogLevel { Error, Warn, Info, Debug }

    public class StovePCConfig
    {
        public string Env, AppKey, AppSecret, GameId;
        public StovePCLogLevel LogLevel;
        public string LogPath;
    }

    public class StovePCError
    {
        public StovePCFunctionType FunctionType;
        public StovePCResult Result;
        public string Message;
        public int ExternalError;
    }

    public class StovePCUser
    {
        public ulong MemberNo;
        public string Nickname, GameUserId;
    }

    public class StovePCToken { }

    public class StovePCOwnership
    {
        public ulong MemberNo;
        public int OwnershipCode, GameCode;
        public string GameId;
    }

    public class StovePCStatFullId { public string GameId, StatId; }

    public class StovePCStat
    {
        public StovePCStatFullId StatFullId;
        public ulong MemberNo;
        public long CurrentValue;
        public ulong UpdatedAt;
    }

    public class StovePCStatValue
    {
        public long CurrentValue;
        public bool Updated;
        public string ErrorMessage;
    }

    public class StovePCAchievementCondition
    {
        public int GoalValue;
        public string ValueOperation, Type;
    }

    public class StovePCAchievement
    {
        public string AchievementId, Name, Description, DefaultImage, AchievedImage, Status;
        public StovePCAchievementCondition Condition;
        public int Value;
    }

    public class StovePCCallback
    {
        public Action<StovePCError> OnError;
        public Action OnInitializationComplete;
        public Action<StovePCToken> OnToken;
        public Action<StovePCUser> OnUser;
        public Action<StovePCOwnership[]> OnOwnership;
        public Action<StovePCStat> OnStat;
        public Action<StovePCStatValue> OnSetStat;
        public Action<StovePCAchievement> OnAchievement;
        public Action<StovePCAchievement[]> OnAllAchievement;
    }

    public static class StovePC
    {
        // Test hook: the ownership records GetOwnership answers with. Null (no purchase) unless a test sets it.
        public static StovePCOwnership[] TestOwnership;

        static StovePCCallback callback;
        static LocalPlatformUser user;
        static readonly ConcurrentQueue<Action> calls = new ConcurrentQueue<Action>();

        internal static LocalPlatformUser SignIn()
        {
            var (name, id) = LocalPlatformUser.Account("STOVE_USER_NAME", "STOVE_USER_ID", 100000000UL);
            return new LocalPlatformUser("stove", id, name);
        }

        /// <summary>
        /// The config is never read: no app key, secret, game id or environment is checked, so any
        /// config signs in. The STOVE SDK, by contrast, needs a valid app key and secret to start.
        /// </summary>
        public static StovePCResult Initialize(StovePCConfig config, StovePCCallback callback)
        {
            if (StovePC.callback != null) return StovePCResult.Fail;
            try { user = SignIn(); }
            catch (FormatException) { return StovePCResult.Fail; }
            StovePC.callback = callback;
            calls.Enqueue(() => callback.OnInitializationComplete?.Invoke());
            return StovePCResult.Success;
        }

        public static void RunCallback()
        {
            while (calls.TryDequeue(out var call)) call();
        }

        static StovePCResult Answer(Action<StovePCCallback> answer)
        {
            var c = callback;
            if (c == null) return StovePCResult.NotInitialized;
            calls.Enqueue(() => answer(c));
            return StovePCResult.Success;
        }

        public static StovePCResult GetUser()
        {
            var u = user;
            return Answer(c => c.OnUser?.Invoke(new StovePCUser { MemberNo = u.Id, Nickname = u.Name, GameUserId = u.Id.ToString() }));
        }

        public static StovePCResult GetOwnership() => Answer(c => c.OnOwnership?.Invoke(TestOwnership ?? new StovePCOwnership[0]));

        public static StovePCResult SetStat(string statId, int statValue)
        {
            var u = user;
            if (u == null) return StovePCResult.NotInitialized;
            var stats = u.ReadJson<Dictionary<string, long>>("stats.json") ?? new Dictionary<string, long>();
            bool updated = !stats.TryGetValue(statId, out var old) || old != statValue;
            stats[statId] = statValue;
            u.WriteJson("stats.json", stats);
            return Answer(c => c.OnSetStat?.Invoke(new StovePCStatValue { CurrentValue = statValue, Updated = updated, ErrorMessage = "" }));
        }

        public static void Uninitialize()
        {
            callback = null;
            user = null;
            calls.Clear();
        }
    }
}
