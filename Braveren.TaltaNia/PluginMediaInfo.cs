using System.Collections.Generic;

namespace Braveren.TaltaNia
{
    //
    //  used to provide the s'age window with media specific information 
    //  in case of an invaild message id send input an empty string for
    //  message id.
    //
    public struct PluginMediaInfo
    {
        // could use enum-param1-param2 to build messages like
        // see ExporterDefines::eMediaMessageId
        public int                  MessageId;
        public IList <string>       MessageParams;

        // obsolete information directly rendered into an info label
        public string               MediaTrackDuration;
        public string               AudioTrackDuration;

        public PluginMediaInfo(int messageId, IList <string> messageParams, string mediaTrackDuration, string audioTrackDuration)
        {
            MessageId = messageId;
            MessageParams = messageParams;
            MediaTrackDuration=mediaTrackDuration;
            AudioTrackDuration=audioTrackDuration;
        }
    }
}
