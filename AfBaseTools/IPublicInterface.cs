namespace Braveren.AppFramework
{
	/// <summary>
	/// Base of the interfaces that extenders publish through PublicInterface.
	/// </summary>
	public interface IPublicInterface
	{
		string Description { get; }
	}
}
