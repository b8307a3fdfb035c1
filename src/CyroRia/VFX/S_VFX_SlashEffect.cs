/*
 * Timed slash effect that sets the graph's Range, plus Flipped and Allied where they are exposed,
 * before playing.
 */
using UnityEngine;

namespace CyroRia.VFX
{
    public class S_VFX_SlashEffect : S_VFX_TimedEffect
    {
        public void Play(Direction desiredDirection, float radius, bool allied)
        {
            if (_effect != null)
            {
                _effect.SetFloat("Range", radius);

                if (_effect.HasBool("Flipped"))
                {
                    // Flipped is false only for CounterClockwise; every other direction sets it to
                    // true.
                    _effect.SetBool("Flipped", desiredDirection == Direction.CounterClockwise ? false : true);
                }
                
                if (_effect.HasBool("Allied"))
                {
                    _effect.SetBool("Allied", allied);
                }
            }            
            
            base.Play();
        }
    }
}
