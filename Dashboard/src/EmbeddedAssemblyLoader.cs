using System.IO;
using System.Reflection;

namespace Dashboard
{
    /// <summary>
    /// Loads assemblies that Dashboard.exe carries as embedded resources, named after the assembly
    /// with ".dll" appended, for example "AvalonDock.dll".
    /// </summary>
    public static class EmbeddedAssemblyLoader
    {
        /// <summary>
        /// Returns the embedded assembly whose simple name matches the full name asked for, or null
        /// when the executable carries none, so that normal probing goes on.
        /// </summary>
        public static Assembly GetAssembly(string fullName)
        {
            string resourceName = new AssemblyName(fullName).Name + ".dll";
            using (Stream stream = typeof(EmbeddedAssemblyLoader).Assembly.GetManifestResourceStream(resourceName))
            {
                if (stream == null)
                {
                    return null;
                }
                byte[] image = new byte[stream.Length];
                stream.Read(image, 0, image.Length);
                return Assembly.Load(image);
            }
        }
    }
}
