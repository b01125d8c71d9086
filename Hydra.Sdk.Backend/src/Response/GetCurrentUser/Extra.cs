/*
 * Stands for the subscriber's extra object; the constructor reads nothing from it.
 */
using Newtonsoft.Json.Linq;

namespace Hydra.Sdk.Backend.Response.GetCurrentUser
{
    public class Extra
    {
        internal Extra(JObject data)
        {
        }
    }
}
