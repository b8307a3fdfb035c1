/*
 * A boss that can turn friendly. Init marks her friendly only if the selected character, an active
 * prophecy and the absence of a blocking consequence all match. A friendly Matron entering combat
 * starts a dialogue, disables her enemy controller, and once the dialogue ends cleanses a random
 * corrupted item, generates drops and fades out. Apart from that, a special animation event glides
 * her model back to its local origin over one second, and she will not turn toward enemies until
 * that glide finishes.
 */
using UnityEngine;
using CyroRia.Dialogue;
using CyroRia.Controllers;
using System.Collections;
using CyroRia.Skills;
using CyroRia.UI;
using CyroRia.Inventory;
using CyroRia.Combat;
using UnityEngine.Events;

namespace CyroRia.Characters
{
    public class S_Character_Boss_Matron : S_Character_EnemyBase
    {
        [SerializeField] private Transform _arenaCenter;
        [SerializeField] private PlayerCharacter dialogueAvailableForCharacter;
        [SerializeField] private SO_DialogueDescriptor dialogueOnCompletingQuest;
        [SerializeField] private ProphecyCardType RequiredProphecy;
        [SerializeField] private string DialogueConsequenceBlocker;
        public UnityEvent OnDialogueStarted;
        public UnityEvent OnDialogueCompleted;

        public bool Friendly { get { return _friendly; } }

        private float _flyToOriginTimer;
        private bool _flownToOrigin;
        private bool _friendly;

        public override void Init()
        {
            base.Init();

            ((S_Skill_MatronArena)skillsController.GetSkillOfType(SkillType.MatronArena, false)).SetOrigin(_arenaCenter.position);

            OnCombatEnter.AddListener(() =>
            {
                if (!Alive) return;

                if (_friendly)
                {
                    OnDialogueStarted?.Invoke();
                    S_UI_DialogueController.StartDialogue(dialogueOnCompletingQuest);
                    StartCoroutine(DelayedInteractIE());

                    enemyController.enabled = false;
                }
            });

            _friendly = false;
            // All three conditions must hold; otherwise she stays hostile.
            if (S_AccountManager.SelectedCharacter() == dialogueAvailableForCharacter && S_AccountManager.ProphecyActive(RequiredProphecy) && !S_AccountManager.ConsequenceExists(DialogueConsequenceBlocker))
            {
                _friendly = true;
            }

            animationController.OnAnimationSpecial.AddListener(() =>
            {
                // Restarts the one-second glide whenever the special animation event fires.
                _flyToOriginTimer = 1f;
            });

            _flownToOrigin = false;
            // Facing starts off and is only turned on when the glide completes.
            _shouldFaceEnemy = false;
        }

        private IEnumerator DelayedInteractIE()
        {
            S_CameraController.RegisterTransform(transform, 0.6f);

            // Polled every frame until the dialogue controller reports that no dialogue is
            // running.
            yield return new WaitUntil(() => { return !S_UI_DialogueController.DialogueRunning; });

            S_CameraController.UnregisterTransform(transform);

            S_ItemGenerator.CleanseRandomCorruptedItem();
            GenerateDrops();

            OnDialogueCompleted?.Invoke();

            visuals.FadeOutInstantly(false);
        }

        protected override void Update()
        {
            base.Update();

            // Forces facing off every frame until the glide has finished, whatever the base update
            // did.
            if (!_flownToOrigin)
            {
                _shouldFaceEnemy = false;
            }

            if (_flyToOriginTimer > 0f)
            {
                // Moves a fraction of the remaining offset each frame. At 60 fps the factor is
                // about 0.033, so after one second roughly (1 - 0.033)^60 ≈ 13% of the offset is
                // left. The model is not exactly at zero when the glide ends.
                animationController.transform.localPosition = Vector3.Lerp(animationController.transform.localPosition, Vector3.zero, Time.deltaTime * 2f);
                _flyToOriginTimer -= Time.deltaTime;
                if (_flyToOriginTimer <= 0f)
                {
                    _flownToOrigin = true;
                    _shouldFaceEnemy = true;
                }
            }
        }

        protected override Vector3 RotateTowardsFacingTarget()
        {
            if (!_flownToOrigin)
            {
                // Before the glide, she keeps her current facing rather than turning.
                return transform.forward;
            }

            return base.RotateTowardsFacingTarget();
        }
    }
}
