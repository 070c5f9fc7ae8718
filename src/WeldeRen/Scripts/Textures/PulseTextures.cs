/*
 * Builds a width by height Texture2D filled with one color and applies the pixels so the texture
 * can be used right away.
 */
using UnityEngine;

namespace WeldeRen.Scripts.Textures
{
    public class PulseTextures
    {
        public static Texture2D MakeColorTexture(int width, int height, Color color)
        {
            var pix = new Color[width * height];
            for (int i = 0; i < pix.Length; i++)
                pix[i] = color;
            var result = new Texture2D(width, height);
            result.SetPixels(pix);
            result.Apply();
            return result;
        }
    }
}
