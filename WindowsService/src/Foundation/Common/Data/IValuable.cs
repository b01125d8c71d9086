/*
 * A value of type T that can be read and set, with a ValueChanged event whose arguments carry a T.
 */
namespace WindowsService.Foundation.Common.Data
{
    internal interface IValuable<T>
    {
        event ValueEventHandler<T> ValueChanged;
        T Value { get; set; }
    }
}
