/*
 * Exposes one read-write developer mode switch as a public interface.
 */
using Braveren.AppFramework;

namespace Braveren.NGStudio.Api
{
	public interface IDeveloperTools : IPublicInterface
	{
		bool Developermode { get; set; }
	}
}
