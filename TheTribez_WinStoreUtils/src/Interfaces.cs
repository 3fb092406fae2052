/*
 * Declares two public interfaces, neither with any members.
 */
namespace TheTribez_WinStoreUtils
{
    public interface IDateUtilsClass
    {
    }

    public interface ILiveTilesBaseClass
    {
    }
}
