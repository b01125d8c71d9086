/*
 * Base for mappers that turn a raw response body string into a typed response.
 */
namespace Hydra.Sdk.Backend.Mapper
{
    abstract class BaseResponseMapper<T>
    {
        internal abstract T FromResponse(string data);
    }
}
