// Stand-in for the outside HttpServer library (not served by any registry), written from its callers
// in 019 (Start.cs): only the members they use.
// This file: files and embedded resources found by their URL path, and the modules that serve them.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Web;
using HttpServer.Headers;
using HttpServer.Modules;

namespace HttpServer.Resources
{
    /// <summary>Finds the paths under its mount path.</summary>
    public abstract class ResourceLoader
    {
        private readonly string mount;

        protected ResourceLoader(string path)
        {
            mount = path.TrimEnd('/') + "/";
        }

        internal Stream Open(string path)
        {
            return path.StartsWith(mount, StringComparison.OrdinalIgnoreCase) ? OpenRelative(path.Substring(mount.Length)) : null;
        }

        /// <summary>Null when there is no such file; name is e.g. "js/a.js".</summary>
        protected abstract Stream OpenRelative(string name);
    }

    /// <summary>Path /mount/a/b.html is the resource rootNamespace.a.b.html, in any case.</summary>
    public class EmbeddedResourceLoader : ResourceLoader
    {
        private readonly Assembly assembly;
        private readonly string rootNamespace;

        public EmbeddedResourceLoader(string path, Assembly assembly, string rootNamespace) : base(path)
        {
            this.assembly = assembly;
            this.rootNamespace = rootNamespace;
        }

        protected override Stream OpenRelative(string name)
        {
            string wanted = rootNamespace + "." + name.Replace('/', '.');
            string found = Array.Find(assembly.GetManifestResourceNames(), n => n.Equals(wanted, StringComparison.OrdinalIgnoreCase));
            return found == null ? null : assembly.GetManifestResourceStream(found);
        }
    }

    /// <summary>Path /mount/a/b.html is the file folder/a/b.html.</summary>
    public class FileResources : ResourceLoader
    {
        private readonly string folder;

        public FileResources(string path, string folder) : base(path)
        {
            this.folder = folder;
        }

        protected override Stream OpenRelative(string name)
        {
            string file = Path.Combine(folder, name);
            return File.Exists(file) ? File.OpenRead(file) : null;
        }
    }

    /// <summary>The loaders, asked in the order added.</summary>
    public class ResourceProvider : List<ResourceLoader>
    {
        internal Stream Open(string path)
        {
            foreach (ResourceLoader loader in this)
            {
                Stream stream = loader.Open(path);
                if (stream != null)
                {
                    return stream;
                }
            }
            return null;
        }

        internal string ReadText(string path)
        {
            using (Stream stream = Open(path))
            {
                return stream == null ? null : new StreamReader(stream).ReadToEnd();
            }
        }
    }

    /// <summary>Serves what its Resources find at the request's path.</summary>
    public class FileModule : IModule
    {
        public ResourceProvider Resources { get; } = new ResourceProvider();

        public ProcessingResult Process(RequestContext context)
        {
            string path = Uri.UnescapeDataString(context.Request.Uri.AbsolutePath);
            using (Stream file = Resources.Open(path))
            {
                if (file == null)
                {
                    return ProcessingResult.Continue;
                }
                context.Response.ContentType = new ContentTypeHeader(MimeMapping.GetMimeMapping(path));
                file.CopyTo(context.Response.Body);
                return ProcessingResult.Abort;
            }
        }
    }

    /// <summary>Serves a part's embedded resources.</summary>
    public class ResourceFileModule : FileModule
    {
        public void AddResources(string path, Assembly assembly, string rootNamespace)
        {
            Resources.Add(new EmbeddedResourceLoader(path, assembly, rootNamespace));
        }
    }
}
