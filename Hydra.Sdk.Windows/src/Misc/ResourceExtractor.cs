/*
 * Reads manifest resources embedded in the assembly that defines the instance's runtime type. A
 * resource can be written to a file, returned as text, or hashed to an MD5 hex string through
 * StreamHashCalculator. Each call opens and disposes its own resource stream.
 */
using System.IO;
using System.Reflection;

namespace Hydra.Sdk.Windows.Misc
{
    internal class ResourceExtractor
    {
        /// <summary>
        /// Creates the target folder if needed, then writes the resource there under extractedName,
        /// replacing any existing file.
        /// </summary>
        internal void Extract(string resource, string path, string extractedName)
        {
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }
            ExtractResource(resource, path, extractedName);
        }

        internal string Extract(string resource)
        {
            using (var stream = GetStreamFromAssembly(resource))
            using (var sr = new StreamReader(stream))
            {
                return sr.ReadToEnd();
            }
        }

        internal string GetResourceMd5(string resource)
        {
            using (var stream = GetStreamFromAssembly(resource))
            {
                return StreamHashCalculator.Calculate(stream);
            }
        }

        private void ExtractResource(string resource, string path, string exractedName)
        {
            using (var stream = GetStreamFromAssembly(resource))
            {
                // Sizes one buffer to the whole resource and fills it with a single Read before
                // writing it out.
                var buffer = new byte[(int)stream.Length];
                stream.Read(buffer, 0, buffer.Length);
                File.WriteAllBytes(Path.Combine(path, exractedName), buffer);
            }
        }

        /// <summary>
        /// GetManifestResourceStream returns null for a name that is not in the assembly.
        /// </summary>
        private Stream GetStreamFromAssembly(string resource)
        {
            return GetType().GetTypeInfo().Assembly.GetManifestResourceStream(resource);
        }
    }
}
