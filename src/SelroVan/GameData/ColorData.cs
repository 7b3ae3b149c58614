/*
 * Holds a named color as integer channels from 0 to 255, with a color dodge flag and an integer
 * cubemap intensity, and converts these to the float forms Unity uses.
 */
using UnityEngine;

namespace SelroVan.GameData
{
    public class ColorData : AbstractData
    {
        [DataAttribute(code = 1, name = "red")]
        public readonly int red;

        [DataAttribute(code = 2, name = "green")]
        public readonly int green;

        [DataAttribute(code = 3, name = "blue")]
        public readonly int blue;

        [DataAttribute(code = 4, name = "color_dodge")]
        public readonly bool colorDodge;

        [DataAttribute(code = 5, name = "name")]
        public readonly string name;

        [DataAttribute(code = 6, name = "cubemap_intensity")]
        public readonly int cubemapIntensity;

        public Color GetColor()
        {
            // Divides each channel by 255, so 255 gives 1.0 and 128 about 0.502; alpha keeps the
            // Color constructor's value of 1.
            return new Color(this.red / 255.0f, this.green / 255.0f, this.blue / 255.0f);
        }

        public float GetCubemapIntensity()
        {
            // The stored value is scaled by 10000, so 2500 gives 0.25.
            return this.cubemapIntensity / 10000.0f;
        }
    }
}
