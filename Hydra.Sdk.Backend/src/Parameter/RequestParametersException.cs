/*
 * Signals an invalid request parameter, naming it both in the message and in ParameterName. Create
 * is a static shortcut the parameter classes call.
 */
using System;

namespace Hydra.Sdk.Backend.Parameter
{
    public class RequestParametersException : Exception
    {
        public RequestParametersException(string parameterName)
            : base($"Request parameters object is not valid. Invalid parameter: {parameterName}")
        {
            ParameterName = parameterName;
        }

        public string ParameterName { get; }

        public static RequestParametersException Create(string parameterName)
        {
            return new RequestParametersException(parameterName);
        }
    }
}
