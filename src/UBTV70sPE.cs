/// <summary>
/// 70s TV noise image effect, enabled together with UBNightVisionsPE. Nothing is rendered here, so
/// it adds nothing to UBEffectBase.
/// </summary>
public class UBTV70sPE : UBEffectBase
{
}
