/*
 * Drives one key of an on-screen keyboard. It shows either a sprite or its text value, toggles a
 * highlight object on selection, and on click forwards its value and key type to the keyboard. The
 * sent value comes from buttonValue: any string that parses as an int is kept as it is, and all
 * others are upper- or lower-cased according to this key's caps flag, which CapsLock toggles.
 * InitButton and OnValidate run the same setup. CapsLock recomputes the value and then refreshes
 * the label through UpdateUI.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class S_UI_VirtualKeyboardButton : MonoBehaviour
{
    private bool IsActive;

    [SerializeField] private TextMeshProUGUI buttonText;
    [SerializeField] private string buttonValue;
    [SerializeField] private Sprite buttonValueSprite;
    [SerializeField] private Image buttonImage;
    [SerializeField] private Button button;
    [SerializeField] private S_VirtualKeyboard virtualKeyboard;
    [SerializeField] private GameObject selected;
    /// <summary>
    /// The range limits keyType to 0 to 2 in the inspector. ClickButton passes it to AddCharacter
    /// unchanged.
    /// </summary>
    [Range(0, 2)]
    [SerializeField] private int keyType;

    private string newValue;
    private bool isCapsLock;
    /// <summary>
    /// Cached in Start, so the Transform property returns null until Start has run.
    /// </summary>
    private Transform _transform;

    public Transform Transform { get => _transform;  }

    internal void InitButton()
    {
        // Only integer strings skip case changes: "7" stays "7", while "a" becomes "A" when caps
        // is on.
        bool isNumber = int.TryParse(this.buttonValue, out int number);

        newValue = this.buttonValue;
        if (!isNumber)
        {
            if (isCapsLock)
            {
                newValue = this.buttonValue.ToUpper();
            }
            else
            {
                newValue = this.buttonValue.ToLower();
            }
        }

        // A sprite takes priority over text: the image is shown, and the label is cleared and
        // hidden.
        if (this.buttonValueSprite != null)
        {
            this.buttonImage.sprite = this.buttonValueSprite;
            this.buttonText.text = "";

            this.buttonImage.gameObject.SetActive(true);
            this.buttonText.gameObject.SetActive(false);
        }
        else
        {
            this.buttonImage.sprite = null;
            this.buttonText.text = newValue;

            this.buttonImage.gameObject.SetActive(false);
            this.buttonText.gameObject.SetActive(true);
        }
    }

    internal void Deselect()
    {
        selected.SetActive(false);
        IsActive = false;
    }

    internal void Select()
    {
        selected.SetActive(true);
        IsActive = true;
    }

    /// <summary>
    /// Unity calls this in the editor when inspector values load or change, so the key previews its
    /// label outside play mode. It repeats InitButton's steps.
    /// </summary>
    void OnValidate()
    {
        bool isNumber = int.TryParse(this.buttonValue, out int number);
        newValue = this.buttonValue;
        if (!isNumber)
        {
            if (isCapsLock)
            {
                newValue = this.buttonValue.ToUpper();
            }
            else
            {
                newValue = this.buttonValue.ToLower();
            }
        }

        if (this.buttonValueSprite != null)
        {
            this.buttonImage.sprite = this.buttonValueSprite;
            this.buttonText.text = "";

            this.buttonImage.gameObject.SetActive(true);
            this.buttonText.gameObject.SetActive(false);
        }
        else
        {
            this.buttonImage.sprite = null;
            this.buttonText.text = newValue;

            this.buttonImage.gameObject.SetActive(false);
            this.buttonText.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Sets value as the label unless a sprite is assigned, in which case value is not shown.
    /// </summary>
    void UpdateUI(string value)
    {
        if (this.buttonValueSprite != null)
        {
            this.buttonImage.sprite = this.buttonValueSprite;
            this.buttonText.text = "";

            this.buttonImage.gameObject.SetActive(true);
            this.buttonText.gameObject.SetActive(false);
        }
        else
        {
            this.buttonImage.sprite = null;
            this.buttonText.text = value;

            this.buttonImage.gameObject.SetActive(false);
            this.buttonText.gameObject.SetActive(true);
        }
    }

    // Start is called before the first frame update
    void Start()
    {
        _transform = transform;
    }

    public void ClickButton()
    {
        // Sends the value cased by the most recent InitButton, OnValidate or CapsLock call.
        this.virtualKeyboard.AddCharacter(newValue, keyType);
    }
    internal void CapsLock()
    {
        // The flag is flipped first so the value below is recomputed with the new state. Each key
        // keeps its own flag.
        isCapsLock = !isCapsLock;
        bool isNumber = int.TryParse(this.buttonValue, out int number);
        newValue = this.buttonValue;
        if (!isNumber)
        {
            if (isCapsLock)
            {
                newValue = this.buttonValue.ToUpper();
            }
            else
            {
                newValue = this.buttonValue.ToLower();
            }
        }

        UpdateUI(newValue);
    }

    /// <summary>
    /// Returns the raw inspector value, not the cased one that ClickButton sends.
    /// </summary>
    public string Value { get => buttonValue; }
    public Button Button { get => button; }
}
