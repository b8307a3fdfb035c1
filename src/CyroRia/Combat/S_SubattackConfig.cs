/*
 * Serializable settings for one step of an attack: damage ranges, reach, area, knockback, swing or
 * missile type, effects, camera shake and the buffs applied on hit.
 */
using System;
using CyroRia.Buffs;
using CyroRia.Stats;

namespace CyroRia.Combat
{
	[Serializable]
	public class S_SubattackConfig
	{
		public S_DamageRange[] DamageRanges;
		public float AttackRange = 2.0f;
		public float AreaOfEffect = 0f;
		public float AttackPushbackForce = 15.0f;
		public SwingType SwingType;
		public VFXEffect OverrideVFX = VFXEffect.None;
		public VFXEffect WindupVFX = VFXEffect.None;
		public MissileType MissileType = MissileType.None;
		public float ShakeIntensity;
		public SO_BaseBuff[] BuffsAppliedOnHit;
		public S_SubattackConfig()
		{
		}
		public S_SubattackConfig(S_SubattackConfig original)
		{
			// The original's DamageRanges must not be null. Each range is cloned, so changes to
			// the copy's ranges leave the original unchanged.
			S_DamageRange[] ranges = new S_DamageRange[original.DamageRanges.Length];
			for (int i = 0; i < original.DamageRanges.Length; i++)
			{
				ranges[i] = original.DamageRanges[i].Clone();
			}
			this.DamageRanges = ranges;
			this.AttackRange = original.AttackRange;
			this.AreaOfEffect = original.AreaOfEffect;
			this.AttackPushbackForce = original.AttackPushbackForce;
			this.MissileType = original.MissileType;
			this.SwingType = original.SwingType;
			this.OverrideVFX = original.OverrideVFX;
			this.WindupVFX = original.WindupVFX;
			this.ShakeIntensity = original.ShakeIntensity;
			// Only the array reference is copied, so the copy and the original share the same buff
			// array.
			this.BuffsAppliedOnHit = original.BuffsAppliedOnHit;
		}
	}
}
