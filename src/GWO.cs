/*
 * Declares GWO as an empty subclass that only inherits GWOGlobal.
 */
namespace ValleRio
{
    public class GWO : GWOGlobal
    {
    }
}
