// Stand-in for the TapticPlugin haptics plugin: logs each impact.
using UnityEngine;

namespace TapticPlugin
{
    public enum ImpactFeedback { Light, Medium, Heavy }

    public static class TapticManager
    {
        public static void Impact(ImpactFeedback feedback) { Debug.Log("Taptic: " + feedback); }
    }
}
