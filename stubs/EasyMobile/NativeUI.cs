// Stand-in for EasyMobile's NativeUI (the phone's native alert dialogs). An alert prints
// "[Alert] title: message" and stays in NativeUI.LastAlert until answered; the start answers it
// with AlertPopup.Answer(buttonIndex), which raises OnComplete like a tap on that button.
using System;
using StandIns;

namespace EasyMobile
{
    public static class NativeUI
    {
        static NativeUI()
        {
            LibraryState.Hook();
        }

        /// <summary>The most recent alert shown (answered or not); null if none.</summary>
        public static AlertPopup LastAlert;

        public class AlertPopup
        {
            internal AlertPopup(string title, string message, string[] buttons)
            {
                Title = title;
                Message = message;
                Buttons = buttons;
                IsShowing = true;
            }

            public string Title { get; private set; }
            public string Message { get; private set; }

            /// <summary>Button labels, left to right; index 0 is the first.</summary>
            public string[] Buttons { get; private set; }

            public bool IsShowing { get; private set; }

            /// <summary>Raised with the index of the tapped button.</summary>
            public event Action<int> OnComplete;

            /// <summary>Taps button buttonIndex: closes the alert and raises OnComplete. Ignored once closed.</summary>
            public void Answer(int buttonIndex)
            {
                if (!IsShowing)
                {
                    return;
                }
                IsShowing = false;
                Console.WriteLine("[Alert] answered: " + (buttonIndex >= 0 && buttonIndex < Buttons.Length ? Buttons[buttonIndex] : buttonIndex.ToString()));
                if (OnComplete != null)
                {
                    OnComplete(buttonIndex);
                }
            }
        }

        private static AlertPopup Show(string title, string message, params string[] buttons)
        {
            Console.WriteLine("[Alert] " + title + ": " + message + " [" + string.Join(" | ", buttons) + "]");
            LastAlert = new AlertPopup(title, message, buttons);
            return LastAlert;
        }

        /// <summary>An alert with a single OK button.</summary>
        public static AlertPopup Alert(string title, string message)
        {
            return Show(title, message, "OK");
        }

        public static AlertPopup ShowTwoButtonAlert(string title, string message, string button1, string button2)
        {
            return Show(title, message, button1, button2);
        }

        internal static void ResetState()
        {
            LastAlert = null;
        }
    }
}
