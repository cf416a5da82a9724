/*
 * Declares an edit-action dispatcher. DoEditAction, DoEditActionHandleErrors and CanDoEditAction
 * each come in three overloads: an action alone, an action with a type, or an action with a type
 * and a parameter. Every overload returns an IEditActionResult. Two events accompany each action,
 * and the second also carries the result.
 */
using System;

namespace Braveren.NGStudio.Api
{
	public interface IEditActionErrorProcessor
	{
		void ProcessError();
	}

	/// <summary>
	/// A result reports through CanDo whether the action is possible. For failures it hands out an
	/// IEditActionErrorProcessor whose ProcessError deals with the error.
	/// </summary>
	public interface IEditActionResult
	{
		bool CanDo { get; set; }
		IEditActionErrorProcessor GetProcessor();
	}

	public interface IEditActions
	{
		event Action<EditActions, EditActionType> PreviewDoEditAction;
		event Action<EditActions, EditActionType, IEditActionResult> PostDoEditAction;

		IEditActionResult DoEditAction(EditActions action, EditActionType actionType, EditActionParameterBase parameter);
		IEditActionResult DoEditAction(EditActions action, EditActionType actionType);
		IEditActionResult DoEditAction(EditActions action);

		IEditActionResult DoEditActionHandleErrors(EditActions action);
		IEditActionResult DoEditActionHandleErrors(EditActions action, EditActionType actionType);
		IEditActionResult DoEditActionHandleErrors(EditActions action, EditActionType actionType, EditActionParameterBase parameter);

		IEditActionResult CanDoEditAction(EditActions action, EditActionType actionType, EditActionParameterBase parameter);
		IEditActionResult CanDoEditAction(EditActions action, EditActionType actionType);
		IEditActionResult CanDoEditAction(EditActions action);
	}
}
