/// <summary>
/// Marks something that can take damage.
/// </summary>
public interface IDamageable
{
}
