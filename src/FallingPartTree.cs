/*
 * Deals 100 hit damage to a player struck by this part, but only while its tree is Falling and the
 * part moves faster than 2 units per second.
 */
using UnityEngine;

public class FallingPartTree : MonoBehaviour
{
	[SerializeField]
	private TreeCutDown _treeCutDown;
	[SerializeField]
	private Rigidbody _rigidbody;

	private void OnCollisionEnter(Collision collision)
	{
		var playerHealth = collision.gameObject.GetComponent<PlayerHealth>();
		if (playerHealth && _treeCutDown.TreeState == TreeCutDown.StateOfTree.Falling)
		{
			if (_rigidbody.velocity.magnitude > 2.0f)
			{
				Debug.Log("I wanna deal damage");
				playerHealth.DealDamage(Health.DamageMode.Hit, 100);
			}
		}
	}

}
