/*
 * Stoppable pooled effect that also stores a VFXAnchor in Anchor.
 */
using UnityEngine;

namespace CyroRia.VFX
{
    public class S_VFX_AttachableEffect : S_VFX_StoppableEffect
    {
        public VFXAnchor Anchor;
    }
}
