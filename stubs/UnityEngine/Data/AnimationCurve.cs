// Stand-in for UnityEngine's AnimationCurve: src only declares a field of this type (set in the editor and never
// read by the game), so the curve holds nothing.
using System;

namespace UnityEngine
{
    [Serializable]
    public class AnimationCurve
    {
    }
}
