/*
 * Gives events a parameterless hook that builds an instance of the configured buff, with no skill
 * type and the player in both character slots, and applies it.
 */
using CyroRia.Buffs;
using CyroRia.Characters;
using UnityEngine;

namespace CyroRia.Enviroment
{
    public class S_AddBuffEvent : MonoBehaviour
    {
        [SerializeField] private SO_BaseBuff buffConfig;

        public void AddBuffToPlayer()
        {
            buffConfig.GetBuffInstance(SkillType.None, S_Player_Character.instance, S_Player_Character.instance).ApplyBuff();
        }
    }
}
