/*
 * A parameterless UnityEvent, made serializable so Unity can save the listeners assigned in the
 * inspector.
 */
using System;
using UnityEngine.Events;

[Serializable]
public class EnemyCatchTheFixiesEvent : UnityEvent
{
}
