// A stand-in for the Microsoft XML DOM (the COM class MSXML2.DOMDocument), which this platform
// does not have: a small replacement over System.Xml with only the members the program calls.
// As with the real DOM, whitespace between elements is not a node, and save writes no
// declaration.
using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Xml;

namespace MSXML2
{
    public class DOMNode : IXMLDOMNode
    {
        internal readonly XmlNode Node;
        internal DOMDocument Owner;

        internal DOMNode(XmlNode node, DOMDocument owner)
        {
            Node = node;
            Owner = owner;
        }

        internal static IXMLDOMNode Wrap(XmlNode node, DOMDocument owner)
        {
            if (node == null)
                return null;
            if (node is XmlElement)
                return new DOMElement(node, owner);
            if (node is XmlAttribute)
                return new DOMAttribute(node, owner);
            return new DOMNode(node, owner);
        }

        public string nodeName => Node.Name;

        public IXMLDOMNodeList childNodes => new DOMNodeList(Node.ChildNodes, Owner);

        public IXMLDOMNamedNodeMap attributes => Node.Attributes == null ? null : new DOMNamedNodeMap(Node.Attributes, Owner);

        public IXMLDOMDocument ownerDocument => Owner;

        public IXMLDOMNode firstChild => Wrap(Node.FirstChild, Owner);

        public IXMLDOMNode lastChild => Wrap(Node.LastChild, Owner);

        public string text
        {
            get => Node.InnerText;
            set => Node.InnerText = value;
        }

        public IXMLDOMNode appendChild(IXMLDOMNode newChild)
        {
            Node.AppendChild(((DOMNode)newChild).Node);
            return newChild;
        }
    }

    public class DOMElement : DOMNode, IXMLDOMElement
    {
        internal DOMElement(XmlNode node, DOMDocument owner) : base(node, owner)
        {
        }

        /// <summary>
        /// Null when the element has no such attribute.
        /// </summary>
        public object getAttribute(string name)
        {
            XmlAttribute attribute = ((XmlElement)Node).GetAttributeNode(name);
            return attribute?.Value;
        }
    }

    public class DOMAttribute : DOMNode, IXMLDOMAttribute
    {
        internal DOMAttribute(XmlNode node, DOMDocument owner) : base(node, owner)
        {
        }

        public string name => Node.Name;

        public object value
        {
            get => Node.Value;
            set => Node.Value = Convert.ToString(value, CultureInfo.InvariantCulture);
        }
    }

    public class DOMNodeList : IXMLDOMNodeList
    {
        private readonly XmlNodeList List;
        private readonly DOMDocument Owner;

        internal DOMNodeList(XmlNodeList list, DOMDocument owner)
        {
            List = list;
            Owner = owner;
        }

        public IXMLDOMNode this[int index] => DOMNode.Wrap(List[index], Owner);

        public int length => List.Count;

        public IEnumerator GetEnumerator()
        {
            foreach (XmlNode node in List)
                yield return DOMNode.Wrap(node, Owner);
        }
    }

    public class DOMNamedNodeMap : IXMLDOMNamedNodeMap
    {
        private readonly XmlAttributeCollection Map;
        private readonly DOMDocument Owner;

        internal DOMNamedNodeMap(XmlAttributeCollection map, DOMDocument owner)
        {
            Map = map;
            Owner = owner;
        }

        public int length => Map.Count;

        public IXMLDOMNode setNamedItem(IXMLDOMNode newItem)
        {
            Map.SetNamedItem(((DOMNode)newItem).Node);
            return newItem;
        }

        public IEnumerator GetEnumerator()
        {
            foreach (XmlNode node in Map)
                yield return DOMNode.Wrap(node, Owner);
        }
    }

    public class DOMParseError
    {
        /// <summary>
        /// Only the reason is kept here; the MSXML parse error object also carries an error code, a
        /// line and a position.
        /// </summary>
        public string reason = "";
    }

    public class DOMDocument : DOMNode, IXMLDOMDocument
    {
        public DOMParseError parseError = new DOMParseError();

        public DOMDocument() : base(new XmlDocument(), null)
        {
            Owner = this;
        }

        private XmlDocument Document => (XmlDocument)Node;

        public bool resolveExternals
        {
            // Set-only here, while in MSXML the property can also be read.
            set => Document.XmlResolver = value ? new XmlUrlResolver() : null;
        }

        /// <summary>
        /// False, with parseError.reason set, when the file is missing or not well-formed; the
        /// document is then empty.
        /// </summary>
        public bool load(string path)
        {
            parseError.reason = "";
            try
            {
                // Only a local file path is opened here; MSXML load also accepts a URL, which
                // fails here and returns false.
                using (FileStream stream = new FileStream(path, FileMode.Open, FileAccess.Read))
                    Document.Load(stream);
                return true;
            }
            catch (Exception ex) when (ex is XmlException || ex is IOException || ex is UnauthorizedAccessException || ex is ArgumentException || ex is NotSupportedException)
            {
                Document.RemoveAll();
                parseError.reason = ex.Message;
                return false;
            }
        }

        public void save(string path)
        {
            XmlWriterSettings settings = new XmlWriterSettings { OmitXmlDeclaration = true, Encoding = new System.Text.UTF8Encoding(false) };
            using (FileStream stream = new FileStream(path, FileMode.Create, FileAccess.Write))
            using (XmlWriter writer = XmlWriter.Create(stream, settings))
                Document.Save(writer);
        }

        public IXMLDOMElement createElement(string tagName)
        {
            return new DOMElement(Document.CreateElement(tagName), this);
        }

        public IXMLDOMAttribute createAttribute(string name)
        {
            return new DOMAttribute(Document.CreateAttribute(name), this);
        }
    }
}
