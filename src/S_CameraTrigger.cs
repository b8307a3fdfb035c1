/*
 * When a non-trigger collider tagged Player enters, sets the camera's target yaw, the environment
 * blend layer and the current world region, invokes triggerEvent, and shows the region name a
 * quarter second later.
 */
using CyroRia.Controllers;
using CyroRia.Enviroment;
using CyroRia.UI;
using CyroRia.World;
using System.Collections;
using UnityEngine;
using UnityEngine.Events;

public class S_CameraTrigger : MonoBehaviour
{
    [SerializeField]
    private float DesiredYRot;
    [SerializeField]
    private int DesiredBlendLevel;
    [SerializeField]
    private WorldRegions Region;

    public UnityEvent triggerEvent;

    private void OnTriggerEnter(Collider other)
    {
        // Trigger colliders are skipped, so a trigger volume tagged Player does not fire this.
        if (other.isTrigger == false && other.CompareTag("Player"))
        {
            S_CameraController.SetDesiredYRotation(DesiredYRot);
            S_EnvironmentSettings.SetDesiredBlendLayer(DesiredBlendLevel);
            S_WorldManager.SetCurrentRegion(Region);
            StartCoroutine(DelayedShow());
            triggerEvent.Invoke();
        }
    }

    IEnumerator DelayedShow()
    {
        yield return new WaitForSeconds(0.25f);
        S_UI_RegionNameCanvas.Show(Region);
    }
}
