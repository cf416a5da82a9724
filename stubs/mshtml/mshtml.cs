// Stand-in for the MSHTML interop assembly (Microsoft.mshtml, namespace mshtml), the Internet
// Explorer HTML document object model that HelpHtmlViewer, ExportView and EStoreWindow reach
// through the WPF WebBrowser. The browser engine is outside this code and is not rebuilt: these
// are the members the code calls, as plain managed types. A document of the real browser is not
// one of them, so the code's casts to these interfaces fail and its fallbacks run.
using System;
using System.Collections.Generic;

namespace mshtml
{
    public interface IHTMLElement
    {
        string id { get; }
        void click();
    }

    public interface IHTMLElementCollection
    {
        int length { get; }

        /// <summary>
        /// The element with the given id (a string) or at the given position (a number); null
        /// when there is none.
        /// </summary>
        object item(object name, object index);
    }

    public interface IHTMLDocument2
    {
        string url { get; }
        IHTMLElementCollection all { get; }
        bool execCommand(string cmdID, bool showUI, object value);
    }

    public interface IHTMLDocument4
    {
    }

    /// <summary>
    /// A document created for a URL. It holds no page content, so it has no elements and runs
    /// no commands.
    /// </summary>
    public class HTMLDocumentClass : IHTMLDocument2, IHTMLDocument4
    {
        private readonly ElementCollection _all = new ElementCollection();

        public HTMLDocumentClass()
        {
        }

        private HTMLDocumentClass(string url)
        {
            this.url = url;
        }

        public string url { get; private set; }

        public IHTMLElementCollection all
        {
            get { return _all; }
        }

        public IHTMLDocument2 createDocumentFromUrl(string bstrUrl, string bstrOptions)
        {
            if (string.IsNullOrEmpty(bstrUrl))
            {
                throw new ArgumentException("A document needs a URL.", "bstrUrl");
            }
            return new HTMLDocumentClass(bstrUrl);
        }

        /// <summary>
        /// Without a browser no command can run; false says so.
        /// </summary>
        public bool execCommand(string cmdID, bool showUI, object value)
        {
            return false;
        }

        private class ElementCollection : IHTMLElementCollection
        {
            private readonly List<IHTMLElement> _elements = new List<IHTMLElement>();

            public int length
            {
                get { return _elements.Count; }
            }

            public object item(object name, object index)
            {
                if (name is int)
                {
                    int position = (int)name;
                    return position >= 0 && position < _elements.Count ? _elements[position] : null;
                }
                string id = name as string;
                return _elements.Find(element => element.id == id);
            }
        }
    }
}
