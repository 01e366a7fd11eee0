/// <summary>
/// Marks an object that gets no outline when aimed at.
/// </summary>
public interface IIgnoreOutline
{
}
