/*
 * Game-mode picker that starts a connection to the master server as soon as it is shown, then
 * offers single-player or multiplayer. Once presented, it moves the client from the custom lobby
 * back to the default one and leaves any room, checking every frame. Multiplayer goes ahead only
 * after a lobby has been joined.
 */
using UnityEngine;
using UnityEngine.UI;

public class SelectGameView : MonoBehaviour, IView
{
    [SerializeField]
    private string viewID = "SelectGameView";
    [SerializeField]
    private bool isInitialView = true;
    [SerializeField]
    private bool isPresented = false;


    public Animation m_Animation;
    public CatchView m_catchView;
    public Button buttonMultiplayer;
    public Button buttonSinglePlayer;

    public string ViewID { get { return viewID; } }

    public bool IsPresented { get { return isPresented; } }

    public bool IsInitialView { get { return isInitialView; } }

    public void Present()
    {
        if (!isPresented)
        {
            m_Animation.Play("ViewPresent");   
        }
    }

    public void Close()
    {
        if (isPresented)
        {
            m_Animation.Play("ViewClose");
        }
        isPresented = false;
    }

    public void OnPresented()
    {
        isPresented = true;
        // Leaving RoomsListView's custom lobby puts the client back in the default lobby that
        // Random uses.
        if (PhotonNetwork.lobby != null && PhotonNetwork.lobby.Name == PhotonManager.CustomLobby().Name)
        {
            PhotonNetwork.JoinLobby(TypedLobby.Default);
        }
    }

    public void OnPresent()
    {
        gameObject.SetActive(true);
        PhotonSingleton<PhotonManager>.Instance.ConnectToMasterServer();
    }

    public void OnClosed()
    {
        gameObject.SetActive(false);
    }
    private void Update()
    {
        if (IsPresented)
        {
            if(PhotonNetwork.room != null)
            {
                PhotonNetwork.LeaveRoom();
            }
            if (Input.GetKeyDown(KeyCode.Escape))
            {
                Singleton<ViewsManager>.Instance.PresentView("StartScreenView");
            }
        }
    }
    public void Single()
    {
        // The scenario is set before CatchView is presented.
        m_catchView.SetCatchScenario("dimon_room");

        Singleton<ViewsManager>.Instance.PresentView("CatchView");
    }
    public void Multiplayer()
    {
        // Until the connection reaches a lobby, the button does nothing.
        if (PhotonNetwork.insideLobby)
        {
            Singleton<ViewsManager>.Instance.PresentView("RandomOrFriendView");
        }
    }

    public void Init()
    {
    }
}
