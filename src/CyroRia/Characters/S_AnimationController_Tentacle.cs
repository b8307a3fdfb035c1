/*
 * Adds nothing to the base controller and behaves exactly like it.
 */
using UnityEngine;

namespace CyroRia.Characters
{
    public class S_AnimationController_Tentacle : S_AnimationController
    {

    }
}
