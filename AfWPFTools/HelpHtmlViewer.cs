/*
 * A WPF Frame that shows an HTML help page from an absolute path or URI. Navigate first builds an
 * MSHTML document for the address and gives it the placeholder client site, logging any exception
 * along with its inner chain. It then hooks OnNavigated once, and either points an existing
 * WebBrowser content at the address or falls back to Frame navigation. After navigation,
 * OnNavigated takes the browser's document and swaps its OLE client site for the same placeholder.
 * DummyClientSide answers every client-site call with 0 and hands itself out as both moniker and
 * container.
 */
using mshtml;
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Navigation;
using System.Windows.Threading;

namespace Braveren.AppFramework.WPF
{
	public class HelpHtmlViewer : Frame
    {
        DummyClientSide dummy = new DummyClientSide();
        IHTMLDocument2 doc2 = null;

        public bool Navigate(string filename)
        {
            ResDebug.wPrintf(201u, 25u, "HelpHtmlViewer.Navigate: "+filename+"\n");
            // UriKind.Absolute makes a relative path throw here, before the try block starts.
            Uri uri = new Uri(filename, UriKind.Absolute);
			try {
				ResDebug.wPrintf(201u, 25u, "HelpHtmlViewer.Navigate create HTML doc\n");
				mshtml.HTMLDocumentClass document = new mshtml.HTMLDocumentClass();
				this.doc2 = (IHTMLDocument2)document;
				((IOleObject)doc2).SetClientSite(dummy);
				doc2 = document.createDocumentFromUrl(uri.AbsoluteUri, "");
			}
			catch (Exception Ex) {
				ResDebug.wPrintf(201u, 25u, "HelpHtmlViewer.Navigate: Exception while creating HTML document:\n");
				string buffer = "";
				ResDebug.wPrintf(201u, 25u, buffer + Ex.GetType().ToString() + " " + Ex.Message + "\n");
				while (Ex.InnerException!=null) {
					buffer += "--";
					ResDebug.wPrintf(201u, 25u, buffer + Ex.GetType().ToString() + " " + Ex.Message + "\n");
					Ex = Ex.InnerException;
				}

			}
            // The flag stops OnNavigated from being subscribed more than once across repeated
            // calls.
            if(!m_bNavigatedHooked) {
                Navigated += new NavigatedEventHandler(OnNavigated);
            }
            m_bNavigatedHooked = true;

            WebBrowser Browser = Content as WebBrowser;
            // When the frame already hosts a WebBrowser, its Source is set directly and the method
            // reports true.
            if(Browser!=null) {
                Browser.Source = uri;
                return true;
            }
            return base.Navigate(uri);
        }

        bool m_bNavigatedHooked = false;
        private void OnNavigated(object sender, NavigationEventArgs e)
        {
            ResDebug.wPrintf(201u, 25u, "HelpHtmlViewer.OnNavigated\n");
			try {
				WebBrowser wb = (WebBrowser)e.Content;
				mshtml.IHTMLDocument4 doc = (mshtml.IHTMLDocument4)wb.Document;
				this.doc2 = (IHTMLDocument2)doc;

				IOleObject ie = (IOleObject)doc2;
				IOleClientSite clientSite;
				ie.GetClientSite(out clientSite);
				ie.SetClientSite(dummy);
			}
			catch (Exception Ex) {
				ResDebug.wPrintf(201u, 25u, "OnNavigated: Exception while creating client site:\n");

				string buffer = "";
				ResDebug.wPrintf(201u, 25u, buffer + Ex.GetType().ToString() + " " + Ex.Message + "\n");
				while (Ex.InnerException != null) {
					buffer += "--";
					ResDebug.wPrintf(201u, 25u, buffer + Ex.GetType().ToString() + " " + Ex.Message + "\n");
					Ex = Ex.InnerException;
				}
			}
        }

		private string WPFBrushToBrowserColor(Brush b)
		{
			if (b is SolidColorBrush) {
				SolidColorBrush scbrush = b as SolidColorBrush;
				// Builds #RRGGBB from the brush colour and drops alpha: R=255, G=128, B=0 gives
				// #FF8000. Any other kind of brush gives white.
				return "#" + scbrush.Color.R.ToString("X2")
						   + scbrush.Color.G.ToString("X2")
						   + scbrush.Color.B.ToString("X2");
			}
			return "#FFFFFF";
		}

		private IntPtr OnWebBrowserMessage(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
		{
			return IntPtr.Zero;
		}
	}

	[ComVisible(true)]
	public class DummyClientSide : IOleClientSite
	{
		[DispId(-5512)]
		public virtual int IDispatch_Invoke_Handler()
		{
			return 0;
		}

		public int SaveObject() { return 0; }
		public int GetMoniker(int dwAssign, int dwWhichMoniker, out object moniker)
		{
			// Hands back this object as the moniker, as GetContainer does for the container below,
			// and returns 0, the success code.
			moniker = this;
			return 0;
		}
		public int GetContainer(out object container)
		{
			container = this;
			return 0;
		}
		public int ShowObject() { return 0; }
		public int OnShowWindow(int fShow) { return 0; }
		public int RequestNewObjectLayout() { return 0; }
	}
}
