using RstInterfaces.About;
using System;
using System.Reflection;

namespace RstModels.About
{
    public class CopyrightNotice : ICopyrightNotice
    {
        public CopyrightNotice(string assemblyName)
        {
            // Rejects null or empty names up front; a name that cannot be resolved still makes
            // Assembly.Load throw.
            if (string.IsNullOrEmpty(assemblyName))
            {
                throw new ArgumentException($@"Incorrect assembly name: {assemblyName}.");
            }

            var assembly = Assembly.Load(assemblyName);
            ComponentName = GetComponentName(assembly);
            LegalCopyright = GetCopyright(assembly);
            Version = GetVersion(assembly);
        }

        public CopyrightNotice(string assemblyName, string licence, string resourceKey) : this(assemblyName)
        {
            Licence = licence;
            ResourceKey = resourceKey;
        }

        public CopyrightNotice(string assemblyName, string componentName, string copyright, string licence, string resourceKey) : this(assemblyName)
        {
            ComponentName = componentName;
            LegalCopyright = copyright;
            Licence = licence;
            ResourceKey = resourceKey;
        }

        public string ComponentName { get; }

        public string Version { get; }

        public string LegalCopyright { get; }

        /// <summary>
        /// Joins name and version with one space, so two empty values give a single space.
        /// </summary>
        public string FullName => $"{ComponentName} {Version}";

        public string Licence { get; }

        public string ResourceKey { get; }

        public static string GetCopyright(Assembly assembly)
        {
            if (assembly != null && Attribute.GetCustomAttribute(assembly, typeof(AssemblyCopyrightAttribute)) is AssemblyCopyrightAttribute attribute)
            {
                return attribute.Copyright;
            }

            return string.Empty;
        }

        private string GetComponentName(Assembly assembly)
        {
            if (assembly != null && Attribute.GetCustomAttribute(assembly, typeof(AssemblyTitleAttribute)) is AssemblyTitleAttribute attribute)
            {
                return attribute.Title;
            }

            return string.Empty;
        }

        private string GetVersion(Assembly assembly)
        {
            if (assembly != null)
            {
                var fileVersionAttribute = Attribute.GetCustomAttribute(assembly, typeof(AssemblyFileVersionAttribute)) as AssemblyFileVersionAttribute;
                var assemblyVersionAttribute = Attribute.GetCustomAttribute(assembly, typeof(AssemblyVersionAttribute)) as AssemblyVersionAttribute;
                var informationalVersionAttribute = Attribute.GetCustomAttribute(assembly, typeof(AssemblyInformationalVersionAttribute)) as AssemblyInformationalVersionAttribute;

                if (informationalVersionAttribute != null) return informationalVersionAttribute.InformationalVersion;
                if (fileVersionAttribute != null) return fileVersionAttribute.Version;
                if (assemblyVersionAttribute != null) return assemblyVersionAttribute.Version;
            }

            return string.Empty;
        }
    }
}
