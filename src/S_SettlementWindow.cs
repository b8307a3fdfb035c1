/*
 * Animates a window that starts open or closed at random, or always open when _canOnlyBeClosed is
 * set. A player entering its trigger closes it when it is open, and when it is closed may set off
 * a feces dump. Close only plays the animation; _isOpen changes through SetOpen, SetClosed or the
 * SetIsOpen methods.
 */
using UnityEngine;
using UnityEngine.VFX;

public class S_SettlementWindow : MonoBehaviour
{
    [SerializeField] private bool _canOnlyBeClosed;
    [SerializeField] private Animator _animator;

    [Header("Feces Effect")]
    [SerializeField] private VisualEffect _effect;
    [SerializeField] private Transform _effectTransform;

    private bool _isOpen;
    /// <summary>
    /// Raised by Close and by each successful dump. Once it is above 1, DumpFeces returns at once,
    /// as after one close and one dump.
    /// </summary>
    private int _closedCount = 0;

    void Start()
    {
        InitState();
    }

    private void InitState()
    {
        //50/50 chance for the window to be in the open state
        if (Random.Range(0, 2) == 0 || _canOnlyBeClosed)
        {
            SetOpen();
            return;
        }

        SetClosed();
    }

    public void SetOpen()
    {
        _isOpen = true;
        _animator.Play("Open");
    }

    public void SetClosed()
    {
        _isOpen = false;
        _animator.Play("Closed");
    }

    public void Close()
    {
        _animator.Play("Close");
        _closedCount++;
    }

    public void DumpFeces()
    {
        // Can only close 2 times, after that it must be opened
        if (_closedCount > 1)
        {
            return;
        }

        // 25% chance the feces will be dumped
        if (Random.value <= 0.25f)
        {
            _animator.SetTrigger("DumpFeces");
            _closedCount++;
        }
    }

    public void SetIsOpenToTrue()
    {
        _isOpen = true;
    }
    public void SetIsOpenToFalse()
    {
        _isOpen = false;
    }

    public void PlayEffect()
    {
        _effect.Play();
    }

    private void OnTriggerEnter(Collider other)
    {
        if (other.gameObject.CompareTag("Player"))
        {
            // Such a window starts open, so the first time the player enters, it closes.
            if (_canOnlyBeClosed && _closedCount == 0)
            {
                Close();
                return;
            }
            else
            {
                if (!_isOpen)
                {
                    DumpFeces();
                }
                else
                {
                    Close();
                }
            }
        }
    }
}
