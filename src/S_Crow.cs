/*
 * Gives each crow a random animation on Start by setting three animator parameters. It then turns
 * one of two animator layers fully on and the other off, based on the serialized flying flag, and
 * shows the legs object only when the crow is not flying.
 */
using UnityEngine;
using UnityEngine.Rendering.Universal;
using FMODUnity;

public class S_Crow : MonoBehaviour
{
    [SerializeField]
    private bool _isFlying;
    [SerializeField]
    private Animator _animator;
    [SerializeField]
    private GameObject _legs;
    public void Start()
    {
        Init();
        SetLayer(_isFlying);
    }
    private void Init()
    {

        SetVariation();
        SetSpeed();
        SetOffset();
    }
    private void InitFlying()
    {
        _legs.SetActive(false);
    }
    private void SetVariation()
    {
        // Random.Range with int arguments excludes the upper bound, so Variation is 0 or 1.
        _animator.SetInteger("Variation", Random.Range(0, 2));
    }
    private void SetOffset()
    {
        // The float overload includes both ends, so Offset lies anywhere in 0 to 1.
        _animator.SetFloat("Offset", Random.Range(0f, 1f));
    }
    private void SetSpeed()
    {
        _animator.SetFloat("Speed", Random.Range(0.5f, 1.5f));
    }
    private void SetLayer(bool isFlying)
    {
        if (isFlying)
        {
            InitFlying();
            // Layer 1 is the flying layer and layer 0 the grounded one; each branch sets one
            // weight to 1 and the other to 0, so only one layer plays.
            _animator.SetLayerWeight(1, 1);
            _animator.SetLayerWeight(0, 0);
        }
        else
        {
            // The legs are turned on explicitly in the grounded branch because the flying branch
            // turns them off.
            _legs.SetActive(true);
            _animator.SetLayerWeight(0, 1);
            _animator.SetLayerWeight(1, 0);
        }
    }
    
}
