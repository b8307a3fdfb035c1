/*
 * Declares an enemy type that adds nothing to its base enemy behaviour.
 */
using CyroRia.Characters;
using UnityEngine;


namespace CyroRia.Characters
{
	public class S_Character_Enemy_Tentacle : S_Character_EnemyBase
	{
	}
}
