/*
 * A pooled chain-lightning bolt that damages one character and then hands off to a fresh pooled
 * copy for the next hop. Pool setup calls the parameterless Init, and each hop then starts with
 * the parameterized Init. That Init runs the damage coroutine and a separate turn-off timer side
 * by side. Update keeps the line and the impact particles stretched between the previous hop point
 * and the current target's chest. Every hop of one cast shares the same forbidden-targets list, so
 * a character hit once is excluded from later hops.
 */
using System.Collections;
using System.Collections.Generic;
using CyroRia.Buffs;
using CyroRia.Characters;
using CyroRia.Combat;
using CyroRia.Stats;
using CyroRia.VFX;
using UnityEngine;
using UnityEngine.Events;

public class S_Skill_ChainLightning_Effect : MonoBehaviour, IPoolableVFX
{
    [SerializeField] LineRenderer lineRenderer;
    [SerializeField] ParticleSystem impactSystem;
    /// <summary>
    /// A per-instance copy of the line material, so each pooled instance renders with its own
    /// material rather than with the shared asset.
    /// </summary>
    Material _lineRendererMat;
    private float _range;
    public UnityEvent OnDisposed;
    UnityEvent IPoolableVFX.OnDisposed
    {
        get { return OnDisposed; }
    }
    public VFXEffect EffectType { get { return VFXEffect.ChainLightning; } }
    public bool Available
    {
        // The pool treats an inactive object as free: Init activates it and Dispose deactivates
        // it.
        get
        {
            return !gameObject.activeSelf;
        }
    }

    S_DamageRange _damageRange;
    S_Character _owner;
    /// <summary>
    /// The same list object is passed to every later hop, so it collects every character hit during
    /// the cast.
    /// </summary>
    List<S_Character> _forbiddenTargets;
    S_Character _target;
    Transform _lastTarget;
    int _jumpsRemaining;
    float _subsequentMultiplier;
    float _chanceToShock;
    SkillType _ownerSkillType;

    public Transform Transform => transform;

    /// <summary>
    /// Pool-time setup that leaves the instance inactive, so Available reports it as free.
    /// </summary>
    public void Init()
    {
        _lineRendererMat = new Material(lineRenderer.sharedMaterial);
        lineRenderer.sharedMaterial = _lineRendererMat;
        gameObject.SetActive(false);
        OnDisposed = new UnityEvent();
    }

    /// <summary>
    /// Stop is called right after the coroutine starts, so the turn-off timer runs no matter how
    /// the damage coroutine ends.
    /// </summary>
    public void Init(S_Character owner, S_Character target, Transform lastTarget, float range, S_DamageRange damageRange, float chanceToShock, int jumpsRemaining, float subsequentMultiplier, List<S_Character> forbiddenTargets, SkillType ownerSkillType)
    {
        _target = target;
        _lastTarget = lastTarget;
        _range = range;
        _owner = owner;
        _damageRange = damageRange;
        _chanceToShock = chanceToShock;
        _jumpsRemaining = jumpsRemaining;
        _subsequentMultiplier = subsequentMultiplier;
        _forbiddenTargets = forbiddenTargets;
        _ownerSkillType = ownerSkillType;
        gameObject.SetActive(true);

        StartCoroutine(TickChainLightningIE());
        Stop();
    }

    /// <summary>
    /// Follows both ends as they move: the object sits at the previous hop point and the line runs
    /// to the current target's chest.
    /// </summary>
    private void Update()
    {
        transform.position = _lastTarget.position;
        impactSystem.transform.position = _target.Chest.position;

        lineRenderer.SetPosition(0, _lastTarget.position);
        lineRenderer.SetPosition(1, _target.Chest.position);
    }

