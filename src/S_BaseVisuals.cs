/*
 * Keeps the list of buff effects shown on this object. Adding a visual anchors it to this
 * transform for one buff instance and records it. Removal either finds the entry by that buff
 * instance or clears every entry.
 */
using CyroRia.Buffs;
using System.Collections.Generic;
using UnityEngine;

public class S_BaseVisuals : MonoBehaviour
{
    public List<S_VFX> ActiveBuffVisuals = new List<S_VFX>();

    public virtual void AddBuffVisual(S_VFX buffVisual, S_BaseBuffInstance buffInstance)
    {
        // A null visual is ignored, so it is never added to the list.
        if (buffVisual == null)
        {
            return;
        }

        buffVisual.GetComponent<S_VFX>().AddBuffVFXToAnchor(transform, buffInstance);
        ActiveBuffVisuals.Add(buffVisual);
    }

    public virtual void RemoveBuffVisual(S_BaseBuffInstance buffInstance)
    {
        for (int i = 0; i < ActiveBuffVisuals.Count; i++)
        {
            if (ActiveBuffVisuals[i].CurrentBuffInstance == buffInstance)
            {
                ActiveBuffVisuals[i].GetComponent<S_VFX>().RemoveVFX();
                ActiveBuffVisuals.RemoveAt(i);

                // Stops at the first match, so one visual is removed per call, and the loop does
                // not continue over the list after RemoveAt has shifted it.
                break;
            }
        }
    }

    public virtual void RemoveAllBuffVisuals()
    {
        for (int i = 0; i < ActiveBuffVisuals.Count; i++)
        {
            ActiveBuffVisuals[i].GetComponent<S_VFX>().RemoveVFX();
        }

        ActiveBuffVisuals.Clear();
    }
}
