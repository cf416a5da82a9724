/*
 * Pairs immutable object and dependents counters; ToString gives "O:3/D:7" for counts 3 and 7.
 */
namespace Braveren.TaltaNia
{
	public struct ChangeCount
	{
		public readonly long	Object;
		public readonly long	Dependents;

		public ChangeCount(long obj, long dependents)
		{
			Object		= obj;
			Dependents	= dependents;
		}

		public override string ToString ()
		{
			return "O:" + Object.ToString() + "/D:" + Dependents.ToString();
		}
	}
}
