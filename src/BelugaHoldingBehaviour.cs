/*
 * Subclass of ItemHoldingBehaviour that adds nothing, so the base behaviour applies unchanged.
 */
using UnityEngine;

public class BelugaHoldingBehaviour : ItemHoldingBehaviour
{
}
