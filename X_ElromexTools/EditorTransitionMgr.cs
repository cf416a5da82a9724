/*
 * Eases the outgoing view out and eases the incoming view in toward the outgoing view's media
 * rectangle; with no outgoing view, the fixed fallback rectangle is used. Incoming must not be
 * null.
 */
using System.Windows;
using Braveren.NGStudio.Api;

namespace Braveren.NGStudio.ElromexTools
{
    public class EditorTransitionMgr
    {
        public static bool Transition( IEditorView Outgoing, IEditorView Incoming )
        {
            Rect? Destination       = new Rect( 500, 500, 100, 100 ); // Arbitrary default dimensions
            if ( Outgoing != null )
            {
                Outgoing.EaseOut( 0, 0 );
                Destination         = Outgoing.GetMediaRect();
            }
            Incoming.EaseIn( 0, 0, false, Destination );
            return true;
        }
    }
}
