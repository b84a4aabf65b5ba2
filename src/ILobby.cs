/*
 * Contracts for finding and managing lobbies: a query built from chained key-value filters yields
 * a task for a list of lobbies, and each lobby exposes owner, members, shared and per-member data,
 * chat and visibility settings.
 */
using UnityEngine;
using System.Collections.Generic;

public interface ILobbyQuery
{
    /// <summary>
    /// Returns the query so filters can be chained before RequestAsync.
    /// </summary>
    ILobbyQuery WithKeyValue(string key, string value);
    IAsyncTask<List<ILobby>> RequestAsync();
}

public interface ILobby
{
    bool IsOwnedBy(ulong id);

    string Id { get; }

    IFriend Owner { get; }

    void Leave();

    string GetData(string key);

    bool SetData(string key, string value);

    bool DeleteData(string key);

    bool SendChatString(string chat);

    int MemberCount { get; }

    int MaxMembers { get; set; }

    /// <summary>
    /// Reads name a member, but SetMemberData takes no member argument.
    /// </summary>
    string GetMemberData(IFriend friend, string key);
    void SetMemberData(string key, string value);

    IAsyncTask<bool> Join();

    IEnumerable<IFriend> Members { get; }

    bool SetJoinable(bool joinable);

    void SetPublic();

    void SetPrivate();
}
