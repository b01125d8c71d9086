/*
 * Read-only, covariant source of a value of type T.
 */
namespace WindowsService.Foundation.Common.Data
{
    internal interface IValueProvider<out T>
    {
        T Value { get; }
    }
}
