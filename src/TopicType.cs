/// <summary>
/// Knowledge base topics named in code; the name is the topic ID.
/// </summary>
public enum TopicType
{
	Building
}
