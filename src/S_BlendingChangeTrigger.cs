/*
 * Turns blending layer changes into two UnityEvents, subscribing to
 * S_EnvironmentSettings.OnBlendingLayerChanged in Start and unsubscribing in OnDestroy.
 */
using CyroRia.Enviroment;
using UnityEngine;
using UnityEngine.Events;

public class S_BlendingChangeTrigger : MonoBehaviour
{
    public UnityEvent OnVisible;
    public UnityEvent OnInvisible;
    [SerializeField] private int _layerIndexTreshold;

    public void Start()
    {
        S_EnvironmentSettings.OnBlendingLayerChanged.AddListener(OnBlendingChange);
    }

    public void OnBlendingChange(int layerIndex)
    {
        // Strictly greater: with a threshold of 2, index 3 fires OnVisible while index 2 fires
        // OnInvisible.
        if (layerIndex > _layerIndexTreshold)
        {
            OnVisible.Invoke();
        }
        else
        {
            OnInvisible.Invoke();
        }
    }

    private void OnDestroy()
    {
        S_EnvironmentSettings.OnBlendingLayerChanged.RemoveListener(OnBlendingChange);
    }
}
