/// <summary>
/// Night-vision image effect on the night-vision camera, switched by its enabled flag while the
/// glasses helper is on. Nothing is rendered here, so it adds nothing to UBEffectBase.
/// </summary>
public class UBNightVisionsPE : UBEffectBase
{
}
