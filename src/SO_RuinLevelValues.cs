/*
 * Stores designer-set tuning values for ten numbered levels as a ScriptableObject asset. Each
 * private serialized field is edited in the inspector under its level header and exposed only
 * through a matching get-only property, so code never writes these values at runtime.
 */
using UnityEngine;

/// <summary>
/// Adds an entry under Scriptable Objects in the Assets create menu, so new instances of this asset
/// can be made in the editor.
/// </summary>
[CreateAssetMenu(fileName = "SO_RuinLevelValues", menuName = "Scriptable Objects/SO_RuinLevelValues")]
public class SO_RuinLevelValues : ScriptableObject
{
    [Header("Level 1")]
    [SerializeField] private float _enemiesHpAddPercent;
    [Header("Level 2")]
    [SerializeField] private float _enemiesDamageAddPercent;
    [Header("Level 3")]
    [SerializeField] private bool _elitesPromotion;
    [Header("Level 4")]
    [SerializeField] private float _lessGoldPercent;
    /// <summary>
    /// A Header attribute labels every field after it up to the next header, so this field is also
    /// grouped under Level 4.
    /// </summary>
    [SerializeField] private float _lessLootPercent;
    [Header("Level 5")]
    [SerializeField] private int _lessSkill;
    [Header("Level 6")]
    [SerializeField] private float _shopPricesIncrament;
    [Header("Level 7")]
    [SerializeField] private float _lowerDarknessLimit;
    [Header("Level 8")]
    [SerializeField] private float _lessXpPercent;
    [Header("Level 9")]
    [SerializeField] private bool _harderBoss;

    [Header("Level 10")]
    [SerializeField] private float _harderDarknessPercent;
    /// <summary>
    /// Grouped under Level 10 together with the field above it.
    /// </summary>
    [SerializeField] private bool _darknessBoss;

    /// <summary>
    /// None of these properties has a setter, so the asset's values can only be changed in the
    /// inspector.
    /// </summary>
    public float EnemiesHpAddPercent => _enemiesHpAddPercent;
    public float EnemiesDamageAddPercent => _enemiesDamageAddPercent;
    public bool ElitesPromotion => _elitesPromotion;
    public float LessGoldPercent => _lessGoldPercent;
    public float LessLootPercent => _lessLootPercent;
    public int LessSkill => _lessSkill;
    public float ShopPricesIncrament => _shopPricesIncrament;
    public float LowerDarknessLimit => _lowerDarknessLimit;
    public float LessXpPercent => _lessXpPercent;
    public bool HarderBoss => _harderBoss;
    public float HarderDarknessPercent => _harderDarknessPercent;
    public bool DarknessBoss => _darknessBoss;
}
