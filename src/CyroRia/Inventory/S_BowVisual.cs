/*
 * Animates a bow's string while its owner attacks. RegisterCharacter subscribes to the owner's
 * windup and attack events and records the resting nock position and string lengths. Windup pins
 * the nock to the owner's right hand and Update keeps it there, while the attack event returns it
 * to rest. Each time, both string segments are aimed at the nock and stretched along local Z by
 * their current length over their recorded length. OnDestroy removes the listeners.
 */
using CyroRia.Characters;
using UnityEngine;

namespace CyroRia.Inventory
{
    public class S_BowVisual : S_ItemVisual
    {
        [SerializeField] protected Transform Nock;
        [SerializeField] protected Transform StringPoint1;
        [SerializeField] protected Transform StringPoint2;
        
        /// <summary>
        /// Set by RegisterCharacter; the windup handler and Update read the right hand position
        /// through it.
        /// </summary>
        private S_Character _owner;

        /// <summary>
        /// World distances measured at registration, used as divisors so that a segment at its rest
        /// length gets Z scale 1.
        /// </summary>
        private float _initialLength1;
        private float _initialLength2;
        private Vector3 _nockInitialPosition;
        /// <summary>
        /// True between windup and release; Update follows the hand only while it is set.
        /// </summary>
        private bool _nocked;


        public void RegisterCharacter(S_Character owner)
        {
            _owner = owner;
            owner.OnWindup.AddListener(OnWindup);
            owner.OnAttack.AddListener(OnRelease);

            // Registration has to happen in the rest pose, because these measurements define scale
            // 1.
            _nockInitialPosition = Nock.localPosition;
            _initialLength1 = Vector3.Distance(StringPoint1.position, Nock.position);
            _initialLength2 = Vector3.Distance(StringPoint2.position, Nock.position);
        }

        private void OnDestroy()
        {
            Unregister(_owner);
        }

        public void Unregister(S_Character owner)
        {
            if (owner == null)
            {
                return;
            }
            owner.OnWindup.RemoveListener(OnWindup);
            owner.OnAttack.RemoveListener(OnRelease);
        }

        private void OnWindup()
        {
            Nock.position = _owner.CharacterVisuals.RightHand.position;
            
            StringPoint1.LookAt(Nock);
            StringPoint2.LookAt(Nock);
            
            float dist1 = Vector3.Distance(StringPoint1.position, Nock.position);
            float dist2 = Vector3.Distance(StringPoint2.position, Nock.position);

            // Example: a segment 0.5 long at rest and 0.75 long now gets Z scale 1.5, while X and
            // Y keep their values.
            StringPoint1.localScale = new Vector3(StringPoint1.localScale.x, StringPoint1.localScale.y, dist1 / _initialLength1);
            StringPoint2.localScale = new Vector3(StringPoint2.localScale.x, StringPoint2.localScale.y, dist2 / _initialLength2);
            _nocked = true;
        }

        private void OnRelease()
        {
            // The nock goes back to its recorded local position, and the same aim-and-scale step
            // is recomputed against it.
            Nock.localPosition = _nockInitialPosition;
            
            StringPoint1.LookAt(Nock);
            StringPoint2.LookAt(Nock);
            
            float dist1 = Vector3.Distance(StringPoint1.position, Nock.position);
            float dist2 = Vector3.Distance(StringPoint2.position, Nock.position);

            StringPoint1.localScale = new Vector3(StringPoint1.localScale.x, StringPoint1.localScale.y, dist1 / _initialLength1);
            StringPoint2.localScale = new Vector3(StringPoint2.localScale.x, StringPoint2.localScale.y, dist2 / _initialLength2);
            _nocked = false;
        }

        private void Update()
        {
            if (_nocked)
            {
                Nock.position = _owner.CharacterVisuals.RightHand.position;
                
                StringPoint1.LookAt(Nock);
                StringPoint2.LookAt(Nock);
                
                float dist1 = Vector3.Distance(StringPoint1.position, Nock.position);
                float dist2 = Vector3.Distance(StringPoint2.position, Nock.position);

                StringPoint1.localScale = new Vector3(StringPoint1.localScale.x, StringPoint1.localScale.y, dist1 / _initialLength1);
                StringPoint2.localScale = new Vector3(StringPoint2.localScale.x, StringPoint2.localScale.y, dist2 / _initialLength2);
            }
        }
    }
}
