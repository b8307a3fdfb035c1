// Stand-in for UnityEngine's AudioClip: an asset reference only, no sound.
namespace UnityEngine
{
    public class AudioClip : Object { }
}
