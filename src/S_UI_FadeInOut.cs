using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Fades a UI holder in and out on unscaled time, so it works while the game is paused. It fades
/// the CanvasGroup on the same object when there is one. Fading in activates the object; the end
/// of a fade-out deactivates it (pools treat an inactive entry as free) and raises the hide
/// listeners. OnShow is raised when the holder is fully shown.
/// </summary>
public class S_UI_FadeInOut : MonoBehaviour
{
    [SerializeField] private float _fadeInDuration = 0.25f;
    [SerializeField] private float _fadeOutDuration = 0.25f;
    [SerializeField, Range(0f, 1f)] private float _alphaThreshold = 0.5f;
    public UnityEvent OnShow = new UnityEvent();
    [SerializeField] private UnityEvent _onHide = new UnityEvent();

    private CanvasGroup _canvasGroup;
    private bool _initialised;
    private float _fadeValue;
    private bool _shown;
    // +1 fading in, -1 fading out, 0 at rest.
    private int _direction;
    // A fade waiting for its delay: +1 in, -1 out, 0 none.
    private int _pending;
    private float _delayLeft;
    // Seconds to stay fully shown before fading out by itself; negative when not in and out.
    private float _holdLeft = -1f;

    /// <summary>
    /// True while shown or fading in.
    /// </summary>
    public bool Visible { get { Initialise(); return _shown && gameObject.activeSelf; } }

    /// <summary>
    /// True once a fade-in passes the threshold, and through a whole fade-out until hidden.
    /// </summary>
    public bool AlphaAboveThreshold
    {
        get { Initialise(); return gameObject.activeSelf && _fadeValue > (_direction < 0 ? 0f : _alphaThreshold); }
    }

    public float FadeValue { get { Initialise(); return gameObject.activeSelf ? _fadeValue : 0f; } }

    private void Awake()
    {
        Initialise();
    }

    private void Initialise()
    {
        if (_initialised)
            return;
        _initialised = true;
        _canvasGroup = GetComponent<CanvasGroup>();
        _fadeValue = !gameObject.activeSelf ? 0f : _canvasGroup != null ? _canvasGroup.alpha : 1f;
        _shown = _fadeValue > 0f;
    }

    public void FadeIn()
    {
        Initialise();
        _pending = 0;
        _holdLeft = -1f;
        StartFadeIn();
    }

    public void FadeOut()
    {
        Initialise();
        _pending = 0;
        _holdLeft = -1f;
        StartFadeOut();
    }

    public void FadeInInstantly()
    {
        Initialise();
        _pending = 0;
        _holdLeft = -1f;
        Activate();
        _shown = true;
        _direction = 0;
        SetValue(1f);
        OnShow.Invoke();
    }

    public void FadeInWithDelay(float delay)
    {
        Initialise();
        _holdLeft = -1f;
        Schedule(1, delay);
    }

    public void FadeOutWithDelay(float delay)
    {
        Initialise();
        _holdLeft = -1f;
        if (!gameObject.activeSelf)
            return;
        Schedule(-1, delay);
    }

    /// <summary>
    /// Fades in, stays and fades out, all within the given seconds.
    /// </summary>
    public void FadeInAndOutOver(float seconds)
    {
        FadeInAndOutOverWithDelay(seconds, 0f);
    }

    public void FadeInAndOutOverWithDelay(float seconds, float delay)
    {
        Initialise();
        _holdLeft = Mathf.Max(0f, seconds - _fadeInDuration - _fadeOutDuration);
        Schedule(1, delay);
    }

    public void AddOnHideListener(UnityAction action)
    {
        _onHide.AddListener(action);
    }

    public void RemoveOnHideListener(UnityAction action)
    {
        _onHide.RemoveListener(action);
    }

    private void Schedule(int direction, float delay)
    {
        if (delay <= 0f)
        {
            _pending = 0;
            if (direction > 0) StartFadeIn(); else StartFadeOut();
            return;
        }
        // The object is activated at once so that its Update counts the delay down.
        Activate();
        _pending = direction;
        _delayLeft = delay;
    }

    private void StartFadeIn()
    {
        Activate();
        _shown = true;
        if (_fadeValue >= 1f)
        {
            if (_direction != 0)
            {
                _direction = 0;
                OnShow.Invoke();
            }
            return;
        }
        _direction = 1;
    }

    private void StartFadeOut()
    {
        _shown = false;
        if (!gameObject.activeSelf)
        {
            _direction = 0;
            _fadeValue = 0f;
            return;
        }
        _direction = -1;
    }

    private void Activate()
    {
        if (!gameObject.activeSelf)
        {
            SetValue(0f);
            gameObject.SetActive(true);
        }
    }

    private void SetValue(float value)
    {
        _fadeValue = Mathf.Clamp01(value);
        if (_canvasGroup != null)
            _canvasGroup.alpha = _fadeValue;
    }

    private void Update()
    {
        float dt = Time.unscaledDeltaTime;
        if (_pending != 0)
        {
            _delayLeft -= dt;
            if (_delayLeft > 0f)
                return;
            int pending = _pending;
            _pending = 0;
            if (pending > 0) StartFadeIn(); else StartFadeOut();
            return;
        }

        if (_direction > 0)
        {
            SetValue(_fadeInDuration > 0f ? _fadeValue + dt / _fadeInDuration : 1f);
            if (_fadeValue >= 1f)
            {
                _direction = 0;
                OnShow.Invoke();
            }
        }
        else if (_direction < 0)
        {
            SetValue(_fadeOutDuration > 0f ? _fadeValue - dt / _fadeOutDuration : 0f);
            if (_fadeValue <= 0f)
            {
                _direction = 0;
                gameObject.SetActive(false);
                _onHide.Invoke();
            }
        }
        else if (_shown && _holdLeft >= 0f)
        {
            _holdLeft -= dt;
            if (_holdLeft <= 0f)
            {
                _holdLeft = -1f;
                StartFadeOut();
            }
        }
    }
}
