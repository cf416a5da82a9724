namespace Braveren.AppFramework
{
	/// <summary>
	/// The public event that asks the holders of caches to empty them; hint tells which caches
	/// (null: all).
	/// </summary>
	public delegate void FlushCache(object hint);
}
