/// <summary>
/// Holds no state and does nothing; the constructor is empty.
/// </summary>
public class EmptyClass
{
    public EmptyClass()
    {

    }
}
