/*
 * Holds a friend's id, online flag and room, and derives a presence state from them.
 */
using UnityEngine;

public class FriendInfo
{
    [System.Obsolete("Use UserId.")]
    public string Name { get { return this.UserId; } }

    public string UserId { get; protected internal set; }
    public bool IsOnline { get; protected internal set; }
    public string Room { get; protected internal set; }
    /// <summary>
    /// An online friend with a null or empty room is not in a room, and ToString shows them as on
    /// master.
    /// </summary>
    public bool IsInRoom { get { return this.IsOnline && !string.IsNullOrEmpty(this.Room); } }

    public override string ToString()
    {
        return string.Format("{0}\t is: {1}", this.UserId, !this.IsOnline ? "offline" : this.IsInRoom ? "playing" : "on master");
    }
}
