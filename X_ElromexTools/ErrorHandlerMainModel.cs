/*
 * Records error reports as time-stamped entries in an observable list and, for modal reports,
 * shows a message box whose buttons and icon follow the entry's modal option and error type. The
 * short Report overload logs non-modal entries at once and passes every other case to the full
 * overload, with the application main window as owner. The full overload creates the entry and
 * shows the box unless the report is non-modal or plain info. It turns the user's answer back into
 * the entry's modal response and only then appends the entry, so the list holds answered entries.
 * Apply and cancel do nothing and report success.
 */
using System;
using System.Collections.ObjectModel;
using Braveren.AppFramework;
using AppfW=Braveren.AppFramework.WPF;
using Braveren.AppFramework.WPF;
using System.Windows;

namespace Braveren.NGStudio.ElromexTools
{
	public class ErrorHandlerMainModel: Model, AppfW.IApplyCancel
	{
		public enum Error
		{
			Ok
		}
		
		public ObservableCollection<ErrorEntry> ErrorList
		{
			get
			{
				return _ErrorList;
			}
		}

		///////////////////////////////////////////////////////////////////////
		
		/// <summary>
		/// </summary>
		/// <param name="newEntry">(out) The created error entry.</param>
		public ErrorModalResponse Report(
			string componentName,
			ErrorType errorType,
			string errorText,
			string caption,
			ErrorModalOptions errorModal,
			out ErrorEntry newEntry
		)
		{
			// Non-modal reports need no window, so the entry is logged here and the main window is
			// not used.
			if (errorModal==ErrorModalOptions.NoModal)
			{
				ErrorEntry entry = CreateLogEntry(
					componentName,
					errorType,
					errorText,
					caption,
					errorModal
				);
				AddToErrorList(entry);
				newEntry = entry;
				return ErrorModalResponse.None;
			}
			
			return Report(
				Application.Current.MainWindow,
				componentName,
				errorType,
				errorText,
				caption, 
				errorModal,
				out newEntry
			);
			
		}

		///////////////////////////////////////////////////////////////////////
		
		private static ErrorEntry CreateLogEntry(
			string componentName,
			ErrorType errorType,
			string errorText,
			string caption,
			ErrorModalOptions errorModal
		)
		{
			// Create the error entry
			ErrorEntry entry = new ErrorEntry();
			entry.dtDate = DateTime.Now;;
			entry.componentName = componentName;
			entry.errorType = errorType;
			entry.errorText = errorText;
			entry.caption = caption;
			entry.errorModal = errorModal;
			entry.modalResponse = ErrorModalResponse.None;
			return entry;
		}	

		/// <summary>
		/// Add an entry.
		/// </summary>
		private void AddToErrorList(
			ErrorEntry entry
		)
		{
			// Add the error entry
			ErrorList.Add(entry);
			OnPropertyChanged("ErrorList");
		}
		
		/// <summary>
		/// </summary>
		/// <param name="newEntry">(out) The created error entry.</param>
		/// <returns>The user response.</returns>
		public ErrorModalResponse Report(
			Window owner,
			string componentName,
			ErrorType errorType,
			string errorText,
			string caption,
			ErrorModalOptions errorModal,
			out ErrorEntry newEntry, // return entry to user
			ErrorModalResponse defaultResponce = ErrorModalResponse.None
		)
		{
			ErrorModalResponse responce;
			
			ErrorEntry entry = CreateLogEntry(
				componentName,
				errorType,
				errorText,
				caption,
				errorModal
			);
			
			// Return the error entry
			newEntry = entry;
			
			// Level_Info entries are never shown, even when a modal option is set; they are logged
			// with a None response.
			if (entry.errorModal==ErrorModalOptions.NoModal
			    || errorType==ErrorType.Level_Info)
			{
				// No more to do
				AddToErrorList(entry);
				return ErrorModalResponse.None;// default return value
			}

			// Modal options not listed below keep the OK button, and error types not listed keep
			// no icon.
			MessageBoxButton buttons = MessageBoxButton.OK;
			MessageBoxImage image = MessageBoxImage.None;
			switch (entry.errorModal)
			{
				case ErrorModalOptions.OK:
					buttons = MessageBoxButton.OK;
					break;
				case ErrorModalOptions.OKCancel:
					buttons = MessageBoxButton.OKCancel;
					break;
				case ErrorModalOptions.YesNo:
					buttons = MessageBoxButton.YesNo;
					break;
				case ErrorModalOptions.YesNoCancel:
					buttons = MessageBoxButton.YesNoCancel;
					break;
				default:
					break;
			}

			switch (entry.errorType)
			{
				case ErrorType.Level_InfoModal:
					image = MessageBoxImage.Information;
					break;
				
				case ErrorType.Level_WarningModal:
					image = MessageBoxImage.Warning;
					break;
				
				case ErrorType.Level_ErrorModal:
					image = MessageBoxImage.Error;
					break;
				
				default:
					break;
			}

			// The caller's default response becomes the preselected result; for example, the
			// default None converts to MessageBoxResult.None.
			MessageBoxResult defaultAnswer = ConvertResponce2Result(defaultResponce);
			MessageBoxResult answer = BraverenMessageBox.Show(
				owner,
				entry.errorText,
				caption,
				buttons,
				image,
				defaultAnswer);

			// The answer is stored on the entry before it is added, so anyone watching ErrorList
			// sees the entry with its response already filled in.
			entry.modalResponse = ConvertResult2Responce(answer);
			
			// Add the error entry
			AddToErrorList(entry);
			
			return entry.modalResponse;
		}

		///////////////////////////////////////////////////////////////////////

		private static MessageBoxResult ConvertResponce2Result(
			ErrorModalResponse responce
		)
		{
			// Responses with no message-box counterpart, including None, fall to the default and
			// stay None.
			MessageBoxResult result = MessageBoxResult.None;
		  switch (responce)
		  {
		  		case ErrorModalResponse.Ok:
		  			result=MessageBoxResult.OK;
					break;
		  		case ErrorModalResponse.Cancel:
		  			result=MessageBoxResult.Cancel;
					break;
		  		case ErrorModalResponse.Yes:
		  			result=MessageBoxResult.Yes;
					break;
		  		case ErrorModalResponse.No:
		  			result=MessageBoxResult.No;
					break;
		  			
				default:
					break;
		  }
		  return result;	
		}	

		/// <summary>
		/// Inverse of ConvertResponce2Result: OK, Cancel, Yes and No map across, and any other
		/// result gives ErrorModalResponse.None.
		/// </summary>
		private static ErrorModalResponse ConvertResult2Responce(
			MessageBoxResult boxResult
		)
		{
			ErrorModalResponse responce = ErrorModalResponse.None;
		  switch (boxResult)
		  {
		  		case MessageBoxResult.OK:
		  			responce=ErrorModalResponse.Ok;
					break;
		  		case MessageBoxResult.Cancel:
		  			responce=ErrorModalResponse.Cancel;
					break;
		  		case MessageBoxResult.Yes:
		  			responce=ErrorModalResponse.Yes;
					break;
		  		case MessageBoxResult.No:
		  			responce=ErrorModalResponse.No;
					break;
		  			
				default:
					break;
		  }
		  return responce;	
		}	

		#region IApplyCancel Members

		/// <summary>
		/// The model keeps no pending edits, so both apply and cancel simply report success.
		/// </summary>
		public bool ApplyChanges()
		{
			return true;
		}

		public bool CancelChanges()
		{
			return true;
		}

		#endregion
		private ObservableCollection<ErrorEntry> _ErrorList = new ObservableCollection<ErrorEntry>();
	}
}
