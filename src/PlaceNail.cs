/*
 * A timing minigame: once activated, a child "Pointer" image swings between the centre and random
 * points on a 30-unit circle. Pressing space while it is within 15 units of the centre counts a
 * hit, and any press restarts the swing. After two hits this spot finishes, hides the pointer and
 * sets activate on the linked next PlaceNail, so several spots can run one after another. Update
 * drives all of this each frame from the activate and aiming flags, StartAiming resets the motion,
 * and a coroutine restores the green hit flash to white.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class PlaceNail : MonoBehaviour
{
    enum Destination
    {
        Center,
        Around
    }

    /// <summary>
    /// Alternates Center then Around, so the pointer always passes through the centre between two
    /// rim points.
    /// </summary>
    private Destination destination;

    /// <summary>
    /// Optional next spot in the chain; when it is left empty, finishing this spot activates
    /// nothing further.
    /// </summary>
    [SerializeField]
    private PlaceNail nailPlaceActiveNext;
    private GameObject pointer;
    /// <summary>
    /// Local units per second; a rim-to-centre leg of 30 units takes 0.25 s at this speed.
    /// </summary>
    private float speed = 120f;
    /// <summary>
    /// Hits so far; reaching 2 completes the spot.
    /// </summary>
    public int counter;
    private Vector2 endPos;
    public bool done;
    public bool activate;
    /// <summary>
    /// False on the first active frame, which makes Update place and show the pointer instead of
    /// moving it.
    /// </summary>
    public bool aiming;
    private void Awake()
    {
        // Requires a direct child named "Pointer"; without one, Find returns null and reading
        // gameObject throws.
        pointer = transform.Find("Pointer").gameObject;
    }

    void Update()
    {
        if (activate)
        {
            if (aiming)
            {
                switch (destination)
                {
                    case Destination.Center:
                        // MoveTowards never overshoots, so the pointer lands exactly on zero and
                        // the Equals check below can succeed.
                        pointer.transform.localPosition = Vector2.MoveTowards(pointer.transform.localPosition, Vector2.zero, Time.deltaTime * speed);

                        if (pointer.transform.localPosition.Equals(Vector2.zero))
                        {
                            destination = Destination.Around;
                        }
                        break;
                    case Destination.Around:
                        pointer.transform.localPosition = Vector2.MoveTowards(pointer.transform.localPosition, endPos, Time.deltaTime * speed);

                        if (pointer.transform.localPosition.Equals(endPos))
                        {
                            // The pointer now sits on endPos, so the new target is picked to lie
                            // roughly across the circle from it; the next leg goes through the
                            // centre and out the far side.
                            endPos = RandomDirectionOppositeSide();
                            destination = Destination.Center;
                        }
                        break;
                }

                // StartAiming runs after every press, hit or miss, so the pointer jumps to a fresh
                // rim point; it also runs after completion, although the pointer is hidden by
                // then.
                if (Input.GetKeyDown("space"))
                {
                    // The hit window is half the 30-unit radius around the centre.
                    if (Vector2.Distance(Vector2.zero, pointer.transform.localPosition) < 15.0f)
                    {
                        pointer.GetComponent<Image>().color = Color.green;
                        StartCoroutine(ChangeColorBack());
                        counter++;
                        if (counter >= 2)
                        {
                            if (nailPlaceActiveNext)
                            {
                                nailPlaceActiveNext.activate = true;
                            }

                            activate = false;
                            done = true;
                            pointer.SetActive(false);
                        }
                    }

                    StartAiming();
                }
            }
            else
            {
                // Movement starts on the next frame, because aiming is now true.
                StartAiming();
                pointer.SetActive(true);
            }
        }

    }

    public void StartAiming()
    {
        aiming = true;
        pointer.transform.localPosition = RandomDirection();
        destination = Destination.Center;
        endPos = RandomDirectionOppositeSide();
    }

    private Vector2 RandomDirection()
    {
        float x = Random.Range(-1f, 1f);
        float y = Random.Range(-1f, 1f);
        float radius = 30f;

        // Random x and y in [-1, 1] are normalised into a direction and scaled onto the rim, e.g.
        // (0.3, -0.4) becomes (18, -24).
        return new Vector2(x, y).normalized * radius;
    }

    private Vector2 RandomDirectionOppositeSide()
    {
        Vector2
        distancePos = (Vector2)pointer.transform.localPosition;


        // The offset on each axis is drawn from [-40, 40]. For a pointer at (30, 0), -pos is (-30,
        // 0); an offset of (10, -20) gives (-20, -20), which is normalised to about (-21.2,
        // -21.2). Because the offset can outweigh -pos, the result is only biased toward the
        // opposite side.
        float minDistance = 40f;
        float maxDistance = 40f;
        float radius = 30f;

        return (-distancePos + new Vector2(Random.Range(-minDistance, maxDistance),
                   Random.Range(-minDistance, maxDistance)))
                   .normalized * radius;
    }

    IEnumerator ChangeColorBack()
    {
        // Each hit starts its own coroutine, so a second hit within 0.4 s is turned white by the
        // first coroutine.
        yield return new WaitForSeconds(0.4f);
        pointer.GetComponent<Image>().color = Color.white;
    }
}
