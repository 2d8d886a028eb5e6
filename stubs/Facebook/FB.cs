// Stand-in for the Facebook SDK (a sign-in/social service): plain, initializes at once and prints the app activation.
using System;

namespace Facebook.Unity
{
    public delegate void InitDelegate();

    public static class FB
    {
        public static bool IsInitialized { get; private set; }

        public static void Init(InitDelegate onInitComplete)
        {
            IsInitialized = true;
            if (onInitComplete != null)
            {
                onInitComplete();
            }
        }

        public static void ActivateApp()
        {
            Console.WriteLine("facebook: activate app");
        }
    }
}
