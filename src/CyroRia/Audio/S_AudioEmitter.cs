using UnityEngine;

namespace CyroRia.Audio
{
    /// <summary>
    /// Audio source placed on an item's visual. No code calls into it.
    /// </summary>
    public class S_AudioEmitter : MonoBehaviour
    {
    }
}
