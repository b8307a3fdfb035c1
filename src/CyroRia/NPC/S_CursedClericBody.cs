/*
 * Blends an animation rig's weight so the body looks toward the player. Entering the trigger sets
 * the look target, and SetEnabled switches the effect on or off. While enabled with a target,
 * Update moves a look-at transform toward the player and raises the weight to 1. The weight falls
 * to 0 when disabled or once the player is beyond lookAtRange.
 */
using CyroRia.Controllers;
using UnityEngine;
using UnityEngine.Animations.Rigging;

namespace CyroRia.NPC
{
    public class S_CursedClericBody : MonoBehaviour
    {
        [SerializeField]
        private Rig controlRig;

        [SerializeField]
        private float lookAtRange = 15f;

        [SerializeField]
        private float turnSpeed = 1f;

        [SerializeField]
        private float weightSpeed = 1f;

        [SerializeField]
        private Transform targetLookAt;

        private Characters.S_Character lookAtCharacter;

        /// <summary>
        /// False by default, so nothing happens until SetEnabled(true) is called.
        /// </summary>
        bool _enabled;

        private void Start()
        {
            controlRig.weight = 0f;
        }

        private void OnTriggerEnter(Collider other)
        {
            if(other.isTrigger)
                return;
            if (other.CompareTag("Player"))
            {
                // There is no OnTriggerExit; the target is cleared only by the range check in
                // Update.
                lookAtCharacter = other.GetComponent<Characters.S_Character>();
            }
        }

        public void SetEnabled(bool newValue)
        {
            _enabled = newValue;
        }

        private void Update()
        {
            if(!_enabled)
            {
                if(controlRig.weight > 0f)
                {
                    controlRig.weight -= Time.deltaTime * weightSpeed;
                    if (controlRig.weight < 0f)
                        controlRig.weight = 0f;
                }
                return;
            }

            if (lookAtCharacter != null)
            {
                float distance = (lookAtCharacter.transform.position - transform.position).magnitude;
                
                // Each frame moves deltaTime times turnSpeed of the remaining gap; at 60 fps with
                // turnSpeed 1 that is about 1.7%.
                targetLookAt.position = Vector3.Lerp(targetLookAt.position, lookAtCharacter.transform.position, Time.deltaTime * turnSpeed);
                
                if(distance > lookAtRange)
                    lookAtCharacter = null;

                if(controlRig.weight < 1f)
                {
                    // With weightSpeed 1 the weight goes from 0 to 1 in about one second.
                    controlRig.weight += Time.deltaTime * weightSpeed;
                    if (controlRig.weight > 1f)
                        controlRig.weight = 1f;
                }
            }
            else
            {
                if (controlRig.weight > 0f)
                {
                    controlRig.weight -= Time.deltaTime * weightSpeed;
                    if (controlRig.weight < 0f)
                        controlRig.weight = 0f;
                }
            }
        }
    }
}
