/*
 * One row of the room list: setting RoomName stores the name and shows it on the label, and Join
 * asks Photon to join the room with that name.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UIRoomListItem_001 : MonoBehaviour
{
    public RawImage avatar;
    public TextMeshProUGUI uiName;

    [SerializeField]
    private string roomName;
    public string RoomName
    {
        get
        {
            return roomName;
        }
        set
        {
            roomName = value;
            if (uiName != null)
            {
                uiName.text = roomName;
            }
        }
    }

    public void Join()
    {
        PhotonNetwork.JoinRoom(roomName);
    }
}
