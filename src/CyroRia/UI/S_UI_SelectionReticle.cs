/*
 * A screen-space reticle that follows the selected enemy's chest. It shows the player's attack
 * cooldown and whether that target is in attack range. AnchorToTarget and RegisterPlayer must both
 * run before UpdatePosition, which another component calls regularly. The reticle hides itself
 * when its target dies, either through the death event or on the next update.
 */
using UnityEngine;
using UnityEngine.UI;
using CyroRia.Controllers;
using CyroRia.Characters;

namespace CyroRia.UI
{
    public class S_UI_SelectionReticle : MonoBehaviour
    {
        [SerializeField]
        private RectTransform rt;
        [SerializeField]
        private S_UI_FadeInOut holder;

        [SerializeField]
        private GameObject rangeIndicator;
        [SerializeField]
        private Image attackCD;
        
        [SerializeField]
        private Animator anim;

        private RectTransform _parentRT;

        private S_Character _target;

        private S_Player_Character _player;

        /// <summary>
        /// Moves the death listener from the old target to the new one, so only the current target
        /// can hide the reticle. The parent rect is looked up once and cached.
        /// </summary>
        public void AnchorToTarget( S_Character target )
        {
            if( _target != null )
            {
                _target.OnDeath.RemoveListener( Hide );
            }
            _target = target;
            target.OnDeath.AddListener( Hide );

            if( _parentRT == null )
            {
                _parentRT = rt.parent.GetComponent<RectTransform>();
            }
            Show();
        }

        public void RegisterPlayer( S_Player_Character player )
        {
            _player = player;
        }

        public void UpdatePosition()
        {
            if( gameObject.activeSelf )
            {
                if( !_target.Alive )
                {
                    Hide();
                    return;
                }

                Vector2 newpos = Vector2.zero;

                // Projects the chest from world to screen with the active camera, then converts
                // that point into the parent rect's local space. The null camera argument is what
                // a screen-space overlay canvas expects.
                RectTransformUtility.ScreenPointToLocalPointInRectangle( _parentRT, S_CameraController.ActiveCamera.WorldToScreenPoint( _target.Chest.position ), null, out newpos );
                rt.anchoredPosition = newpos;

                attackCD.fillAmount = _player.AttackCooldownProgress;
                // The fill shows cooldown progress, drawn white when the attack is ready and grey
                // while it is not.
                attackCD.color = _player.ActiveWeaponAttackReady ? Color.white : Color.grey;

                rangeIndicator.SetActive( _player.FacingTargetInAttackRange );
            }
        }

        /// <summary>
        /// Detaches the death listener but keeps _target, so Target still returns the last target
        /// after hiding.
        /// </summary>
        public void Hide()
        {
            if( _target != null )
            {
                _target.OnDeath.RemoveListener( Hide );
            }
            holder.FadeOut();
            anim.SetBool( "Visible", false );
        }

        public void Show()
        {
            holder.FadeIn();
            anim.SetBool( "Visible", true );
        }

        public S_Character Target
        {
            get { return _target; }
        }
    }
}
