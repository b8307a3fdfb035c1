/*
 * Contract for objects that react when a character hits them.
 */
namespace CyroRia.Combat
{
    public interface ITarget
    {
        void OnHit(CyroRia.Characters.S_Character instigator, DamageType dominantDamageType, SkillType skillType = SkillType.None);
    }
}
