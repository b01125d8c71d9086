/*
 * Supplies two common data directory paths as strings.
 */
namespace WindowsService.Foundation.Sdk
{
    internal interface IPathCatalog
    {
        string ApplicationCommonDataPath { get; }
        string WriteRootCommonDataPath { get; }
    }
}
