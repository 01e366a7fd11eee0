/// <summary>
/// Marks an object with no behaviour of its own.
/// </summary>
public interface IEmpty
{
}
