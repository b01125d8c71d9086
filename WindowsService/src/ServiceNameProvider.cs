/*
 * Process-wide service name, set by Main from the command line.
 */
namespace WindowsService
{
    static class ServiceNameProvider
    {
        public static string Name {get; set;}
    }
}
