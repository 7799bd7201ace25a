using UnityEngine;

/// <summary>
/// Timed in-match sound cues. CatchView resets timer when a round starts and ends and adds the
/// frame time while the round is shown; the cues themselves are silent here.
/// </summary>
public class DcpSoundsManager : MonoBehaviour
{
    public float timer;
}
