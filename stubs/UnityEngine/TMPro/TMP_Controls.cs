// Stand-in for the TextMesh Pro package: TMP_InputField and TMP_Dropdown; they hold their text, options and value and raise their events on change.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_InputField : Selectable, IBeginDragHandler, IDragHandler, IPointerClickHandler, ISubmitHandler, ICancelHandler
    {
        /// <summary>
        /// These enums keep only the Standard and Password members of the package's enums, with the
        /// package's numbers, so other content and input types can't be chosen.
        /// </summary>
        public enum ContentType { Standard = 0, Password = 7 }
        public enum InputType { Standard = 0, Password = 2 }

        [Serializable] public class SubmitEvent : UnityEvent<string> { }
        [Serializable] public class OnChangeEvent : UnityEvent<string> { }
        [Serializable] public class SelectionEvent : UnityEvent<string> { }

        [SerializeField] protected TMP_Text m_TextComponent;
        [SerializeField] protected Graphic m_Placeholder;
        [SerializeField] private ContentType m_ContentType = ContentType.Standard;
        [SerializeField] private InputType m_InputType = InputType.Standard;
        [SerializeField] private char m_AsteriskChar = '*';
        [SerializeField] private int m_CharacterLimit;
        [SerializeField] private SubmitEvent m_OnEndEdit = new SubmitEvent();
        [SerializeField] private SubmitEvent m_OnSubmit = new SubmitEvent();
        [SerializeField] private SelectionEvent m_OnSelect = new SelectionEvent();
        [SerializeField] private SelectionEvent m_OnDeselect = new SelectionEvent();
        [SerializeField] private OnChangeEvent m_OnValueChanged = new OnChangeEvent();
        [SerializeField] protected string m_Text = string.Empty;
        [SerializeField] private bool m_RestoreOriginalTextOnEscape = true;

        private bool m_Focused;
        private string m_OriginalText = "";

        public bool wasCanceled { get; private set; }

        public string text
        {
            get { return m_Text; }
            set { SetText(value); }
        }

        protected void SetText(string value, bool sendCallback = true)
        {
            if (value == null)
                value = "";
            if (m_CharacterLimit > 0 && value.Length > m_CharacterLimit)
                value = value.Substring(0, m_CharacterLimit);
            if (m_Text == value)
                return;
            m_Text = value;
            UpdateLabel();
            if (sendCallback)
                m_OnValueChanged.Invoke(m_Text);
        }

        protected void UpdateLabel()
        {
            if (m_TextComponent != null)
                m_TextComponent.text = m_InputType == InputType.Password || m_ContentType == ContentType.Password ? new string(m_AsteriskChar, m_Text.Length) : m_Text;
            if (m_Placeholder != null)
                m_Placeholder.enabled = string.IsNullOrEmpty(m_Text);
        }

        /// <summary>
        /// Focus takes effect at once here, while the package's ActivateInputField only marks the
        /// field and activates it on a later update. No keyboard input is read in this stub, so the
        /// text changes only through text or SetText.
        /// </summary>
        public void ActivateInputField()
        {
            if (!IsActive() || !IsInteractable() || m_Focused)
                return;
            m_Focused = true;
            wasCanceled = false;
            m_OriginalText = m_Text;
        }

        public void DeactivateInputField(bool clearSelection = false)
        {
            if (!m_Focused)
                return;
            m_Focused = false;
            if (wasCanceled && m_RestoreOriginalTextOnEscape)
                SetText(m_OriginalText);
            m_OnEndEdit.Invoke(m_Text);
        }

        public override void OnSelect(BaseEventData eventData)
        {
            base.OnSelect(eventData);
            m_OnSelect.Invoke(m_Text);
            ActivateInputField();
        }

        public override void OnDeselect(BaseEventData eventData)
        {
            DeactivateInputField();
            base.OnDeselect(eventData);
            m_OnDeselect.Invoke(m_Text);
        }

        /// <summary>
        /// Dragging does nothing in this stub; in the package it selects text.
        /// </summary>
        public virtual void OnBeginDrag(PointerEventData eventData) { }
        public virtual void OnDrag(PointerEventData eventData) { }
        public virtual void OnPointerClick(PointerEventData eventData) { if (eventData.button == PointerEventData.InputButton.Left) ActivateInputField(); }

        public virtual void OnSubmit(BaseEventData eventData)
        {
            if (!IsActive() || !IsInteractable())
                return;
            if (!m_Focused)
            {
                ActivateInputField();
                return;
            }
            m_OnSubmit.Invoke(m_Text);
            DeactivateInputField();
        }

        public virtual void OnCancel(BaseEventData eventData)
        {
            if (!m_Focused)
                return;
            wasCanceled = true;
            DeactivateInputField();
        }
    }
}