    /// <summary>
    /// Deals this hop's damage and, if jumps remain, spawns the next hop with damage times the
    /// subsequent multiplier. For example, 100 damage with a multiplier of 0.8 and 2 jumps gives
    /// hops of 100, 80 and 64.
    /// </summary>
    IEnumerator TickChainLightningIE()
    {
        // With no preset target, it searches around the previous hop point for enemies of the
        // owner.
        if (_target == null)
        {
            S_Character[] targets = S_CombatManager.GetRegisteredEnemiesOfCharacterInRange(_owner, _lastTarget.position, _range);

            List<S_Character> targetsList = new List<S_Character>(targets);
            for (int i = 0; i < _forbiddenTargets.Count; i++)
            {
                targetsList.Remove(_forbiddenTargets[i]);
            }

            // Assigns a target only when at least one found enemy is not already forbidden.
            if (targetsList.Count != 0)
            {
                S_Character newTarget = targets.GetClosestTarget(transform.position);

                _target = newTarget;
            }
        }

        if (_target != null)
        {
            if (!lineRenderer.enabled)
            {
                lineRenderer.enabled = true;
            }

            // Scales the base range through the owner's stats as skill damage before it is
            // applied.
            S_DamageRange[] scaledDamageRange = _owner.Stats.ScaleDamageWithStats(_damageRange, false, DamageFlag.Skill);

            _target.TakeDamage(new S_Damage(_owner, scaledDamageRange, 0, Vector3.zero, true, DamageFlag.Skill, _ownerSkillType));

            // _chanceToShock is a percentage: 25 becomes 0.25, so the shock applies when
            // Random.value falls below that.
            if (Random.value < _chanceToShock / 100)
            {
                S_CombatManager.GetBuffOfType(BuffType.Shocked).GetBuffInstance(SkillType.None, _owner, _target).ApplyBuff();
            }

            impactSystem.transform.position = _target.Chest.position;
            impactSystem.Play();

            lineRenderer.SetPosition(0, _lastTarget.position);
            lineRenderer.SetPosition(1, _target.Chest.position);

            // Marks this target as hit before the next search, so the chain cannot bounce back to
            // it.
            _forbiddenTargets.Add(_target);

            if (_jumpsRemaining > 0)
            {
                S_Character newTarget = null;
                S_Character[] targets = S_CombatManager.GetRegisteredEnemiesOfCharacterInRange(_owner, _target.transform.position, _range);
                List<S_Character> targetsList = new List<S_Character>(targets);
                for (int i = 0; i < _forbiddenTargets.Count; i++)
                {
                    targetsList.Remove(_forbiddenTargets[i]);
                }

                if (targetsList.Count != 0)
                {
                    // Closeness is measured from this object's position, which sits at the
                    // previous hop point, not from the current target.
                    S_Character closestLivingTarget = targetsList.GetClosestTarget(transform.position);

                    newTarget = closestLivingTarget;
                }

                if (newTarget != null)
                {
                    // This pause is shorter than the 0.25 s line timer, so the next bolt appears
                    // before this one's line is hidden.
                    yield return new WaitForSeconds(0.2f);

                    // The next hop starts at this target's chest, carries one fewer jump and the
                    // scaled damage range, and shares the forbidden list.
                    S_VFXManager.PlayEffect(VFXEffect.ChainLightning, _target.Chest.position).Transform.GetComponent<S_Skill_ChainLightning_Effect>().
                        Init(_owner, newTarget, _target.Chest, _range, _damageRange * _subsequentMultiplier, _chanceToShock, _jumpsRemaining - 1, _subsequentMultiplier, _forbiddenTargets, _ownerSkillType);
                }
            }
        }
        else
        {
            // No target was found, so this instance goes back to the pool at once.
            Dispose();
        }
    }



    /// <summary>
    /// Deactivates first so that Available reports true when the manager takes the instance back.
    /// </summary>
    public void Dispose()
    {
        gameObject.SetActive(false);
        S_VFXManager.Dispose(this);
    }

    /// <summary>
    /// These IPoolableVFX members have no behaviour for this effect.
    /// </summary>
    public void OnEnded() { }

    public void Play() { }

    public void Play(Direction desiredDirection, bool allied) { }

    public void Play(float radius, bool allied) { }

    public void Stop()
    {
        StartCoroutine(DelayedTurnOffIE());
    }

    /// <summary>
    /// Hides the line after 0.25 s, then returns the instance to the pool 3 s after that, about
    /// 3.25 s after Init.
    /// </summary>
    IEnumerator DelayedTurnOffIE()
    {
        yield return new WaitForSeconds(0.25f);
        lineRenderer.enabled = false;
        yield return new WaitForSeconds(3);
        Dispose();
    }
}
