/*
 * Relays the owning character's offhand start and end events to this visual's own UnityEvents,
 * subscribing in Init and unsubscribing on destroy. The null-conditional in OnDestroy covers a
 * visual destroyed before Init ran.
 */
using CyroRia.Characters;
using UnityEngine;
using UnityEngine.Events;

namespace CyroRia.Inventory
{
    public class S_MagicOffhandVisual : S_ItemVisual
    {
        public UnityEvent OnChannelStart;
        public UnityEvent OnChannelEnd;

        private S_Character _owner;

        public override void Init(S_Character owner)
        {
            base.Init(owner);
            
            _owner = owner;
            _owner.OnOffhandStart.AddListener(OnChannelStart.Invoke);
            _owner.OnOffhandEnd.AddListener(OnChannelEnd.Invoke);
        }

        void OnDestroy()
        {
            _owner?.OnOffhandStart.RemoveListener(OnChannelStart.Invoke);
            _owner?.OnOffhandEnd.RemoveListener(OnChannelEnd.Invoke);
        }
    }
}
