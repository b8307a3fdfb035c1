/*
 * Enemy drop that carries an inventory item. Activate runs the base position setup, then tints the
 * glow and epic particles, the trail and the material with the item's rarity color. It shows the
 * epic effect only for Unique items. When the base chase ends, the stored item goes to the
 * player's inventory. Dispose hands the object back through the VFX manager.
 */
using CyroRia.Characters;
using CyroRia.Inventory;
using CyroRia.VFX;
using UnityEngine;

public class S_ItemRewardDrop : S_EnemyDrop
{
    [SerializeField]
    private ParticleSystem glowSystem;
    [SerializeField]
    private ParticleSystem epicSystem;
    private S_InventoryItem targetItem;

    private Material matInst;


    public void Activate(S_InventoryItem item, Vector3 position)
    {
        Activate(position);

        // The material is cloned on first activation and reused afterwards, so the color change
        // stays off the original shared material.
        if (matInst == null)
        {
            matInst = new Material(rend.sharedMaterial);
            rend.sharedMaterial = matInst;
        }

        targetItem = item;

        // color de la bolita
        var main = glowSystem.main;
        Color c = S_ItemGenerator.GetRarityColor(item);
        main.startColor = new ParticleSystem.MinMaxGradient(c);

        main = epicSystem.main;
        main.startColor = new ParticleSystem.MinMaxGradient(c);

        matInst.SetColor("_Color", c);

        epicSystem.gameObject.SetActive(item.Rarity == Rarity.Unique);

        if (trailSystem != null)
        {
            var trail = trailSystem.trails;
            trail.colorOverLifetime = c * 0.4f;
        }
    }

    protected override void EndChasing()
    {
        base.EndChasing();
        S_Player_Character.AddInventoryItem(targetItem);
    }
    protected override void Dispose()
    {
        base.Dispose();
        S_VFXManager.DisposeItemDrop(gameObject);
    }
}
