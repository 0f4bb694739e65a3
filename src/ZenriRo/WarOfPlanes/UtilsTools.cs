/*
 * Treats zero as false and every other int, negatives too, as true.
 */
namespace ZenriRo.WarOfPlanes
{
    public static class UtilsTools
    {
        public static bool IntToBool(int value)
        {
            return value != 0;
        }
    }
}
