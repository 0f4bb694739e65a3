/*
 * Empty parameter type that Player.Spawn takes as its argument.
 */
namespace ZenriRo.WarOfPlanes
{
    public class PlayerSpawnParameters
    {

    }
}
