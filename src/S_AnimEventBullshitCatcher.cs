/*
 * Four public parameterless methods with empty bodies; calling any does nothing.
 */
using UnityEngine;

public class S_AnimEventBullshitCatcher : MonoBehaviour
{
    public void FMOD_Breath()
    {
    }

    public void PipeSmoke()
    {

    }

    public void MouthSmoke()
    {

    }

    public void Breathe()
    {

    }
}
