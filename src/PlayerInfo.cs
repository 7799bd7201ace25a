using System;

namespace Assets.Scripts.Photon.Structs
{
    /// <summary>
    /// PhotonManager's serialized room-player record. Nothing reads its members, so it has none.
    /// </summary>
    [Serializable]
    public struct PlayerInfo
    {
    }
}
