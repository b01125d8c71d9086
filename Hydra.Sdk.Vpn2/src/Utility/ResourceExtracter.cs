/*
 * Reads manifest resources embedded in the assembly that declares this class. A resource can be
 * written to a file as bytes, returned as text, or hashed with MD5. An unknown name gives a null
 * stream, and the calling method then throws.
 */
using System.IO;
using System.Reflection;

namespace Hydra.Sdk.Vpn2.Utility
{
    internal class ResourceExtracter
    {
        /// <summary>
        /// The target folder is created if it is missing. WriteAllBytes overwrites any existing
        /// file with the same name.
        /// </summary>
        internal void Extract(string resource, string path, string extractedName)
        {
            if (!Directory.Exists(path))
                Directory.CreateDirectory(path);
            ExtractResource(resource, path, extractedName);
        }

        internal string Extract(string resource)
        {
            using (var stream = GetStreamFromAssembly(resource))
            {
                using (var reader = new StreamReader(stream))
                {
                    // The text is decoded with StreamReader's default UTF-8 handling.
                    return reader.ReadToEnd();
                }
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
                var output = new byte[stream.Length];
                stream.Read(output, 0, output.Length);
                File.WriteAllBytes(Path.Combine(path, exractedName), output);
            }
        }

        private Stream GetStreamFromAssembly(string resource)
        {
            return IntrospectionExtensions.GetTypeInfo(GetType()).Assembly.GetManifestResourceStream(resource);
        }
    }
}
