/*
 * Places a particle effect on a weapon or on an anchor transform, and remembers the buff instance
 * it belongs to. Weapon placement stretches the emitter between two item anchors.
 * CreateMaterialInstances gives the effect its own material copies, so SetBlendLayer can change
 * them without touching the shared assets. CreateMaterialInstances must run before SetBlendLayer,
 * which reads the list it builds.
 */
using System.Collections.Generic;
using CyroRia;
using CyroRia.Buffs;
using CyroRia.Inventory;
using UnityEngine;

public class S_VFX : MonoBehaviour
{
    public S_BaseBuffInstance CurrentBuffInstance { get; private set; }
    
    [Tooltip("If true, the VFX will be anchored to an attachment point.")]
    [SerializeField]
    public bool Anchored;
    
    [SerializeField]
    public VFXAnchor anchor;
    
    [SerializeField]
    public ParticleSystem particleSys;

    private List<Material> _matInstances;

    public void AddVFXToWeapon(S_ItemVisual itemAnchors, S_BaseBuffInstance buffInstance)
    {
        CurrentBuffInstance = buffInstance;
        
        transform.SetParentAndSnap(itemAnchors.gameObject.transform);
    
        var start = itemAnchors.VFXStart;
        var end = itemAnchors.VFXEnd;
        
        // Centers the effect between VFXStart and VFXEnd, aligns its x axis with that line and
        // sets the shape radius to half the span; start (0,0,0) and end (2,0,0) give position
        // (1,0,0) and radius 1.
        transform.position = Vector3.Lerp(start.position, end.position, 0.5f);
        
        transform.right = end.position - start.position;
        
        var shapeModule = particleSys.shape;

        shapeModule.radius = Vector3.Distance(start.position, end.position) * 0.5f;
    }

    public void AddBuffVFXToAnchor(Transform anchor, S_BaseBuffInstance buffInstance)
    {
        CurrentBuffInstance = buffInstance;

        transform.SetParentAndSnap(anchor);
    }

    public void RemoveVFX()
    {
        Destroy(gameObject);
    }

    public void CreateMaterialInstances()
    {
        // Repeat calls return here, so copies already made are not copied again.
        if (_matInstances != null)
        {
            return;
        }

        _matInstances = new List<Material>();

        List<ParticleSystem> allParticleSystems = new List<ParticleSystem> { particleSys };
        ParticleSystem[] childParticleSystems = particleSys.GetComponentsInChildren<ParticleSystem>();

        foreach (ParticleSystem ps in childParticleSystems)
        {
            allParticleSystems.Add(ps);
        }

        foreach (ParticleSystem ps in allParticleSystems)
        {
            Renderer renderer = ps.GetComponent<Renderer>();
            Material mat = renderer.sharedMaterial;

            if (mat != null)
            {
                // Copies the material and assigns the copy back, so later property changes reach
                // only this renderer.
                mat = new Material(mat);
                renderer.sharedMaterial = mat;
                _matInstances.Add(mat);
            }
        }
    }

    public void SetBlendLayer(bool blendingRelevant, int layer)
    {
        for (int i = 0; i < _matInstances.Count; i++)
        {
            _matInstances[i].SetInt("_Blendable", blendingRelevant ? 1 : 0);
            _matInstances[i].SetInt("_BlendingLayer", layer);
        }
    }
}
