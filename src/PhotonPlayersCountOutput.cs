/*
 * Shows Photon's total player count and rewrites it every frame.
 */
using UnityEngine;

public class PhotonPlayersCountOutput : MonoBehaviour
{
    public TMPro.TextMeshProUGUI all;

    private void Update()
    {
        all.text = PhotonNetwork.countOfPlayers.ToString();
    }
}
