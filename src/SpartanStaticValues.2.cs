/*
 * Holds the sword, gun and bomb damage coefficients as constants, which are compiled directly into
 * any code that reads them.
 */
namespace SpartanMod.Survivors.Spartan
{
    public static class SpartanStaticValues
    {
        public const float swordDamageCoefficient = 2.8f;
        public const float gunDamageCoefficient = 4.2f;
        public const float bombDamageCoefficient = 16f;
    }
}
