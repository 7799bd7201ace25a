using UnityEngine;

public class ScrewEventHelper : MonoBehaviour //Используется триггерами последнего анимационного клипа в процессе анимационного побора
{
    public CatchItem catchItem;

    /// <summary>
    /// The animation event calls this method by name, so renaming it silently breaks the event.
    /// </summary>
    public void ScrewAnimationFinished()
    {
        catchItem.transformedProceed = true;
    }
}
