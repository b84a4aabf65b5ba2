/*
 * Wraps a Stove matchmaking lobby record and keeps a local copy of its metadata, members,
 * per-member key/value data and owner. Lobby-level data lives in the wrapped record's metaData
 * array, while members live in a separate list fed by OnJoin, UpdateUser and OnLeave, or replaced
 * wholesale by SetOtherData. SetData and SetMemberData call the SDK and then patch the local copy
 * at once, so reads see the new value before any update event arrives. Update swaps the wrapped
 * record for a new one, dropping any locally patched metadata.
 */
using Stove.PCSDK.NET.Matchmaking;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class StoveLobby : ILobby
{
    /// <summary>
    /// Each entry pairs a member with its key/value data; OnJoin and UpdateUser remove any entry
    /// with the same Id before adding, keeping one entry per Id.
    /// </summary>
    private List<(IFriend, List<(string, string)>)> InternalMembers = new List<(IFriend, List<(string, string)>)>();
    private IFriend InternalOwner;
    private StovePCMatchmakingLobby Real;


    public StoveLobby(StovePCMatchmakingLobby stovePCMatchmakingLobby)
    {
        this.Real = stovePCMatchmakingLobby;
    }
    /// <summary>
    /// createAt is zero and currentUsers keeps its default here, so MemberCount relies on the
    /// tracked member list.
    /// </summary>
    public StoveLobby(StovePCMatchmakingJoinLobby joinLobby)
    {
        this.Real = new StovePCMatchmakingLobby()
        {
            lobby = joinLobby.lobby,
            createAt = 0,
            maxUsers = joinLobby.maxUser,
            metaData = joinLobby.lobbyDataArray
        };
    }
    /// <summary>
    /// An empty metaData array gives GetData, UpdateMeta and SetData something to iterate.
    /// </summary>
    public StoveLobby(string id)
    {
        this.Real = new StovePCMatchmakingLobby()
        {
            lobby = id,
            metaData = new StovePCMatchmakingMetadata[0]
        };
    }
    public void OnLeave(StovePCMatchmakingUserLeave user)
    {
        InternalMembers.RemoveAll(x => x.Item1.Id == user.UID);
    }
    public void OnJoin(StovePCMatchmakingUserJoin user)
    {
        Debug.Log($"user {user.UID} joined");
        StoveFriend stoveUser = new StoveFriend(user.UID, user.nickname);

        List<(string, string)> metadata = new List<(string, string)>();

        foreach (var item in user.userDataArray)
        {
            metadata.Add((item.key, item.value));
        }

        // A repeated join for the same Id replaces the earlier entry, which moves to the end of
        // the list.
        InternalMembers.RemoveAll(x => x.Item1.Id == stoveUser.Id);
        InternalMembers.Add((stoveUser, metadata));

        // Only an Admin affiliation sets the owner; other joins leave the current owner unchanged.
        if (user.affiliation == StovePCMatchmakingAffiliation.Admin)
        {
            InternalOwner = stoveUser;
        }
    }
    public void SetOtherData(IFriend owner, List<(IFriend, List<(string, string)>)> members)
    {
        InternalOwner = owner;
        // The caller's list object itself is stored, so later edits here also show up in that
        // list.
        InternalMembers = members;
        this.IsInit = true;
    }
    public void Update(StovePCMatchmakingLobby data)
    {
        this.Real = data;
    }
    /// <summary>
    /// Merges by key: a known key is overwritten in place, an unknown one is appended. Example:
    /// existing [a=1] with list [a=2, b=3] gives [a=2, b=3].
    /// </summary>
    public void UpdateMeta(StovePCMatchmakingMetadata[] list)
    {
        foreach (var m in list)
        {
            var temp = Real.metaData.ToList();

            var idx = temp.FindIndex(x => x.key == m.key);

            if (idx == -1)
                temp.Add(m);
            else
                temp[idx] = m;

            Real.metaData = temp.ToArray();
        }
    }
    public void UpdateUser(StovePCMatchmakingUpdateLobbyUser user)
    {
        // Same replace-by-Id handling as OnJoin, so the member's whole data list is replaced by
        // the incoming one.
        StoveFriend stoveUser = new StoveFriend(user.UID, user.nickname);

        List<(string, string)> metadata = new List<(string, string)>();

        foreach (var item in user.userDataArray)
        {
            metadata.Add((item.key, item.value));
        }

        InternalMembers.RemoveAll(x => x.Item1.Id == stoveUser.Id);
        InternalMembers.Add((stoveUser, metadata));

        if (user.affiliation == StovePCMatchmakingAffiliation.Admin)
        {
            InternalOwner = stoveUser;
        }
    }
    public bool IsInit { get; private set; }
    public string Id => Real.lobby;
    public IFriend Owner => InternalOwner;
    /// <summary>
    /// Takes the larger count, e.g. 2 tracked members and currentUsers 3 gives 3.
    /// </summary>
    public int MemberCount => Mathf.Max(InternalMembers.Count, Real.currentUsers);
    public int MaxMembers { get => Real.maxUsers; set => Real.maxUsers = value; }
    public IEnumerable<IFriend> Members => InternalMembers.AsEnumerable().Select(x => x.Item1);
    public bool DeleteData(string key)
    {
        // Sends an empty value to the SDK; local metaData is not touched, so GetData returns the
        // old value until Update or UpdateMeta.
        Stove.PCSDK.NET.Matchmaking.StoveMatchSDK.SetLobbyData(Real.lobby, key, "");

        return true;
    }

    public string GetData(string key)
    {
        // First matching key wins; a missing key yields an empty string.
        foreach (var item in Real.metaData)
        {
            if (item.key == key)
                return item.value;
        }

        return "";
    }

    public string GetMemberData(IFriend friend, string key)
    {
        foreach (var member in InternalMembers)
        {
            if (member.Item1.Id == friend.Id)
            {
                foreach (var entry in member.Item2)
                {
                    if (entry.Item1 == key)
                    {
                        // Empty values are skipped, so an empty entry reads the same as a missing
                        // key or unknown friend.
                        if (entry.Item2 != "")
                            return entry.Item2;
                    }
                }
            }
        }

        return "";
    }

    public bool IsOwnedBy(ulong id)
    {
        // With no owner, the null comparison is false for any id.
        return (Owner?.Id == id);
    }

    public IAsyncTask<bool> Join()
    {
        // The cast throws if SDK.Matchmaking is not a StoveMatchmakingHandler; a non-null join
        // result maps to true.
        return ((StoveMatchmakingHandler)SDK.Matchmaking).JoinLobbyAsync(Real.lobby).Map(v => v != null);
    }

    public void Leave()
    {
        Debug.Log("try leave");
        Stove.PCSDK.NET.Matchmaking.StoveMatchSDK.LeaveLobby(Real.lobby);
    }

    public bool SendChatString(string chat)
    {
        Stove.PCSDK.NET.Matchmaking.StoveMatchSDK.SendLobbyMsg(Real.lobby, chat, "");
        return true;
    }

    public bool SetData(string key, string value)
    {
        Stove.PCSDK.NET.Matchmaking.StoveMatchSDK.SetLobbyData(Real.lobby, key, value);

        // Same merge-by-key rule as UpdateMeta, so GetData sees the new value immediately.
        var temp = Real.metaData.ToList();

        var idx = temp.FindIndex(x => x.key == key);

        if (idx == -1)
            temp.Add(new StovePCMatchmakingMetadata { key = key, value = value });
        else
            temp[idx] = new StovePCMatchmakingMetadata { key = key, value = value };

        Real.metaData = temp.ToArray();

        return true;
    }

    public bool SetJoinable(bool joinable)
    {
        return true;
    }
    public void SetMemberData(string key, string value)
    {
        Stove.PCSDK.NET.Matchmaking.StoveMatchSDK.SetLobbyUserdata(Real.lobby, key, value);

        // Only the current user's entry is patched; if it is not in the list yet, only the SDK
        // call happens.
        var idx = InternalMembers.FindIndex(x => x.Item1.Id == SDK.Matchmaking.Id);

        if (idx == -1)
            return;

        var temp = InternalMembers[idx].Item2.ToList();

        var idx2 = temp.FindIndex(x => x.Item1 == key);

        if (idx2 == -1)
            temp.Add((key, value));
        else
            temp[idx2] = (key, value);

        // The edited copy is written back as a new tuple at the same index.
        InternalMembers[idx] = (InternalMembers[idx].Item1, temp);
    }

    public void SetPrivate()
    {
        return ;
    }

    public void SetPublic()
    {
        return ;
    }
}
