/*
 * Groups four Inspector-assigned transforms on one component, one for each carried item kind.
 */
using UnityEngine;

public class S_BackHolsterAnchors : MonoBehaviour
{
    public Transform ShieldAnchor;
    public Transform TwoHandedWeaponAnchor;
    public Transform BowAnchor;
    public Transform StaffAnchor;
}
