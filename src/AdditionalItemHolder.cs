/*
 * Holds one object parented to this transform and lets the player drop it or pack it into a cage.
 * A held animal is put in held mode with a kinematic body and SetAllColl(false), and dropping
 * reverses this. Each frame Update offers drop and cage interactions unless the player aims at
 * something interactive. It drops the object when the player's current Activity is not one of five
 * allowed types. PreSave moves a held animal out from under this transform for saving, and
 * PostSave puts it back.
 */
using UnityEngine;

public class AdditionalItemHolder : MonoBehaviour, IPrePostSave
{
    public GameObject ObjectBeingHeld { get; private set; }

    /// <summary>
    /// Any object already held is dropped first, so at most one is held. The animal's
    /// CheckCreateCopy runs before it is switched to held mode.
    /// </summary>
    public void SetObject(GameObject gameObjectToHold)
    {

        DropObject();

        var animal = gameObjectToHold.GetComponent<AIAnimal2_0>();

        gameObjectToHold.transform.SetParent(transform);
        ObjectBeingHeld = gameObjectToHold;

        if (animal != null)
        {
            animal.CheckCreateCopy();
            EnableAnimal(animal, false);
        }
    }
    private void Update()
    {
        // A hidden held object, deactivated by HideItem, skips both the interaction offer and the
        // activity check.
        if (ObjectBeingHeld != null && ObjectBeingHeld.activeSelf)
        {
            GameObject aimedObject = CameraController.Instance.AimedAt;

            // The drop and cage interactions replace the interaction list only when the aim gives
            // no IInteractive of its own.
            if (aimedObject == null || (aimedObject != null && aimedObject.GetComponent<IInteractive>() == null))
            {
                GUIInteractions.Instance.SetInteractions(new System.Collections.Generic.List<Interaction> {
                new Interaction("Drop_animal", ObjectBeingHeld, DropObject),
                new Interaction("BoxIt", ObjectBeingHeld, PutCageOnGround)});
            }

            var activity = Player.Instance.GetComponent<Activity>();

            if (activity)
            {
                bool killingChicken = activity is ChopOffChickenHeadActivity;
                bool equipping = activity is EquippingActivity;
                bool pickingUp = activity is PickingUpActivity;
                bool consuming = activity is ConsumingActivity;
                bool puttingDown = activity is PuttingDownActivity;

                // Any other running activity drops the held object. With no Activity component on
                // the player nothing is dropped.
                if (!(killingChicken || equipping || pickingUp || consuming || puttingDown))
                {
                    DropObject();
                }
            }

        }
    }


    /// <summary>
    /// True restores Normal mode and a dynamic body and passes true to SetAllColl. False sets
    /// BeinHold mode, makes the body kinematic and passes false. SetBeingHeld is always the
    /// opposite of b.
    /// </summary>
    private void EnableAnimal(AIAnimal2_0 ai, bool b)
    {
        if (b)
        {
            ai.Mode = AIAnimal2_0.SystemMode.Normal;
        }
        else
        {
            ai.Mode = AIAnimal2_0.SystemMode.BeinHold;
        }

        ai.GetComponent<Rigidbody>().isKinematic = !b;
        ai.GetComponent<AIHealth>().SetAllColl(b);

        ai.SetBeingHeld = !b;
    }

    public void HideItem(bool b)
    {
        if (ObjectBeingHeld)
        {
            ObjectBeingHeld.SetActive(!b);
        }
    }

    /// <summary>
    /// Reactivates the object before releasing it, so an object hidden by HideItem comes back when
    /// dropped.
    /// </summary>
    public void DropObject()
    {
        if (ObjectBeingHeld != null)
        {
            ObjectBeingHeld.SetActive(true);
            ObjectBeingHeld.transform.SetParent(DynamicsHolder.Instance.transform);

            Item item = ObjectBeingHeld.GetComponent<Item>();
            var ai = ObjectBeingHeld.GetComponent<AIAnimal2_0>();

            if (item != null)
            {
                item.GetComponent<Rigidbody>().isKinematic = false;
            }

            if (ai != null)
            {
                EnableAnimal(ai, true);
                ai.ChangeToIdle();
            }
        }
        // Cleared even when nothing was held, so the holder is empty after every call.
        ObjectBeingHeld = null;
    }

    public void PutCageOnGround()
    {
        if (ObjectBeingHeld != null)
        {
            AnimalPackable animalpackable = ObjectBeingHeld.GetComponent<AnimalPackable>();

            // Only objects with AnimalPackable can be caged. Any other object is dropped
            // instead.
            if (animalpackable != null)
            {
                animalpackable.OnPackedToEQ();

                // The cage comes from the packable's packed item prefab and is placed where the
                // animal stood. It gets the chicken component and is initialized as dropped, and
                // then the held object is destroyed.
                GameObject spawnedCagePrefab = Instantiate(animalpackable.PackedItemData.ItemPrefab.gameObject);
                Rigidbody rb = spawnedCagePrefab.GetComponent<Rigidbody>();

                spawnedCagePrefab.transform.SetParent(DynamicsHolder.Instance.transform);
                spawnedCagePrefab.transform.position = animalpackable.transform.position;

                AnimalCage cage = spawnedCagePrefab.GetComponent<AnimalCage>();

                cage.SetWithChicken(animalpackable.GetComponent<AIChickenV2>());
                cage.Initialize(Item.ItemState.DROPPED);

                Destroy(ObjectBeingHeld);
            }
            else
            {
                DropObject();
            }
        }
        ObjectBeingHeld = null;
    }

    public void PreSave()
    {
        // Only held animals are moved. PostSave must follow PreSave to put the animal back under
        // the holder.
        if (ObjectBeingHeld && ObjectBeingHeld.GetComponent<AIAnimal2_0>())
        {
            ObjectBeingHeld.transform.parent = DynamicsHolder.Instance.transform;
        }
    }
    public void PostSave()
    {
        if (ObjectBeingHeld && ObjectBeingHeld.GetComponent<AIAnimal2_0>())
        {
            ObjectBeingHeld.transform.parent = transform;
        }
    }

}
