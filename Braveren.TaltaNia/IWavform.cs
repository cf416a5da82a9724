/*
 * GetWavInfo builds a Wavform description for a sample rate, and GetWav takes a Wavform of that
 * type and returns an ICacheRequest that writes to a cache target.
 */
using Braveren.AppFramework;
using System;
using System.Windows;

namespace Braveren.TaltaNia
{
    public interface IWavform
    {
        Boolean GetWavInfo([TransverseInputParameter] double SamplesPerSec, out Wavform WavInfo);

        /// <summary>
        /// The target is excluded from caching, while WavInfo, options and state are marked as
        /// transverse inputs.
        /// </summary>
        [GenerateFrameworkCache]
        [return: CachedData()]
        ICacheRequest GetWav(
            [CacheData(NoCaching=true)] 
			[MapGenericObjectName("ICacheDataTarget")] 
			ICacheDataTarget target,
			[TransverseInputParameter] 
			Wavform WavInfo, 
			[TransverseInputParameter] 
			ThumbnailRequestOptions options, 
			[TransverseInputParameter] 
			object state);
    }
}
