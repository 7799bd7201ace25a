/*
 * Connects the game to Photon and the backend at startup and during matchmaking. loadUserAvatar
 * runs login-time setup: it requests locations and pomogator counts, waits for a game-services
 * user or a failed fake-player login, then fetches unlocked locations, sends the nickname, sets up
 * task cards and raises PlayerAvatarLoaded. Each backend request retries itself through
 * APIManager.Retry with a growing attempt count. The Photon callbacks join the lobby and a
 * two-player room named after the user. They also spawn the networked player, send this player's
 * avatar to others and report player counts to the backend on connect, join and leave.
 */
using UnityEngine;
using UnityEngine.Events;
using System.Collections;
using System.Collections.Generic;
using System;
using TMPro;
using EasyMobile;
using UnityEngine.SocialPlatforms;
using Assets.Scripts.Photon.Structs;
using UnityEngine.Networking;

public class PhotonManager : PhotonSingleton<PhotonManager>
{
    public StartScreenView startScreenView;

    public int lastAvatar;

    public GameObject testPlayerPrefab;
    public GameObject testPlayerRotationTarget;

    public Transform photonPlayersContainer;

    public PlayerInfo playerInfo;

    public Texture2D enemyAvatar;
    public Texture2D testAvatar;
    public Texture2D jerryAvatar;
    public Texture2D jerryApply;

    public string googleUserNickName;
    public bool googleUserNickNameReceived;

    /// <summary>
    /// Each event starts with an empty delegate, so it can be raised without a null check.
    /// </summary>
    public event UnityAction PlayerAvatarLoaded = delegate {};
    public event UnityAction<int> EnemyAvatarLoaded = delegate (int a) { };

    public event UnityAction StartLoadingLeaderboards = delegate { };

    public GameResultView gameResultView;

    public NoInternetView noInternetView;

    public Animator photonWaitingView;

    /// <summary>
    /// Passed to ConnectUsingSettings. MaxPlayersPerRoom is only returned by GetPlayersPerRoom;
    /// JoinOrCreateRoom sets 2 itself.
    /// </summary>
    public string gameVersion = "0.5";
    public byte MaxPlayersPerRoom = 2;

    static TypedLobby customLobby;

    public bool userLocationsReceived;

    private void GameServices_UserLoginFailed()
    {
    }

    private void LoginFailedAlert_OnComplete(int buttonIdx)
    {
        Application.Quit();
    }

    public string lastEnemyName;

    protected PhotonManager() { }

    private void Awake()
    {
        GameServices.UserLoginSucceeded += GameServices_UserLoginSucceeded;
        GameServices.UserLoginFailed += GameServices_UserLoginFailed;
    }

    /// <summary>
    /// Created on the first call and shared through the static field after that.
    /// </summary>
    public static TypedLobby CustomLobby()
    {
        if (customLobby == null)
        {
            customLobby = new TypedLobby();
            customLobby.Name = "custom";
            customLobby.Type = LobbyType.Default;
        }
        return customLobby;
    }

    private void GameServices_UserLoginSucceeded()
    {


    }

    void Start()
    {
    }

    public byte GetPlayersPerRoom()
    {
        return MaxPlayersPerRoom;
    }

    /// <summary>
    /// Only button index 0 applies jerryAvatar and raises PlayerAvatarLoaded.
    /// </summary>
    private void JerryAlert_OnComplete(int buttonIdx)
    {
        if (buttonIdx == 0)
        {
            jerryApply = jerryAvatar;
            PlayerAvatarLoaded();
        }
    }

    public void RaiseLocalUserScoreLoaded(string leaderboardName, IScore score)
    {
        OnLocalUserScoreLoaded(leaderboardName, score);
    }

    void Update()
    {

    }

    [PunRPC]
    void ReceiveEnemyAvatar(int avatar)
    {
        EnemyAvatarLoaded(avatar);
    }

    public Coroutine loadUserAvatarCoroutine;

    /// <summary>
    /// A running setup coroutine is stopped before a new one starts, so only one runs at a time.
    /// </summary>
    public void LoadUserAvatar()
    {
        if(loadUserAvatarCoroutine != null)
        {
            StopCoroutine(loadUserAvatarCoroutine);
            loadUserAvatarCoroutine = null;
        }

        loadUserAvatarCoroutine = StartCoroutine(loadUserAvatar());
    }

    public void GetLocations(int attempt = 0)
    {
        LocationsManager.Instance.GetLocations((response) =>
        {
            // A null, missing or empty list counts as a failure and is retried. On success the
            // list is stored and pushed to UI items.
            if (response == null || response.locations == null || response.locations.Length == 0)
            {
                APIManager.Instance.Retry(this, attempt, () => GetLocations(attempt + 1));
            }
            else
            {
                LocationsManager.Instance.Locations = response.locations;
                LocationsManager.Instance.RaiseSendDataToUIItems(response);
            }
        });
    }

    public void GetPomogators(int attempt = 0)
    {
        APIManager.Instance.GetUserInfo(APIManager.Instance.GetUserId(), (response) =>
        {
            if (response == null || response.userInfo == null)
            {
                APIManager.Instance.Retry(this, attempt, () => GetPomogators(attempt + 1));
                return;
            }
            else
            {
                // Copies p1 and p2 from the user info into CatchManager's zoom and indicator start
                // counts.
                PhotonSingleton<CatchManager>.Instance.zoomStartCount = response.userInfo.p1;
                PhotonSingleton<CatchManager>.Instance.indicatorsStartCount = response.userInfo.p2;
            }
        });
    }

