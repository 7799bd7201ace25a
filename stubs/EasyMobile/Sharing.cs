// Stand-in for EasyMobile's Sharing (the phone's share sheet): prints "[Share] text" and keeps the
// last shared text in Sharing.LastShared.
using System;
using StandIns;

namespace EasyMobile
{
    public static class Sharing
    {
        static Sharing()
        {
            LibraryState.Hook();
        }

        public static string LastShared;

        public static void ShareText(string text, string subject = "")
        {
            LastShared = text;
            Console.WriteLine("[Share] " + (string.IsNullOrEmpty(subject) ? "" : subject + ": ") + text);
        }

        internal static void ResetState()
        {
            LastShared = null;
        }
    }
}
