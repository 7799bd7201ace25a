/*
 * Synchronizes one networked player object per client. The owning client copies its rotation from
 * the shared target. It writes rotation, catch count, timers, location, total score and user id
 * into the Photon stream. The remote copy reads them in the same order and smooths its rotation
 * toward the received value. It then pushes the enemy's score, timers, location and id into
 * CatchManager and RankManager.
 */
using UnityEngine;
using TMPro;

public class PhotonTestPlayer : Photon.MonoBehaviour, IPunObservable
{
    private Quaternion netRotation;

    int playerScore = 0;

    public int PlayerScore
    {
        get
        {
            return playerScore;
        }
    }

    void Update()
    {
        if (photonView.isMine)
        {
            localPlayerBehaviour();
        }
        else
        {
            netPlayerBehaviour();
        }
    }

    public void localPlayerBehaviour()
    {
        transform.localRotation = PhotonManager.Instance.testPlayerRotationTarget.transform.localRotation;
    }

    public void netPlayerBehaviour()
    {
        // Lerp with Time.deltaTime * 8 closes about 8 times dt of the remaining gap each frame; at
        // 60 fps that is about 13%.
        transform.localRotation = Quaternion.Lerp(transform.localRotation, netRotation, Time.deltaTime * 8f);
        CatchManager.Instance.catchView.enemyScore.text = playerScore.ToString();
        CatchManager.Instance.lastEnemyScore = playerScore;
    }

    #region IPunObservable implementation


    void IPunObservable.OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
    {
        // The read branch must cast in exactly the order and types written here. Adding or
        // reordering a value on one side breaks the other.
        if (stream.isWriting)
        {
            stream.SendNext(transform.localRotation);
            stream.SendNext(CatchManager.Instance.CatchCount);
            stream.SendNext(CatchManager.Instance.GameTimer);
            stream.SendNext(CatchManager.Instance.waitingForGameView.timer);
            stream.SendNext(CatchManager.Instance.currentLocation);
            stream.SendNext(RankManager.Instance.TotalScore);
            stream.SendNext(APIManager.Instance.GetUserId());
        }
        else
        {
            netRotation = (Quaternion)stream.ReceiveNext();
            playerScore = (int)stream.ReceiveNext();
            CatchManager.Instance.netTimer = (float)stream.ReceiveNext();
            CatchManager.Instance.waitingForGameView.netTimer = (float)stream.ReceiveNext();
            CatchManager.Instance.netLocation = (string)stream.ReceiveNext();
            Singleton<RankManager>.Instance.enemyNetTotalScore = (int)stream.ReceiveNext();
            CatchManager.Instance.netEnemyId = (string)stream.ReceiveNext();
            // Every received packet counts as enemy activity.
            EnemyActivityChecking.RaiseEnemyDidAction();
        }
    }
    #endregion
}
