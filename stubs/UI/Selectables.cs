// Stand-in for Unity's uGUI controls (UnityEngine.UI): Selectable, Button, InputField and ScrollRect.
// Button.Press is how the start taps a button: it runs onClick when the button can be clicked.
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Selectable : UIBehaviour
    {
        /// <summary>How the control shows its states (no visible effect here).</summary>
        public enum Transition
        {
            None,
            ColorTint,
            SpriteSwap,
            Animation
        }

        [SerializeField]
        private bool m_Interactable = true;

        [SerializeField]
        private Transition m_Transition = Transition.ColorTint;

        public bool interactable
        {
            get { return m_Interactable; }
            set { m_Interactable = value; }
        }

        public Transition transition
        {
            get { return m_Transition; }
            set { m_Transition = value; }
        }

        public virtual bool IsInteractable()
        {
            return m_Interactable;
        }
    }

    public class Button : Selectable
    {
        public class ButtonClickedEvent : UnityEvent
        {
        }

        [SerializeField]
        private ButtonClickedEvent m_OnClick = new ButtonClickedEvent();

        public ButtonClickedEvent onClick
        {
            get { return m_OnClick; }
            set { m_OnClick = value; }
        }

        /// <summary>
        /// A tap on the button: runs onClick if the button is active, enabled and interactable.
        /// Returns whether it ran.
        /// </summary>
        public bool Press()
        {
            if (!IsActive() || !IsInteractable())
            {
                return false;
            }
            m_OnClick.Invoke();
            return true;
        }
    }

    /// <summary>Text entry; the start's "type" command sets text.</summary>
    public class InputField : Selectable
    {
        [SerializeField]
        private string m_Text = string.Empty;

        public string text
        {
            get { return m_Text; }
            set { m_Text = value ?? string.Empty; }
        }
    }

    public class ScrollRect : UIBehaviour
    {
        [SerializeField]
        private RectTransform m_Content;

        /// <summary>The scrolled child whose anchoredPosition is the scroll offset.</summary>
        public RectTransform content
        {
            get { return m_Content; }
            set { m_Content = value; }
        }
    }
}
