/*
 * The self-referencing constraint makes Clone return the implementing class itself; T is
 * covariant.
 */
namespace WindowsService.Foundation.Common
{
    internal interface ICloneable<out T>
        where T : class, ICloneable<T>
    {
        T Clone();
    }
}
