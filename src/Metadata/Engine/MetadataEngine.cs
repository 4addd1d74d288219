/*
 * The constructor loads every embedded resource ending in .model.xml, then every *.xml file under
 * Path and its subdirectories, into one dictionary keyed by full name. Load maps each top-level
 * child element, by its tag, to a reader that builds the metadata object. After construction the
 * lookups only read that dictionary. A later load overwrites an earlier object with the same full
 * name, so a file on disk replaces an embedded model of that name.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;
using VALRELIO.Runtime.Metadata.Model;
using VALRELIO.Runtime.Metadata.Model.BizForm;

namespace VALRELIO.Runtime.Metadata.Engine
{
    /// <summary>
    /// 元数据引擎：读取随程序发布的模型文件（嵌入的 *.model.xml）和目录中的全部模型文件（*.xml）。
    /// </summary>
    public class MetadataEngine : IMetadataEngine
    {
        /// <summary>
        /// Tag names are matched exactly, including case; elements with any other tag are skipped.
        /// </summary>
        private static readonly Dictionary<string, Func<IMetadataEngine, XmlElement, IRootMetadataObject>> _readers =
            new Dictionary<string, Func<IMetadataEngine, XmlElement, IRootMetadataObject>>
            {
                { "entity", (engine, e) => new PersistentEntityInfo(engine, e) },
                { "queryEntity", (engine, e) => new QueryEntityInfo(engine, e) },
                { "namedSqlEntity", (engine, e) => new NamedSqlEntityInfo(engine, e) },
                { "bizForm", (engine, e) => new BizFormInfo(engine, e) },
                { "service", (engine, e) => new ServiceInfo(engine, e) },
            };

        private readonly Dictionary<string, IRootMetadataObject> _objects = new Dictionary<string, IRootMetadataObject>();

        public MetadataEngine(string path)
        {
            Path = path;
            Assembly assembly = typeof(MetadataEngine).Assembly;
            foreach (string resource in assembly.GetManifestResourceNames().Where(n => n.EndsWith(".model.xml")))
            {
                Load(assembly.GetManifestResourceStream(resource));
            }
            // If the directory does not exist, only the embedded models are available.
            if (Directory.Exists(path))
            {
                foreach (string file in Directory.GetFiles(path, "*.xml", SearchOption.AllDirectories))
                {
                    using (Stream stream = File.OpenRead(file))
                    {
                        Load(stream);
                    }
                }
            }
        }

        private void Load(Stream stream)
        {
            XmlDocument document = new XmlDocument();
            document.Load(stream);
            foreach (XmlNode node in document.DocumentElement.ChildNodes)
            {
                Func<IMetadataEngine, XmlElement, IRootMetadataObject> reader;
                // Comments, text nodes and unknown tags are skipped, and only direct children of
                // the root element are read.
                if (node is XmlElement && _readers.TryGetValue(node.Name, out reader))
                {
                    IRootMetadataObject md = reader(this, (XmlElement)node);
                    // Assigning by indexer means a duplicate full name keeps the last object
                    // loaded, with no error.
                    _objects[md.FullName] = md;
                }
            }
        }

        /// <summary>
        /// 模型文件所在的目录。
        /// </summary>
        public string Path { get; private set; }

        public IRootMetadataObject GetObject(string fullName)
        {
            IRootMetadataObject md;
            // A null name is reported as not found, instead of the ArgumentNullException the
            // dictionary would throw.
            if (fullName == null || !_objects.TryGetValue(fullName, out md))
            {
                throw new VALRELIOMetadataException("000001$METADATA_NOT_FOUND", fullName);
            }
            return md;
        }

        public T GetObject<T>(string fullName) where T : class, IRootMetadataObject
        {
            // Absence already threw inside GetObject, so a null here means the object exists but
            // is not a T, which gets its own error code.
            T md = GetObject(fullName) as T;
            if (md == null)
            {
                throw new VALRELIOMetadataException("000002$METADATA_TYPE_MISMATCH", fullName, typeof(T).Name);
            }
            return md;
        }

        public T TryGetObject<T>(string fullName) where T : class, IRootMetadataObject
        {
            IRootMetadataObject md;
            // Null covers all three cases: a null name, a missing object, or an object of the
            // wrong type.
            return fullName != null && _objects.TryGetValue(fullName, out md) ? md as T : null;
        }
    }
}
