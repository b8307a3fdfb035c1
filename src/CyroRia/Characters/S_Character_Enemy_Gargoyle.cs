/*
 * Gargoyle enemy that, when set to crouch, starts with emission at 0 and crouching, and stands up
 * when combat begins. Once the enemy has been in combat, emission rises by the frame time each
 * update until it reaches 2, so the ramp from 0 takes about two seconds.
 */
using UnityEngine;

namespace CyroRia.Characters
{
    public class S_Character_Enemy_Gargoyle : S_Character_EnemyBase
    {
        [SerializeField] protected bool crouching;

        float _emissionIntensity;
        public override void Init()
        {
            base.Init();
            if (crouching)
            {
                _emissionIntensity = 0;
                CharacterVisuals.SetEmissionIntensity(_emissionIntensity);
                animationController.SetCrouching(true);
                OnCombatEnter.AddListener(() =>
                {
                    animationController.SetCrouching(false);
                });
            }
        }

        protected override void Update()
        {
            base.Update();
            if (_alreadyWasInCombat)
            {
                if (_emissionIntensity < 2)
                {
                    _emissionIntensity += Time.deltaTime;
                    CharacterVisuals.SetEmissionIntensity(_emissionIntensity);
                }
            }
        }
    }
}
