/*
 * Asset holding the data for one compendium entry: its category type, names, icon, rarity, tiered
 * description, camera and preview transforms, element prefab and unlocked flag. The character,
 * skill and weapon entry assets derive from it.
 */
using UnityEngine;

namespace CyroRia.Compendium
{
    [CreateAssetMenu(fileName = "CompendiumConfig", menuName = "Compendium/Config")]
    public class SO_CompendiumConfig : ScriptableObject
    {
        public ECompendiumConfigType Type;
        public string Name;
        public string Title;
        public Sprite Icon;
        public Rarity Rarity;
        public DescriptionTier[] Description;

        public Vector3 CompendiumCameraPosition;
        public Vector3 CompendiumCameraRotation;
        public bool ShouldBeNested = false;
        public Vector3 NestedPosition;
        public Vector3 NestedRotation;
        public bool ShouldUsePreviewObjectCustomTransform = false;
        public Vector3 PreviewObjectCustomPosition;
        public Vector3 PreviewObjectCustomRotation;
        public GameObject ElementPrefab;
        public bool IsUnlocked;
    }
}
