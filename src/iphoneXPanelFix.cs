/*
 * Stretches the attached RectTransform across the full screen width and over the vertical span of
 * the safe area; isIphoneX checks the device model against a fixed list.
 */
using UnityEngine;
using UnityEngine.UI;

public class iPhoneXPanelFix : MonoBehaviour
{
    private static string[] hardcodedDevices = { "iPhone10,3", "iPhone10,6", "iPhone11,2", "iPhone11,4", "iPhone11,6", "iPhone11,8" };

    private void Start()
    {
        RectTransform myRectTransform = GetComponent<RectTransform>();

        Vector2 minAnchor = new Vector2(32f / 750, 34f / 812);
        Vector2 maxAnchor = new Vector2(718f / 750, 768f / 812);

        // Anchors become the safe-area edges divided by the screen height; for example, a safe
        // area from 102 to 2334 px on a 2436 px screen gives about 0.042 to 0.958.
        minAnchor.y = Screen.safeArea.yMin / Screen.height;
        maxAnchor.y = Screen.safeArea.yMax / Screen.height;

        minAnchor.x = 0;
        maxAnchor.x = 1f;

        myRectTransform.anchorMin = minAnchor;
        myRectTransform.anchorMax = maxAnchor;
    }


    public static bool isIphoneX()
    {
        return System.Array.IndexOf(hardcodedDevices, SystemInfo.deviceModel) >= 0;
    }
}
