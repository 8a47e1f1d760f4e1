/*
 * Sets the camera's viewport rectangle at Start so it lines up horizontally with a UI
 * RectTransform on screens whose aspect ratio differs from the reference 9:16 layout. It measures
 * the target's width and anchored X in pixels for a 9:16 content area, converts the target's left
 * edge to a viewport fraction, and divides the constant viewport width by the aspect ratio; Y and
 * height keep their constants.
 */
using UnityEngine;

public class BlurCameraResizer : MonoBehaviour
{
    private const float ORIGIN_W = 1080;
    private const float ORIGIN_H = 1920;
    private const float VIEWPORT_X = 0.119f;
    private const float VIEWPORT_W = 0.76f;
    private const float VIEWPORT_Y = 0.375f;
    private const float VIEWPORT_H = 0.383f;
    private const float VIEWPORT_SCREEN_RATIO = 0.5625f;

    [SerializeField] private GameObject resizeToThisObject;
    private float ratio1vsratio2 = 1;
    private Camera cam;
    private float currentScreenRatio;
    private RectTransform targetObjectRect;
    private float adjustedGameContentHeight, adjustedObjectHeight, adjustedObjectY, deltaYbottomOrigin;
    private float adjustedGameContentWidth, adjustedObjectWidth, adjustedObjectX, deltaXleftOrigin;

    private float newViewPort_Y = 0.36f;
    private float newViewPort_H = 0.53f;
    private float newViewPort_X = 0.36f;
    private float newViewPort_W = 0.53f;

    public void Start()
    {
        // Only X and width are recomputed below; Y and height keep these constant values.
        newViewPort_Y = VIEWPORT_Y;
        newViewPort_H = VIEWPORT_H;
        newViewPort_X = VIEWPORT_X;
        newViewPort_W = VIEWPORT_W;
        cam = GetComponent<Camera>();
        targetObjectRect = resizeToThisObject.GetComponent<RectTransform>();

        currentScreenRatio = (float)Screen.width / Screen.height;
        // For example, a 1080x2340 screen has a ratio of 0.4615, which gives 0.4615 / 0.5625 ≈
        // 0.8205.
        ratio1vsratio2 = currentScreenRatio / VIEWPORT_SCREEN_RATIO;
        Log.l("P1/P2: " + ratio1vsratio2);

        // This simplifies to Screen.height * 0.5625, the width of a 9:16 area at this screen
        // height; for 2340 that is 1316.25.
        adjustedGameContentWidth = Screen.width / ratio1vsratio2;
        Log.l("Real W: " + Screen.width + " Adjusted W: " + adjustedGameContentWidth);

        // This scales reference units to pixels: a rect 600 units wide becomes 600 * 1316.25 /
        // 1080 = 731.25.
        adjustedObjectWidth = adjustedGameContentWidth / ORIGIN_W * targetObjectRect.rect.width;
        Log.l("Real Target W: " + targetObjectRect.rect.width + " Adjusted Target W: " + adjustedObjectWidth);

        adjustedObjectX = adjustedGameContentWidth / ORIGIN_W * targetObjectRect.anchoredPosition.x;
        Log.l("Real Target X: " + targetObjectRect.anchoredPosition.x + " Adjusted Target X: " + adjustedObjectX);

        // Treats anchoredPosition.x as an offset from the screen center. With X = 0 this gives 540
        // - 365.625 = 174.375, which is 0.1615 as a viewport fraction.
        deltaXleftOrigin = Screen.width / 2f + adjustedObjectX - adjustedObjectWidth / 2;
        newViewPort_X = 1.0f / Screen.width * deltaXleftOrigin;
        Log.l("X from left: " + deltaXleftOrigin + " Adjusted final X: " + newViewPort_X);

        // With ratio 0.8205 this gives 0.76 / 0.8205 ≈ 0.926.
        newViewPort_W = VIEWPORT_W / ratio1vsratio2;

        cam.rect = new Rect(newViewPort_X, newViewPort_Y, newViewPort_W, newViewPort_H);
    }
}
