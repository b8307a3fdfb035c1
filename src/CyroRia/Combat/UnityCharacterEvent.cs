/*
 * Event type whose listeners each receive one S_Character argument.
 */
using CyroRia.Characters;
using UnityEngine.Events;

namespace CyroRia.Combat
{
    public class UnityCharacterEvent : UnityEvent<S_Character> { }
}
