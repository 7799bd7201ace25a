// Stand-in for Canvas Flow (P7.CanvasFlow): a Storyboard presents its initial CanvasController, and
// the controller dismisses itself, with the will/did appear/disappear callbacks in that order. Here
// the controller is an inactive object of the scene that presenting activates.
using System;
using StandIns;
using UnityEngine;

namespace P7.CanvasFlow
{
    public class CanvasController : MonoBehaviour
    {
        private int presentation;

        /// <summary>The storyboard that presented this controller; null while not presented.</summary>
        public Storyboard storyboard { get; private set; }

        public bool IsPresented
        {
            get { return storyboard != null; }
        }

        protected virtual void Start()
        {
        }

        protected virtual void CanvasWillAppear()
        {
        }

        protected virtual void CanvasDidAppear()
        {
        }

        protected virtual void CanvasWillDisappear()
        {
        }

        protected virtual void CanvasDidDisappear()
        {
        }

        internal void PresentFrom(Storyboard owner)
        {
            storyboard = owner;
            int shown = ++presentation;
            gameObject.SetActive(true);
            CanvasWillAppear();
            // The appear transition takes a frame; a dismissal before then cancels the "did appear".
            NextFrame.Run(() =>
            {
                if (presentation == shown && IsPresented)
                {
                    CanvasDidAppear();
                }
            });
        }

        /// <summary>Closes this controller: will-disappear, deactivate, did-disappear, then completion.</summary>
        public void DismissCanvasController(bool animated = true, Action completion = null)
        {
            if (!IsPresented)
            {
                return;
            }
            CanvasWillDisappear();
            presentation++;
            gameObject.SetActive(false);
            storyboard = null;
            CanvasDidDisappear();
            if (completion != null)
            {
                completion();
            }
        }
    }

    public class Storyboard : MonoBehaviour
    {
        /// <summary>The controller shown when the storyboard is presented (set by the scene).</summary>
        public CanvasController initialCanvasController;

        public bool IsPresented
        {
            get { return initialCanvasController != null && initialCanvasController.storyboard == this; }
        }

        /// <summary>Shows the initial controller; nothing happens while it is already shown.</summary>
        public void Present()
        {
            if (initialCanvasController == null || initialCanvasController.IsPresented)
            {
                return;
            }
            initialCanvasController.PresentFrom(this);
        }
    }
}
