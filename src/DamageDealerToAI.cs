/*
 * Deals area damage around an item's transform to AI characters and animal body parts, with an
 * optional facing-angle limit. The constructor stores the sphere radius, damage, mode, layer mask
 * and angle. DealDamageToAI finds colliders in the sphere, skips trigger colliders, and damages
 * targets that lie within the angle of the item parent's forward direction.
 */
using UnityEngine;

public class DamageDealerToAI {

    Transform _transformItem { get; set; }
    LayerMask _layerMask { get; set; }
    AIHealth.Mode _dmgMode { get; set; }
    int _damage { get; set; }
    /// <summary>
    /// The limit is compared with Vector3.Angle, which never exceeds 180, so the default of 360
    /// accepts every direction.
    /// </summary>
    float _reqAngle { get; set; }
    float _radius { get; set; }


    public DamageDealerToAI(Transform transformItem, float radius, int damage, AIHealth.Mode dmgMode, LayerMask layer, float reqAngle = 360f)
    {
        _damage = damage;
        _reqAngle = reqAngle;
        _layerMask = layer;
        _dmgMode = dmgMode;
        _transformItem = transformItem;
        _radius = radius;
    }

    public bool DealDamageToAI(out Collider[] cols, bool byPlayer = true)
    {
        // The facing test uses the parent's forward, so the item transform must have a parent.
        Transform source = _transformItem.parent;

        bool didHitAino = false;
        bool didHitAlive = false;

        Vector3 center = _transformItem.position;
        // The query includes triggers, but only non-trigger colliders are damaged; every
        // overlapped collider is still returned through cols.
        cols = Physics.OverlapSphere(center, _radius, _layerMask, QueryTriggerInteraction.Collide);
        foreach (var col in cols)
        {
            if (col.isTrigger == false)
            {
                Vector3 relativePosition = col.transform.position - center;
                // Height is dropped so only the horizontal direction counts in the angle test.
                relativePosition.y = 0;
                if(source == null)
                    Debug.Log("Item Holder NULL");
                bool inFrontOfX = Vector3.Angle(relativePosition.normalized, source.forward) < _reqAngle;//Check if hit is in front of object
                AINPC npc = col.GetComponent<AINPC>();
                BodyPartAnimal bodyPart = col.GetComponent<BodyPartAnimal>();

                // Once a target has been hit, later colliders are skipped, so one call damages at
                // most one target. A collider with both an NPC and an animal body part still gets
                // both branches.
                if (!didHitAino && inFrontOfX)
                {
                    if (npc)
                    {
                        didHitAino = true;
                        npc.GetHealth.DealDamage(_damage, _dmgMode, byPlayer);
                        didHitAlive = true;
                        ScaryPoint.SpawnScaryPoint(Player.Instance.transform.position, 2.0f, 10, ScaryPoint.SourceType.PLAYER);
                    }

                    if (bodyPart != null && bodyPart.AnimalHealth != null)
                    {
                        didHitAino = true;
                        // Animals take half the damage rounded up and then scaled by the body
                        // part: 5 damage gives ceil(2.5) = 3, times DamageMultiplier.
                        int damage = (int)Mathf.Ceil(_damage / 2f);
                        // This always passes true as the third argument, whatever byPlayer is.
                        bool killed = bodyPart.AnimalHealth.DealDamage(bodyPart.DamageMultiplier * damage, _dmgMode, true);
                        didHitAlive = true;
                        ScaryPoint.SpawnScaryPoint(Player.Instance.transform.position, 2.0f, 10, ScaryPoint.SourceType.PLAYER);
                        if(byPlayer)
                        {
                            if (killed)
                            {
                                string animalname = bodyPart.AnimalHealth.GetComponent<AIAnimal2_0>().NameOfAnimal;
                                QuestManager.Instance.OnQuestEvent(Quest.Event.AnimalShotDead, animalname);
                            }
                        }
                    }
                }

            }
        }
        return didHitAlive;
    }
}
