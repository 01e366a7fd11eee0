using UnityEngine;

/// <summary>
/// Shared constants.
/// </summary>
public static class Helpers
{
	/// <summary>
	/// The layer of models drawn as part of the player's own view, as held items are.
	/// </summary>
	public static int ImitationOfPlayer_Layer => LayerMask.NameToLayer("ItemInHand");
}
