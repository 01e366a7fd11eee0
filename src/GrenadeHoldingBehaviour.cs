/// <summary>
/// Held grenade with default handling: a press of use calls Use.
/// </summary>
public class GrenadeHoldingBehaviour : ItemHoldingBehaviour
{
}
