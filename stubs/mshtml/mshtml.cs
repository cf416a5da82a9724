// Stand-in for the MSHTML interop assembly (Microsoft.mshtml, namespace mshtml), the Internet
// Explorer HTML document object model that HelpHtmlViewer, ExportView and EStoreWindow reach
// through the WPF WebBrowser. The browser engine is outside this code and is not rebuilt: these
// are the members the code calls, as plain managed types. A document of the real browser is not
// one of them, so the code's casts to these interfaces fail and its fallbacks run.
using System;

namespace mshtml
{
    public interface IHTMLElement
    {
        void click();
    }

    public interface IHTMLElementCollection
    {
        /// <summary>
        /// The element with the given id (a string) or at the given position (a number); null
        /// when there is none.
        /// </summary>
        object item(object name, object index);
    }

    public interface IHTMLDocument2
    {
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
            return new HTMLDocumentClass();
        }

        /// <summary>
        /// Without a browser no command can run; false says so.
        /// </summary>
        public bool execCommand(string cmdID, bool showUI, object value)
        {
            return false;
        }

        /// <summary>
        /// The document's elements: there are none.
        /// </summary>
        private class ElementCollection : IHTMLElementCollection
        {
            public object item(object name, object index)
            {
                return null;
            }
        }
    }
}
