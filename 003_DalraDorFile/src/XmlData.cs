/*
 * Wraps an XDocument tied to a file under a base directory. Loading and saving report failure
 * instead of throwing, XPath lookups are relative to the root element, and writes create any
 * missing elements along a slash-separated path. Document stays null until a load succeeds or a
 * write creates the root.
 */
using System.IO;
using System.Linq;
using System.Xml.Linq;
using System.Xml.XPath;

namespace DalraDor.File
{
	public class XmlData
	{
		public XDocument Document { get; protected set; }
		public string RelativePath { get; protected set; }
		public string XmlPath { get; protected set; }

		protected string CurrentPath = "";
		protected string RootName = "document";

		/// <summary>
		/// The constructors call the virtual setters, so a subclass override runs before the
		/// subclass constructor body and cannot use fields set there.
		/// </summary>
		public XmlData()
		{
			SetRootName();
			SetCurrentPath();
		}
		public XmlData(string relativePath)
		{
			SetRootName();
			SetCurrentPath();
			LoadDocument(relativePath);
		}
		public XmlData(string currentPath, string relativePath)
		{
		    SetRootName();
			SetCurrentPath(currentPath);
			LoadDocument(relativePath);
		}
		protected virtual void SetRootName()
		{
			RootName = "document";
		}
		public void SetRootname(string name)
		{
			RootName = name;
		}
		protected virtual void SetCurrentPath ()
		{
			CurrentPath = "";
		}
		public void SetCurrentPath (string path)
		{
		    if (string.IsNullOrEmpty(path)) return;
		    // Makes sure CurrentPath ends with a separator; a null or empty path keeps the current
		    // value.
		    if (Utility.IsDirectoryPath(path))
			    CurrentPath = path;
			else
			    CurrentPath = path + "/";
		}

		public void LoadDocument(string relativePath)
		{
			// Clearing first means any failed load, whether from an invalid path, a missing file
			// or bad XML, leaves Document null.
			Document = null;
		    RelativePath = relativePath;
			XmlPath = Path.Combine(CurrentPath, relativePath);
		    try {
		        // Constructing a FileInfo rejects malformed paths before the existence check.
		        new FileInfo(XmlPath);
		    }catch {
		        return;
		    }
		    if (!System.IO.File.Exists(XmlPath)) return;
			try
			{
				Document = XDocument.Load(XmlPath);
			}
			catch
			{
			}
		}
		public bool SaveDocument(string relativePath = null)
		{
			if (Document == null) return false;
		    var path = XmlPath;
			// Saving to another path does not change XmlPath.
			if (relativePath != null) path = Path.Combine(CurrentPath, relativePath);
			if (string.IsNullOrEmpty(path))	return false;

		    // Creates the parent directories and leaves the final segment for the file.
		    if (!Utility.CreateDir(path)) return false;
			try
			{
				Document.Save(path);
			}
			catch
			{
				return false;
			}

		    return true;
		}
		public XElement GetElement(string xpath)
		{
			if (Document == null || string.IsNullOrEmpty(xpath)) return null;
		    return Document.Root.XPathSelectElement(xpath);
		}

		public XElement[] GetElements(string xpath)
		{
			if (Document == null || string.IsNullOrEmpty(xpath)) return null;
			return Document.Root.XPathSelectElements(xpath).ToArray();
		}

		public string Read(string path)
		{
			if (Document == null || string.IsNullOrEmpty(path)) return null;
			// Dropping a leading '/' keeps the XPath relative to the root element rather than to
			// the document.
			if (path[0] == '/') path = path.Substring(1);
			var node = Document.Root.XPathSelectElement(path);
			return node?.Value;
		}
		
		public void AddRoot(XElement elm)
		{
		    CreateRoot();
		    Document.Root.Add(elm);
		}
		
		public void WriteInt(string path, int value)
		{
			WriteString(path, value.ToString());
		}
		public void WriteString(string path, string value)
		{
			CreateRoot();
			// Example: "/config/volume" finds or creates a config element under the root, then
			// sets or adds its volume child.
			var (parent, name) = GetStoreNode(path);
			var node = GetChild(parent, name);
			if (node == null)
			{
				parent.Add(new XElement(name, value));
				return;
			}
			node.Value = value;
		}
		
		private void CreateRoot()
		{
			if (Document == null)
			{
				var el = new XElement(RootName);
				Document = new XDocument(el);
			}
		}
		private (XElement, string) GetStoreNode(string path)
		{
			if (string.IsNullOrEmpty(path)) return (null, null);
			var max = path.Length;
			var start = path[0] == '/' ? 1 : 0;
			var parent = Document.Root;
			while (start < max)
			{
				var indexOf = path.IndexOf('/', start);
				if (indexOf < 0) {
					var name = path.Substring(start);
				    return (parent, name);
				}
				var parentName = path.Substring(start, indexOf - start);
				// An empty segment, as in "a//b", returns (null, null).
				if (parentName.Length == 0) break;
				// A trailing '/' makes the last segment the leaf name, so "a/b/" stores into b
				// under a.
				if (++indexOf == max) {
				    return (parent, parentName);
				}
				var node = GetChild(parent, parentName);
				if (node == null)
				{
					node = new XElement(parentName);
					parent.Add(node);
				}
				parent = node;
				start = indexOf;
			}

		    return (null, null);
		}
		
		private XElement GetChild(XElement parent, string childName)
		{
			XElement node = null;
			try
			{
				// Returns the first child with that name; if the lookup throws, the result is
				// null.
				node = parent.Element(childName);
			}
			catch
			{
				node = null;
			}
			return node;
		}
	}
}
