/*
 * Mutable export state: set the active parameter set or the mark in/out range, or reset the state.
 */
using Braveren.AppFramework;

namespace Braveren.TaltaNia
{
	public interface IExportManagerState
	{
		#region Maintenance

		bool SetAsActiveParameterSet(IOperatorProperty parameterSet);

		bool SetMarkInOut(MTime markIn, MTime markOut);

		void ResetState();

		#endregion // Maintenance
	}
}
