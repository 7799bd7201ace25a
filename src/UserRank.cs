using System;
using UnityEngine;

namespace Assets.Scripts.Photon.Structs
{
    /// <summary>
    /// One row of the rank table, built from the server's ranks. pointsRange is [x, y).
    /// </summary>
    [Serializable]
    public class UserRank
    {
        public string name;
        public string displayedName;
        public Vector2Int pointsRange;
        public int serialNumber;
        public Color textColor;
        public APIManager.Cfg config;
    }
}
