/*
 * Sets up two cameras that render into 512x512 render textures, one cleared to black and one
 * cleared to white, and publishes them globally as _DecalTexAdd and _DecalTexMul. Init must run
 * before Update, because it assigns the textures and points the rig straight down. Each frame
 * Update can move the rig above the player and then publishes its position together with camAdd's
 * orthographic size.
 */
using CyroRia.Characters;
using CyroRia.Combat;
using CyroRia.PlayerInput;
using UnityEngine;

namespace CyroRia.Controllers
{
    public class S_DecalCamera : MonoBehaviour
    {
        [SerializeField] private Camera camAdd;
        [SerializeField] private Camera camMul;
        [SerializeField] private bool followPlayer;
        
        private Vector3 _lastUpdatedPos;

        public void Init()
        {
            camAdd.clearFlags = CameraClearFlags.SolidColor;
            camAdd.backgroundColor = Color.black;
            RenderTexture rtAdd = new RenderTexture(512, 512, 16);
            rtAdd.name = "DecalsAddRT";
            camAdd.targetTexture = rtAdd;
            Shader.SetGlobalTexture("_DecalTexAdd", rtAdd);

            camMul.clearFlags = CameraClearFlags.SolidColor;
            camMul.backgroundColor = Color.white;
            RenderTexture rtMul = new RenderTexture(512, 512, 16);
            rtMul.name = "DecalsMulRT";
            camMul.targetTexture = rtMul;
            Shader.SetGlobalTexture("_DecalTexMul", rtMul);
            // An X rotation of 90 points the cameras straight down.
            transform.rotation = Quaternion.Euler(90, 0, 0);
            // Because this starts at the origin, the first follow move happens once the tracked
            // point is more than 2 units from it.
            _lastUpdatedPos = Vector3.zero;
        }

        void Update()
        {
            if (followPlayer && S_Player_Character.instance != null)
            {
                var pos = S_Player_Character.instance.transform.position + Vector3.up * 65;
                // A sqrMagnitude above 4 means the rig moves only after the point 65 units above
                // the player has drifted more than 2 units. Between those moves it holds still.
                if ((pos - _lastUpdatedPos).sqrMagnitude > 4)
                {
                    _lastUpdatedPos = pos;
                    if (S_Player_Character.instance != null)
                    {
                        transform.position = pos;
                    }
                }
            }
            // The position goes in xyz and camAdd's orthographic size in w. This is sent every
            // frame, even when not following.
            Shader.SetGlobalVector("_DecalOrigin", new Vector4(transform.position.x, transform.position.y, transform.position.z, camAdd.orthographicSize));
        }
    }
}
