/*
 * Manages a wood stack as an 8-row by 12-column grid of slots under this object. AddWood fills the
 * first free slot, row by row, measured from an "Offset" child. TakeWood hands out the last filled
 * slot in scan order. GetInteractions offers taking wood when any slot is filled and putting wood
 * when the player carries a log. With the test flag set, Start adds 50 logs over about five
 * seconds.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PlaceWood : MonoBehaviour, IInteractive {

    GameObject[,] woodPlacement;

    Transform offset;

    Player player;

    [SerializeField]
    GameObject logPrefab;

    [SerializeField]
    bool test = true;

    int numberOfColumns = 12;
    int numberOfLines = 8;
    float distanceInColumns = .45f;
    float distanceInLines = .5f;


    void Start() {

        player = Player.Instance;

        // Slot positions are built from this child's local position, so the stack needs a child
        // named "Offset".
        offset = transform.Find("Offset");

        woodPlacement = new GameObject[numberOfLines, numberOfColumns];

        // The array was just created, so no slot holds a log yet.
        NullWoodPlacement();

        if (test) {
            StartCoroutine(TestWood());
        }

    }

    /// <summary>
    /// Each line is 0.5 higher and each column steps 0.45 along -z; e.g. slot (1, 2) sits at the
    /// offset plus (0, 0.5, -0.9). The copy is parented here, made kinematic and turned 90° about
    /// Y. When all 96 slots are full, nothing is added.
    /// </summary>
    public void AddWood(GameObject wood) {

        for (int i = 0; i < numberOfLines; i++) {
            for (int j = 0; j < numberOfColumns; j++) {

                if (woodPlacement[i, j] == null) {

                    Vector3 posForInstantiate = new Vector3(offset.localPosition.x,
                        offset.localPosition.y + i * distanceInLines, offset.localPosition.z - j * distanceInColumns);

                    GameObject logInstance = Instantiate(wood, posForInstantiate, Quaternion.Euler(0f, 0f, 0f), this.transform);

                    TurnLog(logInstance, true);

                    // Applied again as a local position, because Instantiate with a parent treats
                    // the given position as world space.
                    logInstance.transform.localPosition = posForInstantiate;

                    logInstance.GetComponent<Rigidbody>().isKinematic = true;

                    logInstance.transform.localRotation = Quaternion.Euler(0f, 90f, 0f);

                    woodPlacement[i, j] = logInstance;

                    return;

                }

            }

        }

    }

    void NullWoodPlacement() {
        for (int i = 0; i < numberOfLines; i++) {
            for (int j = 0; j < numberOfColumns; j++) {
                if (woodPlacement[i, j] != null) {
                    Destroy(woodPlacement[i, j]);
                    woodPlacement[i, j] = null;
                }

            }

        }

    }
    void ShowMatrix() {

        for (int i = 0; i < numberOfLines; i++) {
            for (int j = 0; j < numberOfColumns; j++) {
                Debug.Log("line: " + i + "colums: " + j + "+" + woodPlacement[i, j]);

            }

        }

    }

    /// <summary>
    /// Returns true as soon as any slot holds a log.
    /// </summary>
    public bool CheckNumberWood() {

        for (int i = 0; i < numberOfLines; i++) {
            for (int j = 0; j < numberOfColumns; j++) {
                if (woodPlacement[i, j] != null) {
                    return true;
                }

            }

        }

        return false;
    }

    /// <summary>
    /// Scans from the last line and column backwards, taking from the end of the fill order. The
    /// log is returned without being destroyed, and null is returned when the stack is empty.
    /// </summary>
    public GameObject TakeWood() {

        for (int i = numberOfLines - 1; i >= 0; i--) {
            for (int j = numberOfColumns - 1;  j >= 0; j--) {
                if (woodPlacement[i, j] != null) {

                    GameObject result = woodPlacement[i, j];

                    woodPlacement[i, j] = null;

                    return result;
                }

            }

        }

        return null;

    }


    IEnumerator TestWood() {

        // Fills 50 of the 96 slots, one every 0.1 s.
        for (int i = 0; i < 50; i++) {
            AddWood(logPrefab);
            yield return new WaitForSeconds(0.1f);

        }

    }

    public void GetInteractions(List<Interaction> list) {

       if (CheckNumberWood()) {

            list.Add(new Interaction("Take wood", typeof(TakeLogFromStockActivity), gameObject));

        }

        if (player.GetComponent<LogHoldingBehaviour>()) {
            
            list.Add(new Interaction("PutWood", typeof(PutLogOnStockActivity), gameObject));

        }

    }

    /// <summary>
    /// Enables or disables every collider on the log, as b says.
    /// </summary>
    void TurnLog(GameObject log, bool b) {

        Collider[] colliders = log.GetComponents<Collider>();

        foreach (Collider col in colliders) {

            col.enabled = b;

        }

    }

}
