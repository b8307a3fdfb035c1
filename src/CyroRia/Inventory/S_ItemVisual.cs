/*
 * Adds editor-set scales and an audio emitter to the item visual, exposed through read-only
 * properties; both scales default to one.
 */
using CyroRia.Audio;
using UnityEngine;

namespace CyroRia.Inventory
{
    public partial class S_ItemVisual
    {
        [SerializeField] private Vector3 _preferredScale = Vector3.one;
        [SerializeField] private Vector3 _stackingModeScale = Vector3.one;
        [SerializeField] private S_AudioEmitter _audioEmitter;
        public Vector3 PreferredScale => _preferredScale;
        public S_AudioEmitter AudioEmitter => _audioEmitter;
        public Vector3 StackingModeScale => _stackingModeScale;
    }
}