    public void GetUserLocations(int attempt = 0)
    {
        LocationsManager.Instance.GetUserLocations((response) =>
        {
            if (response == null)
            {
                APIManager.Instance.Retry(this, attempt, () => GetUserLocations(attempt + 1));
                return;
            }

            // Any non-null response replaces the unlock flags, including the default built for an
            // empty body.
            LocationsManager.Instance.LocationsUnlocked = response;
        });
    }

    public IEnumerator loadUserAvatar()
    {
        GetLocations();
        GetPomogators();

        // GetLocations and GetPomogators start before this wait. The wait ends when a
        // game-services local user exists or the fake player reports a failed login.
        while (GameServices.LocalUser == null && !FakePlayer.Instance.userLoginFailed)
        {
            yield return null;
        }

        GetUserLocations();

        // Sends the game-services user's id and name if there is one, otherwise the fake player's.
        if (GameServices.LocalUser != null)
        {
            APIManager.Instance.UpdateNickName(GameServices.LocalUser.id, GameServices.LocalUser.userName);
        }
        else
        {
            FakePlayer.FakePlayerInfo fakePlayerInfo = FakePlayer.Instance.GetFakePlayerInfo();

            APIManager.Instance.UpdateNickName(fakePlayerInfo.userId, fakePlayerInfo.userName);
        }

        GetPomogators();

        UserTasksManager.Instance.SetupCards();

        // Waits one frame before raising PlayerAvatarLoaded.
        yield return null;

        PlayerAvatarLoaded();
    }

    public void ConnectToMasterServer()
    {
        UnityEngine.Debug.Log("Photon: подключение к мастер-серверу...");
        // Returns early when already connected, so repeated calls do not reconnect.
        if (PhotonNetwork.connected == true)
        {
            UnityEngine.Debug.Log("Photon: уже подключен");
            return;
        }
        PhotonNetwork.ConnectUsingSettings(gameVersion); 
    }

    public void JoinOrCreateRoom()
    {
        RoomOptions roomOptions = new RoomOptions();
        roomOptions.MaxPlayers = 2;
        // The room is named after the user's name from APIManager and holds two players in the
        // default lobby.
        PhotonNetwork.JoinOrCreateRoom(APIManager.Instance.GetUserName(), roomOptions, TypedLobby.Default);
    }

    public void ShowLeaderboard()
    {
        if(GameServices.IsInitialized())
        {
            GameServices.ShowLeaderboardUI();
        }
    }


    public event UnityAction<string, IScore> OnLocalUserScoreLoaded = delegate (string a, IScore b) { };

    public override void OnConnectedToMaster()
    {
        UnityEngine.Debug.Log("Photon: подключен к мастер-серверу");
        // Joins the default lobby, not CustomLobby, then reports player counts to the backend.
        PhotonNetwork.JoinLobby(TypedLobby.Default);

        APIManager.Instance.UpdateInfo(PhotonNetwork.countOfPlayers, PhotonNetwork.countOfPlayersInRooms);
    }
    public override void OnConnectedToPhoton()
    {
        UnityEngine.Debug.Log("Photon: подключен к Photon");
    }

    public override void OnJoinedRoom()
    {
        UnityEngine.Debug.Log("Photon: зашел в комнату");
        // Spawns the networked player by prefab name. It is offset along z by the player-list
        // length plus 10; for example, one player listed gives 11 and two give 12.
        PhotonNetwork.Instantiate(testPlayerPrefab.name, 
            photonPlayersContainer.position + new Vector3(0, 0, PhotonNetwork.playerList.Length + 10),
            photonPlayersContainer.rotation, 
            0);

        APIManager.Instance.UpdateInfo(PhotonNetwork.countOfPlayers, PhotonNetwork.countOfPlayersInRooms);

        // OthersBuffered keeps the call buffered, so a player who joins later also gets this
        // avatar.
        photonView.RPC("ReceiveEnemyAvatar", PhotonTargets.OthersBuffered, lastAvatar);
    }

    public void OnApplicationPause(bool pause)
    {
    }

    [PunRPC]
    public void RPC_UserDisconnected()
    {
        // Lets another client trigger the same handling as a Photon disconnect. The null argument
        // is not read by that handler.
        OnPhotonPlayerDisconnected(null);
    }

    public void OnApplicationQuit()
    {
    }

    public override void OnPhotonPlayerDisconnected(PhotonPlayer otherPlayer)
    {
        // While the result view is shown or its animation is playing, the disconnect is ignored
        // and the room is not left.
        if (gameResultView.IsPresented || gameResultView.m_Animation.isPlaying)
            return;

        if (PhotonNetwork.room != null)
        {
            PhotonNetwork.LeaveRoom();
        }
    }

    private void PlayerDisconnectedManuallyAlert_OnComplete(int buttonIdx)
    {
    }

    public override void OnJoinedLobby()
    {
        UnityEngine.Debug.Log("Photon: вошел в лобби. Комнат: " + PhotonNetwork.countOfRooms);
    }
    public override void OnDisconnectedFromPhoton()
    {
        Debug.Log("OnDisconnectedFromPhoton");
    }

    public override void OnConnectionFail(DisconnectCause cause)
    {
        Debug.Log("OnConnectionFail");
    }

    public override void OnPhotonCreateRoomFailed(object[] codeAndMsg)
    {
        Debug.Log("OnPhotonCreateRoomFailed");
    }
    public override void OnPhotonJoinRoomFailed(object[] codeAndMsg)
    {
        Debug.Log("OnPhotonJoinRoomFailed");
    }

    public override void OnLeftRoom()
    {
        APIManager.Instance.UpdateInfo(PhotonNetwork.countOfPlayers, PhotonNetwork.countOfPlayersInRooms);
    }

    public override void OnPhotonRandomJoinFailed(object[] codeAndMsg)
    {

    }
}
