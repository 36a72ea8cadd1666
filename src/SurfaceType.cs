/*
 * Lists road surface types; Asphalt, value 0, is the only one.
 */
namespace PelvaLix
{
    public enum SurfaceType
    {
        Asphalt
    }
}
