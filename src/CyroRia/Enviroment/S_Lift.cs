/*
 * Moves a rider on an animator-driven lift: an Animator bool selects up or down, and while a
 * player is registered, FixedUpdate pins that player's vertical position to the lift's height plus
 * liftOffset. Darkness events from the arena controller freeze the animator and suspend the
 * pinning, then resume both.
 */
using CyroRia.Characters;
using CyroRia.Combat;
using UnityEngine;

namespace CyroRia.Enviroment
{
    public class S_Lift : MonoBehaviour
    {
        [SerializeField] private Animator liftAnimator;
        [SerializeField] private string liftConsequence;
        [SerializeField] private string liftGoDownString = "ShouldGoDown";
        [SerializeField] private float liftOffset;
        private S_Player_Character player = null;
        private S_Player_Character lastPlayer = null;

        private void Start()
        {
            S_DarknessArenaController.OnDarknessStart.AddListener(PauseLift);
            S_DarknessArenaController.OnDarknessEnd.AddListener(ResumeLift);
        }

        private void OnDestroy()
        {
            S_DarknessArenaController.OnDarknessStart.RemoveListener(PauseLift);
            S_DarknessArenaController.OnDarknessEnd.RemoveListener(ResumeLift);
        }

        void PauseLift(){
            // The rider is stashed so FixedUpdate stops pinning during darkness and ResumeLift can
            // restore it.
            lastPlayer = player;
            player = null;
            // Speed 0 holds the animation where it is rather than resetting it.
            liftAnimator.speed = 0;
        }

        void ResumeLift(){
            // A rider who left during darkness is not restored, since RemovePlayer clears
            // lastPlayer.
            player = lastPlayer;
            liftAnimator.speed = 1;
        }

        private void FixedUpdate()
        {
            if (player != null)
            {
                // Example: a lift at y 3 with liftOffset 0.5 holds the player at y 3.5.
                float playerOffset = transform.position.y + liftOffset;
                player.OverrideVerticalPosition(playerOffset);
            }
        }

        public void MoveToBottom()
        {
            liftAnimator.SetBool(liftGoDownString, true);
        }

        public void MoveToTop()
        {
            liftAnimator.SetBool(liftGoDownString, false);
        }

        public void MoveLift()
        {
            // Flips direction from the animator's current bool, so each call sends the lift the
            // other way.
            liftAnimator.SetBool(liftGoDownString, !liftAnimator.GetBool(liftGoDownString));
        }

        public void SetPlayer(S_Player_Character player)
        {
            this.player = player;
        }

        public void RemovePlayer()
        {
            this.player = null;
            lastPlayer = null;
        }

        public void ArivedTop()
        {
        }

        public void ArivedBottom()
        {
        }

        public string LiftConsequence()
        {
            return liftConsequence;
        }
    }
}
