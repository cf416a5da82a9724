using System;
using Braveren.AppFramework;

namespace Braveren.TaltaNia
{
    /// <summary>
    /// Bit flags that combine with |; for example, Asynchronous | HighPriority is 0x09.
    /// </summary>
    [Flags]
    public enum ThumbnailRequestOptions
    {
        None                    =0x00,
        Asynchronous            =0x01,
        NoCaching               =0x02,
        NoMemCaching            =0x04,
        HighPriority            =0x08,
        GetCachedOnly           =0x10,
        TransientFile           =0x20,
        tComplete               =0x40,   // the request is answered with the whole range at once
        AllowDisplayResolutionFallback =0x80,   // a thumbnail at display resolution may answer the request
        LowQuality              =0x100,  // a quick, low quality thumbnail is enough
        WillBeReplaced          =0x200,  // the answer is shown only until a better one arrives
        InvalidateOnModified    =0x400,  // the cached thumbnail is dropped when the source changes
        WantMediaUri            =0x800,  // the media's URI is returned beside the thumbnail
        TimeOptional            =0x1000, // any frame of the clip may answer when the exact time has none
        ExplicitThumbnailSpecified =0x2000, // the user chose the clip's thumbnail himself
        GetThumbnail            =0x4000, // a thumbnail of the source is wanted, not a full frame
        Buffer1                 =0x8000, // the answer goes to the first of the caller's buffers
    }
    
    public interface IImageSource
    { 
        ImageParameterUsageFlags [] SupportedParameterUsages
        {
            get;
        }

        /// <summary>
        /// parameters is a struct passed by value, so the source reads a copy that includes its
        /// usage flags.
        /// </summary>
        ICacheRequest GetImage (ICacheDataTarget target, 
                                ImageParameters parameters, 
                                ThumbnailRequestOptions options, 
                                object state);
    }
}
