// Stand-in for the Photon PUN classic client's namespace Photon: Photon.MonoBehaviour (a MonoBehaviour with
// photonView) and Photon.PunBehaviour (the Photon callbacks as empty virtual methods).
namespace Photon
{
    public class MonoBehaviour : UnityEngine.MonoBehaviour
    {
        PhotonView cachedView;

        /// <summary>The PhotonView on the same GameObject.</summary>
        public PhotonView photonView
        {
            get
            {
                if (cachedView == null || cachedView.gameObject != gameObject)
                {
                    cachedView = GetComponent<PhotonView>();
                }
                return cachedView;
            }
        }
    }

    /// <summary>PhotonNetwork delivers these by name to every active MonoBehaviour that has them.</summary>
    public class PunBehaviour : MonoBehaviour
    {
        public virtual void OnConnectedToPhoton() { }
        public virtual void OnConnectedToMaster() { }
        public virtual void OnFailedToConnectToPhoton(DisconnectCause cause) { }
        public virtual void OnConnectionFail(DisconnectCause cause) { }
        public virtual void OnDisconnectedFromPhoton() { }
        public virtual void OnJoinedLobby() { }
        public virtual void OnReceivedRoomListUpdate() { }
        public virtual void OnCreatedRoom() { }
        public virtual void OnJoinedRoom() { }
        public virtual void OnLeftRoom() { }
        public virtual void OnPhotonCreateRoomFailed(object[] codeAndMsg) { }
        public virtual void OnPhotonJoinRoomFailed(object[] codeAndMsg) { }
        public virtual void OnPhotonRandomJoinFailed(object[] codeAndMsg) { }
        public virtual void OnPhotonPlayerConnected(PhotonPlayer newPlayer) { }
        public virtual void OnPhotonPlayerDisconnected(PhotonPlayer otherPlayer) { }
        public virtual void OnMasterClientSwitched(PhotonPlayer newMasterClient) { }
    }
}
