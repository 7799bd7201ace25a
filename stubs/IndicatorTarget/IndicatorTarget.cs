// Stand-in for the off-screen-indicator asset's IndicatorTarget: marks an object that the indicator
// overlay points at when it is off screen. CustomIndicatorPanel is the panel used instead of the
// default one. No overlay is drawn here.
using UnityEngine;

public class IndicatorTarget : MonoBehaviour
{
    public GameObject CustomIndicatorPanel;
}
