/*
 * Attaches the target bucket to the player's item holder at zero local offset, making it kinematic
 * and turning off its collider; ending the activity only logs and destroys the component, leaving
 * the bucket attached.
 */
using UnityEngine;

public class HoldingBucketWaterActivity : Activity
{
	private GameObject _bucket;

	private Transform _hand;

	private Rigidbody _bucketRigidBody;

	private Collider _bucketCollider;

	public override void StartActivity(Interaction interaction)
	{
		_hand = Player.Instance.GetComponent<Inventory>().ItemHolder;
		_bucket = interaction.InteractionTarget;
		_bucketRigidBody = _bucket.GetComponent<Rigidbody>();
		_bucketCollider = _bucket.GetComponent<Collider>();
		_bucketRigidBody.isKinematic = true;
		_bucketCollider.enabled = false;
		_bucket.transform.parent = _hand;
		_bucket.transform.localPosition = Vector3.zero;
		_bucket.transform.localRotation = Quaternion.Euler(0f, 0f, 0f);
		Debug.Log("Mam wiadro :)");
	}

	public override void EndActivity()
	{
		Debug.Log("Nie mam wiadra :(");
		Object.Destroy(this);
	}
}
