// Stand-in for MagneticScrollView's MagneticScrollRect: a list whose elements (the children of its
// content, by sibling order) snap so that one is selected. ScrollTo selects an element at once and
// raises onSelectionChange; onDelaySelectionChange follows when the scroll has settled (next Update).
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace MagneticScrollView
{
    public class MagneticScrollRect : UIBehaviour
    {
        public class SelectionChangeEvent : UnityEvent<GameObject>
        {
        }

        /// <summary>Parent of the elements; this object's own transform when unset.</summary>
        public Transform content;

        public UnityEvent<GameObject> onSelectionChange = new SelectionChangeEvent();
        public UnityEvent<GameObject> onDelaySelectionChange = new SelectionChangeEvent();

        [SerializeField]
        private int currentSelectedIndex;

        private bool settling;

        public int CurrentSelectedIndex
        {
            get { return currentSelectedIndex; }
        }

        private Transform Content
        {
            get { return content != null ? content : transform; }
        }

        private GameObject ElementAt(int index)
        {
            return index >= 0 && index < Content.childCount ? Content.GetChild(index).gameObject : null;
        }

        /// <summary>Scrolls to the element at index (kept within the list) and selects it.</summary>
        public void ScrollTo(int index)
        {
            int count = Content.childCount;
            if (count == 0)
            {
                return;
            }
            index = Mathf.Clamp(index, 0, count - 1);
            if (index == currentSelectedIndex)
            {
                return;
            }
            currentSelectedIndex = index;
            onSelectionChange.Invoke(ElementAt(index));
            settling = true;
        }

        /// <summary>A swipe to the next element.</summary>
        public void ScrollNext()
        {
            ScrollTo(currentSelectedIndex + 1);
        }

        private void Update()
        {
            if (settling)
            {
                settling = false;
                onDelaySelectionChange.Invoke(ElementAt(currentSelectedIndex));
            }
        }
    }
}
