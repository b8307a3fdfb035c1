/*
 * Picks one clip at random; Random.Range excludes the upper bound.
 */
using UnityEngine;

public static class ExtensionsAudio
{
    public static AudioClip GetRandomClip(this AudioClip[] clips)
    {
        int i = Random.Range(0, clips.Length);
        return clips[i];
    }
}
