/*
 * A serializable parameterless UnityEvent; each Invoke runs the listeners set in the inspector.
 */
using System;
using UnityEngine.Events;

[Serializable]
public class GameOverEvent : UnityEvent
{
}
