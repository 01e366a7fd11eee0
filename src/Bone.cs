/// <summary>
/// The bones of one skinned mesh as paths relative to the model root, in the mesh's bone order.
/// </summary>
[System.Serializable]
public struct Bone
{
	public string[] BonesInfo;
}
