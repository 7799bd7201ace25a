/*
 * Reports whether every listed tutorial is finished; an empty array counts as all completed.
 */
using UnityEngine;

public class Tutorials : Singleton<Tutorials>
{
    public TutorialCanvas[] tutorials;

    protected Tutorials() { }
    public bool IsAllCompleted()
    {
        foreach (var tut in tutorials)
        {
            if(tut.isFinished() == false) { return false; }
        }
        return true;
    }
}
