// Stand-in for the Facebook SDK (Facebook.Unity.FB): logs each call.
using System;
using UnityEngine;

namespace Facebook.Unity
{
    public static class FB
    {
        public static bool IsInitialized { get; private set; }

        public static void Init(Action onInitComplete)
        {
            IsInitialized = true;
            Debug.Log("FB: Init");
            onInitComplete();
        }

        public static void ActivateApp() { Debug.Log("FB: ActivateApp"); }
    }
}
