/*
 * Exposes an IPixieHelper through a property named IsFeatureEnabled.
 */
namespace Braveren.NGStudio.Api
{
	public interface IFeatureService
	{
		IPixieHelper IsFeatureEnabled { get; }
	}
}
