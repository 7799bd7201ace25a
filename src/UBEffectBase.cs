/*
 * Holds static state shared by all components: a rendering flag and a cache of render textures
 * keyed by string.
 */
using System.Collections.Generic;
using UnityEngine;

public class UBEffectBase : MonoBehaviour {
    private static bool _insiderendering;
    public static bool InsideRendering
    {
        get
        {
            return _insiderendering;
        }
        set
        {
            _insiderendering = value;
        }
    }
    public static Dictionary<string, RenderTexture> AlreadyRendered = new Dictionary<string, RenderTexture>();
}
