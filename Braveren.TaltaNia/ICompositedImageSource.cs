/*
 * An image source that takes extra input bitmaps: its GetImage adds a sources array to the base
 * request, and AcceptedInputSources is a 32-bit value.
 */
using System;
using System.Drawing;

using Braveren.AppFramework;

namespace Braveren.TaltaNia
{ 
    public interface ICompositedImageSource : IImageSource
    {   
        UInt32 AcceptedInputSources
        {
            get;
        }

        ICacheRequest GetImage (ICacheDataTarget target, 
                                ImageParameters parameters, 
                                ThumbnailRequestOptions options, 
                                object state,
                                Bitmap [] sources);
    }
}
