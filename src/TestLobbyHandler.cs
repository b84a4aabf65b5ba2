/*
 * Test helper that joins the first lobby in the matchmaking list and then loads the league lobby.
 * It can also connect to the player's own matchmaking ID.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class TestLobbyHandler : MonoBehaviour
{
    public void Connect()
    {
        IAsyncTask<List<ILobby>> lobbyTask = SDK.Matchmaking.LobbyList.RequestAsync();
        this.StartAsyncTaskRoutine(lobbyTask, v =>
        {
            // A null or empty lobby list ends the attempt without joining.
            if (v == null || v.Count == 0)
                return;
            this.StartAsyncTaskRoutine(SDK.Matchmaking.JoinLobbyAsync(v[0].Id), _ =>
            {
                // The scene loads only after the join task completes.
                SceneManager.LoadScene("LeagueLobbyScene");
            });
        });
    }

    public void TestConnect()
    {
        NetworkHandler.Instance.Connect(SDK.Matchmaking.Id, true);
    }
}
