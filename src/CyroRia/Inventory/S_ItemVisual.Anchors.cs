/*
 * Exposes three inspector-assigned anchor transforms as read-only properties, gives subclasses an
 * empty virtual Init hook that receives the owning character, and attaches buff visuals to this
 * item. A null buff visual is ignored. Any other is bound to this item through its S_VFX component
 * and then tracked in ActiveBuffVisuals.
 */
using CyroRia.Buffs;
using CyroRia.Characters;
using CyroRia.Combat;
using CyroRia.Inventory;
using CyroRia.Skills;
using CyroRia.VFX;
using UnityEngine;
using UnityEngine.Events;

namespace CyroRia.Inventory
{
    public partial class S_ItemVisual : S_BaseVisuals
    {
        [SerializeField]
        protected Transform vfxStart;
        [SerializeField]
        protected Transform vfxEnd;
        [SerializeField]
        protected Transform holsterAnchor;

        public Transform VFXStart
        {
            get { return vfxStart; }
        }

        public Transform VFXEnd
        {
            get { return vfxEnd; }
        }

        public Transform HolsterAnchor
        {
            get { return holsterAnchor; }
        }

        /// <summary>
        /// Does nothing here; subclasses such as S_MagicOffhandVisual override it to bind to the
        /// owner.
        /// </summary>
        public virtual void Init(S_Character owner)
        {

        }

        public override void AddBuffVisual(S_VFX buffVisual, S_BaseBuffInstance buffInstance)
        {
            if (buffVisual == null)
                return;

            buffVisual.GetComponent<S_VFX>().AddVFXToWeapon(this, buffInstance);
            ActiveBuffVisuals.Add(buffVisual);
        }
    }
}
