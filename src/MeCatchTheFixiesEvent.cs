/*
 * A serializable parameterless UnityEvent whose listeners, wired in the inspector, run when it is
 * invoked.
 */
using System;
using UnityEngine.Events;

[Serializable]
public class MeCatchTheFixiesEvent : UnityEvent
{
}
