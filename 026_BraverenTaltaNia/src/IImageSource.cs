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
