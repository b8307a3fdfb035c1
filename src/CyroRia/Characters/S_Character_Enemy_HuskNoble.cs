/*
 * Husk noble whose first death is intercepted when morphing is allowed: it casts spell 0 instead.
 * The spell-cast event then calls Morph, which blackens the visuals, heals to full, applies the
 * consumed buff and plays the VFX after 0.3 seconds. Alive stays true while the morph is pending.
 */
using CyroRia.Buffs;
using CyroRia.Combat;
using System.Collections;
using UnityEngine;
using UnityEngine.VFX;

namespace CyroRia.Characters
{
    public class S_Character_Enemy_HuskNoble : S_Character_EnemyBase
    {
        [SerializeField] bool _canMorph = true;
        [SerializeField] int _onDeathAttack = 2;
        [SerializeField] SO_BaseBuff _consumedBuff;
        [SerializeField] VisualEffect _vfx;
        bool _morphed = false;


        public override void Init()
        {
            base.Init();
            _morphed = false;
            animationController.OnSpellCast.AddListener(Morph);
        }

        void Morph()
        {
            visuals.SetColor(Color.black);
            Stats.HealToMaxHealth();
            _consumedBuff.GetBuffInstance(SkillType.None, this,this).ApplyBuff();
            _morphed = true;
            StartCoroutine(DelayedVFXIE());
        }

        IEnumerator DelayedVFXIE()
        {
            yield return new WaitForSeconds(0.3f);
            _vfx.Play();
        }

        protected override void Die(EnemyDeathData e)
        {
            if (!_morphed && _canMorph)
            {
                animationController.CastSpell(0);
                return;
            }
            else if (!_forcedKilled)
            {
                // After morphing, or with morphing disabled, death first forces the configured
                // attack and then dies normally; a forced kill skips both.
                statsController.GetAttack(_onDeathAttack).ForceExecute(0, SwingType.None);
                base.Die(e);
            }
        }

        public override bool Alive => (_canMorph && !_morphed) || base.Alive;
    }
}
