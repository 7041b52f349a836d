using System.Linq;
using System.Xml;
using System.Xml.XPath;
using Lanbenia.Plugins.TfsPlugins.Common;

namespace Lanbenia.Plugins.TfsPlugins.Xml
{
    /// <summary>
    /// Custom namespace manager for Lanbenia XML files.
    /// </summary>
    internal sealed class LanbeniaNamespaceManager : XmlNamespaceManager
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="LanbeniaNamespaceManager"/> class.
        /// </summary>
        /// <param name="doc">An <see cref="IXPathNavigable"/> object representing an Xml document.</param>
        /// <param name="prefix">The namespace prefix.</param>
        public LanbeniaNamespaceManager(IXPathNavigable doc, string prefix)
            : base((doc != null) ? doc.CreateNavigator().NameTable : null)
        {
            // With a null doc the base class is given a null name table, which throws before this
            // point is reached.
            if (doc != null)
            {
                XPathNavigator nav = doc.CreateNavigator();
                XmlDocument xmlDocument = (XmlDocument)nav.UnderlyingObject;

                // Add namespace for the root node.
                foreach (XmlNode child in xmlDocument.ChildNodes.Cast<XmlNode>().Where(child => child.Attributes != null && child.Attributes[Constants.XmlnsAttributeName] != null))
                {
                    // Only the first top-level node that has an xmlns attribute is used, and the
                    // prefix is bound to it.
                    AddNamespace(prefix, child.Attributes[Constants.XmlnsAttributeName].Value);
                    return;
                }

                // If no top-level node declares xmlns, the prefix is bound to the empty namespace,
                // so prefixed queries match elements that have no namespace.
                AddNamespace(prefix, string.Empty);
            }
        }
    }
}
