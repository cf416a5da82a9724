/*
 * Declares a service that gives the default VideoStandard and frame rate, registered under the
 * VideoStandardServiceKey factory key.
 */
using Braveren.AppFramework;
using System;

namespace Braveren.TaltaNia
{
    [CSharpGenerator.ExportedInterface("{D0E6FC54-5B7C-4E12-8ED3-6DF5071552AB}")]
    [FactoryObjectKey("VideoStandardServiceKey")]
    public interface IVideoStandardService : IPublicInterface
    {
        VideoStandard GetDefaultVideoStandard();

        Double GetDefaultFramerate();
    }
}
