/*
 * Base for management commands: CanHandle tests a JSON request's "command" field, and Handle runs
 * the command and returns a JSON reply. Replies are built from the fixed success or error strings,
 * which subclasses extend by inserting fields before the closing brace.
 */
using Newtonsoft.Json.Linq;

namespace WindowsService.Management.Commands.BaseClasses
{
    abstract class ManagementCommand
    {
        public abstract bool CanHandle(string data);
        public abstract string Handle(string data);

        protected static string ErrorResult()
        {
            return "{\"isSuccess\" : false}";
        }

        protected static JObject GetJsonObject(string data)
        {
            return JObject.Parse(data);
        }

        protected static bool HasCommandName(string data, string name)
        {
            // Parsing happens outside the try, so malformed JSON throws to the caller; a missing
            // or non-string "command" gives false, and the match ignores case.
            var json = GetJsonObject(data);

            try
            {
                return json["command"].ToObject<string>().Equals(name, System.StringComparison.OrdinalIgnoreCase);
            }
            catch
            {
                return false;
            }
        }

        protected static string SuccessResult()
        {
            return "{\"isSuccess\" : true}";
        }
    }
}
