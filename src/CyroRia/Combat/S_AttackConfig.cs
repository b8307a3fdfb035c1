/*
 * Serializable settings for one attack: its name, the ordered subattacks that S_Attack cycles
 * through, the delay before Tick acts and the cooldown charged per attack; the copy constructor
 * copies each subattack.
 */
using System;

namespace CyroRia.Combat
{
	[Serializable]
	public class S_AttackConfig
	{
		public string Name;
		public S_SubattackConfig[] Subattacks;
		public float AttackDelay = 1.0f;
		public float AttackCooldown = 2.0f;
		public S_AttackConfig()
		{

		}
		public S_AttackConfig(S_AttackConfig original)
		{
			this.Name = original.Name;
			this.AttackDelay = original.AttackDelay;
			this.AttackCooldown = original.AttackCooldown;
			this.Subattacks = new S_SubattackConfig[original.Subattacks.Length];
			for (int i = 0; i < original.Subattacks.Length; i++)
			{
				this.Subattacks[i] = new S_SubattackConfig(original.Subattacks[i]);
			}
		}
	}
}
