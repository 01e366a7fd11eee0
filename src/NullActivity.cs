/// <summary>
/// Stands for no activity: the player's current activity compares as NullActivity while there is
/// none.
/// </summary>
public class NullActivity : Activity
{
}
