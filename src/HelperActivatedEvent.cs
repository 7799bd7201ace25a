/*
 * A parameterless UnityEvent subclass, marked Serializable so Unity can serialize it as a field.
 */
using System;
using UnityEngine.Events;

[Serializable]
public class HelperActivatedEvent : UnityEvent
{
}
