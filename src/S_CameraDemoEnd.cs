/*
 * Once the completion canvas allows the demo camera pan, switches to a virtual camera, shows the
 * mannequin, makes the player invulnerable, unsubscribes the player's skills, hides the player and
 * plays the timeline.
 */
using CyroRia.Characters;
using CyroRia.UI;
using UnityEngine;
using UnityEngine.Playables;

public class S_CameraDemoEnd : MonoBehaviour
{
    [SerializeField] private GameObject _virtualCamera;
    [SerializeField] private PlayableDirector _director;
    [SerializeField] private S_Mannequin _mannequin;


    void Start()
    {
        S_UI_CompletionThanksCanvas.OnCanPanCameraDemo.AddListener(StartCameraPan);
        // The virtual camera stays off until the pan starts.
        _virtualCamera.SetActive(false);
    }

    private void StartCameraPan()
    {
        _virtualCamera.SetActive(true);
        _mannequin.gameObject.SetActive(true);
        S_Player_Character.instance.Stats.SetInvulnerable(true);
        S_Player_Character.instance.Skills.UnsubscribeAllSkills();
        S_Player_Character.instance.gameObject.SetActive(false);
        _director.Play();
    }
}
