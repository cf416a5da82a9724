/*
 * Reports to handlers whether a transformation succeeded, which operator ran it and, when one was
 * produced, a new document ID.
 */
using System;

namespace Braveren.TaltaNia
{
	public class TransformationFinishedEventArgs : EventArgs
	{
		private bool _isSucceed;
		private OperatorId _transformerID;
		private uint _newDocumentID;

		public TransformationFinishedEventArgs(bool isSucceed, OperatorId transformerID, uint newDocumentID)
		{
			_isSucceed = isSucceed;
			_transformerID = transformerID;
			_newDocumentID = newDocumentID;
		}

		/// <summary>
		/// Sets NewDocumentID to 0, so 0 is what handlers see when no ID was supplied.
		/// </summary>
		public TransformationFinishedEventArgs(bool isSucceed, OperatorId transformerID)
		{
			_isSucceed = isSucceed;
			_transformerID = transformerID;
			_newDocumentID = 0;
		}

		public bool IsSucceed
		{
			get{return _isSucceed;}
		}

		public OperatorId TransformerID
		{
			get
			{
				return _transformerID;
			}
		}

		public uint NewDocumentID
		{
			get
			{
				return _newDocumentID;
			}
		}
	}
}
