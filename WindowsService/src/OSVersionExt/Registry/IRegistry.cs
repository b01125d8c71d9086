/*
 * Reads one registry value by key name and value name, given a default.
 */
namespace WindowsService.OSVersionExt.Registry
{
    internal interface IRegistry
    {
        object GetValue(string keyName, string valueName, object defaultValue);
    }
}
