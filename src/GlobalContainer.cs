using UnityEngine;
using P7.CanvasFlow;
using UnityEngine.Events;
using UnityEngine.UI;

public class GlobalContainer : Singleton<GlobalContainer>
{
    public Storyboard batteriesInfo;
}
