namespace Hydra.Sdk.Backend.Parameter
{
    /// <summary>
    /// Base for request parameters; subclasses validate in their constructors, so invalid objects
    /// normally never exist.
    /// </summary>
    public abstract class BaseRequestParam
    {
        /// <exception cref="RequestParametersException">
        /// Request parameters object is not valid.
        /// Ex.: If the object does not have all the required properties.
        /// </exception>
        public abstract void ThrowIfNotIntegral();

        /// <summary>
        /// Non-throwing check: maps the validation exception to a false result carrying its
        /// message; other exceptions still propagate.
        /// </summary>
        public RequestParamsIntegrity IsIntegral()
        {
            try
            {
                ThrowIfNotIntegral();
                return new RequestParamsIntegrity(true);
            }
            catch (RequestParametersException e)
            {
                return new RequestParamsIntegrity(false, e.Message);
            }
        }
    }
}
