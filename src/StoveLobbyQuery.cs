/*
 * Collects key/value filters and passes them to StoveMatchmakingHandler.RequestLobbyList,
 * returning a StoveAsyncTask that polls with the request id.
 */
using UnityEngine;
using System.Collections.Generic;

public class StoveLobbyQuery : ILobbyQuery
{
    StoveMatchmakingHandler Matchmaking;

    List<(string, string)> Filters = new List<(string, string)>();

    public StoveLobbyQuery(StoveMatchmakingHandler matchmaking)
    {
        Matchmaking = matchmaking;
    }
    
    public IAsyncTask<List<ILobby>> RequestAsync()
    {
        int id = Matchmaking.RequestLobbyList(Filters);
        return new StoveAsyncTask<List<ILobby>>(Matchmaking, id);
    }

    public ILobbyQuery WithKeyValue(string key, string value)
    {
        // Filters accumulate across calls, and duplicate keys are kept.
        Filters.Add((key, value));
        return this;
    }
}
