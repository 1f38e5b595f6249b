/*
 * Parses a Scriban template from a resource embedded in the assembly that contains this loader and
 * caches it in a field the caller owns, passed by ref. Each engine passes its own field and lock,
 * so every template is cached separately. A missing resource or a parse error throws
 * InvalidOperationException and leaves the cache null, so the next call tries the load again.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Scriban;

namespace VelraNo.Configuration.Template
{
    /// <summary>
    /// Scriban 模板加载器。
    /// </summary>
    public static class ScribanTemplateLoader
    {
        /// <summary>
        /// 从嵌入资源加载并缓存 Scriban 模板。
        /// </summary>
        /// <param name="cachedTemplate">已缓存的模板引用。</param>
        /// <param name="syncRoot">模板加载使用的同步锁。</param>
        /// <param name="resourceName">嵌入资源名称。</param>
        /// <returns>已解析的 Scriban 模板。</returns>
        public static Scriban.Template LoadEmbeddedTemplate(ref Scriban.Template? cachedTemplate, object syncRoot, string resourceName)
        {
            // Unlocked fast path: once the cache is set, calls return without taking the lock.
            if (cachedTemplate != null)
            {
                return cachedTemplate;
            }

            lock (syncRoot)
            {
                // Checked again under the lock, because another thread may have finished loading
                // while this one waited.
                if (cachedTemplate != null)
                {
                    return cachedTemplate;
                }

                var assembly = Assembly.GetExecutingAssembly();
                using var stream = assembly.GetManifestResourceStream(resourceName);

                // GetManifestResourceStream returns null when the assembly has no resource with
                // exactly this name.
                if (stream == null)
                {
                    throw new InvalidOperationException($"Failed to read template file: {resourceName}");
                }

                using var reader = new StreamReader(stream);
                var templateText = reader.ReadToEnd();
                var template = Scriban.Template.Parse(templateText);

                if (template.HasErrors)
                {
                    // Each parser message goes on its own line of the exception text.
                    var errors = string.Join("\n", template.Messages.Select(m => m.Message));
                    throw new InvalidOperationException($"Failed to parse template file {resourceName}: {errors}");
                }

                // Stored only after a successful parse, so a template with errors is never cached.
                cachedTemplate = template;

                return cachedTemplate;
            }
        }
    }
}
