// Stand-in for TextMeshPro (TMP_Text, TextMeshProUGUI, TMP_InputField, TMP_Dropdown): text kept and edited, nothing drawn.
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_TextInfo
    {
        public int lineCount;
    }

    public class TMP_Text : MaskableGraphic
    {
        [SerializeField] private string m_text = "";

        public virtual string text { get => m_text; set => m_text = value ?? ""; }

        // No layout: one line per explicit line break.
        public TMP_TextInfo textInfo => new TMP_TextInfo { lineCount = m_text.Length == 0 ? 0 : m_text.Split('\n').Length };
    }

    public class TextMeshProUGUI : TMP_Text { }

    public class TMP_InputField : Selectable
    {
        [Serializable] public class OnChangeEvent : UnityEvent<string> { }
        [Serializable] public class SubmitEvent : UnityEvent<string> { }
        [Serializable] public class SelectionEvent : UnityEvent<string> { }

        protected enum EditState { Continue, Finish }

        private static TMP_InputField s_Focused;

        [SerializeField] private string m_Text = "";
        [SerializeField] private OnChangeEvent m_OnValueChanged = new OnChangeEvent();
        [SerializeField] private SubmitEvent m_OnSubmit = new SubmitEvent();
        [SerializeField] private SelectionEvent m_OnSelect = new SelectionEvent();
        [SerializeField] private SelectionEvent m_OnDeselect = new SelectionEvent();
        private int m_CaretPosition;
        private bool m_Focused;

        public OnChangeEvent onValueChanged { get => m_OnValueChanged; set => m_OnValueChanged = value; }
        public SubmitEvent onSubmit { get => m_OnSubmit; set => m_OnSubmit = value; }
        public SelectionEvent onSelect { get => m_OnSelect; set => m_OnSelect = value; }
        public SelectionEvent onDeselect { get => m_OnDeselect; set => m_OnDeselect = value; }

        public string text
        {
            get => m_Text;
            set
            {
                value ??= "";
                m_CaretPosition = Math.Min(m_CaretPosition, value.Length);
                if (value == m_Text) return;
                m_Text = value;
                m_OnValueChanged.Invoke(m_Text);
            }
        }

        public int caretPosition { get => m_CaretPosition; set => m_CaretPosition = Math.Clamp(value, 0, m_Text.Length); }
        public bool isFocused => m_Focused;

        // At most one field is focused at a time, as only one can hold the keyboard.
        public void ActivateInputField()
        {
            // Focus and caret change at once; TMP's field only flags the request and activates in
            // its next LateUpdate.
            if (!gameObject.activeInHierarchy || !enabled || !interactable) return;
            if (s_Focused != null && s_Focused != this) s_Focused.DeactivateInputField();
            s_Focused = this;
            m_Focused = true;
            m_CaretPosition = m_Text.Length;
        }

        public void DeactivateInputField()
        {
            m_Focused = false;
            if (s_Focused == this) s_Focused = null;
        }

        private void OnDisable() => DeactivateInputField();

        public void MoveToEndOfLine(bool shift, bool ctrl) => m_CaretPosition = m_Text.Length;

        public override void OnSelect(BaseEventData eventData)
        {
            ActivateInputField();
            m_OnSelect.Invoke(m_Text);
        }

        public override void OnDeselect(BaseEventData eventData)
        {
            DeactivateInputField();
            m_OnDeselect.Invoke(m_Text);
        }

        // One key of single-line editing: Enter submits, Escape leaves, Backspace/Delete/arrows edit, a character is inserted.
        protected virtual EditState KeyPressed(Event evt)
        {
            switch (evt.keyCode)
            {
                case KeyCode.Return:
                case KeyCode.KeypadEnter:
                    DeactivateInputField();
                    m_OnSubmit.Invoke(m_Text);
                    return EditState.Finish;
                // Leaves the edited text as it is; TMP's field by default restores the text it
                // held when editing began.
                case KeyCode.Escape:
                    DeactivateInputField();
                    return EditState.Finish;
                // No selection is kept, so Backspace and Delete remove one character beside the
                // caret; TMP's field removes the selection when there is one.
                case KeyCode.Backspace:
                    if (m_CaretPosition > 0)
                    {
                        int at = --m_CaretPosition;
                        text = m_Text.Remove(at, 1);
                    }
                    return EditState.Continue;
                case KeyCode.Delete:
                    if (m_CaretPosition < m_Text.Length) text = m_Text.Remove(m_CaretPosition, 1);
                    return EditState.Continue;
                case KeyCode.LeftArrow:
                    caretPosition = m_CaretPosition - 1;
                    return EditState.Continue;
                case KeyCode.RightArrow:
                    caretPosition = m_CaretPosition + 1;
                    return EditState.Continue;
                case KeyCode.Home:
                    m_CaretPosition = 0;
                    return EditState.Continue;
                case KeyCode.End:
                    m_CaretPosition = m_Text.Length;
                    return EditState.Continue;
            }
            char c = evt.character;
            if (c == '\n' || c == '\r') return KeyPressed(new Event { keyCode = KeyCode.Return });
            if (c != '\0' && !char.IsControl(c))
            {
                int at = m_CaretPosition;
                string inserted = m_Text.Insert(at, c.ToString());
                m_CaretPosition = at + 1;
                text = inserted;
            }
            return EditState.Continue;
        }

        // Host: types each character at the caret as key presses would.
        public void TypeText(string characters)
        {
            foreach (char c in characters ?? "") KeyPressed(new Event { character = c });
        }

        // Host: presses Enter (submits the text).
        public void PressEnter() => KeyPressed(new Event { keyCode = KeyCode.Return });
    }

    public class TMP_Dropdown : Selectable
    {
        [SerializeField] private int m_Value;

        /// <summary>
        /// Stores any number without clamping to the options or invoking an event, unlike
        /// TMP_Dropdown, which clamps and calls onValueChanged on a change.
        /// </summary>
        public int value { get => m_Value; set => m_Value = value; }
    }
}
