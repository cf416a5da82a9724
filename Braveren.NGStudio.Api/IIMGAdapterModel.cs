/*
 * Exposes a titler together with an IMG instance id and source and view ids.
 */
using Braveren.AppFramework;
using Braveren.TaltaNia;

namespace Braveren.NGStudio.Api
{
	public interface IIMGAdapterModel : IPublicInterface
	{
		ITitler Titler { get; }
		int IMGInstanceID { get; }
		ID SourceID { get; }
		ID ViewID { get; }
	}
}
