/*
 * Each entry holds three floats. COLOR_DEFINITIONS must stay below the arrays it lists, because
 * static fields initialize in textual order and earlier placement would store nulls.
 */
using UnityEngine;

public class Colors
{
    public static float[] DARK_FONT = { 240f, 224f, 215f };
    public static float[] LIGHT_FONT = { 254f, 252f, 249f };
    public static float[] DARK_FONT2 = { 107f, 83f, 66f };
    public static float[] DARK_FONT3 = { 85f, 63f, 47f };
    public static float[] DARK_FONT_ACTIVE_BTN = { 84f, 62f, 46f };

    //keep it updated
    public static float[][] COLOR_DEFINITIONS = { DARK_FONT, LIGHT_FONT, DARK_FONT2, DARK_FONT3, DARK_FONT_ACTIVE_BTN }; 
}
