/*
 * Every frame, gives all target graphics the connected color while the client is in a Photon lobby
 * or room, and the disconnected color otherwise. Being connected to the master server alone shows
 * as disconnected.
 */
using UnityEngine;

public class PhotonIndicatorManager : MonoBehaviour
{
    public UnityEngine.UI.Graphic[] targets;
    public Color disconnected;
    public Color connected;

    private void Update()
    {
        if(PhotonNetwork.insideLobby || PhotonNetwork.room != null)
        {
            foreach (var item in targets)
            {
                item.color = connected;
            }
        }
        else
        {
            foreach (var item in targets)
            {
                item.color = disconnected;
            }
        }
    }
}
