/*
 * An IAsyncResult that a caller or worker completes through SetCompleted, which sets IsCompleted
 * and signals the wait handle together under one lock.
 */
using System;
using System.Threading;

namespace Braveren.TaltaNia
{
    #region ExecutionAsyncResult class

    public class ExecutionAsyncResult : IAsyncResult
    {
      #region Data members

      private object _state;
      private bool _completed;
      private object _lock = new object();
      /// <summary>
      /// ManualResetEvent stays signalled once Set, releasing every waiter.
      /// </summary>
      private ManualResetEvent _handle = new ManualResetEvent(false);

      #endregion Data members

      #region Construction/Destruction

      /// <summary>
      /// Being private, the parameterless constructor leaves only the constructor that takes a
      /// state object open to callers.
      /// </summary>
      private ExecutionAsyncResult() { }
      public ExecutionAsyncResult(object state) { _state = state; }

      #endregion Construction/Destruction

      #region Methods

      public void SetCompleted()
      {
        lock (_lock)
        {
          _completed = true;
          _handle.Set();
        }
      }

      #endregion Methods

      #region Members from IAsyncResult

      public object AsyncState
      {
        get { lock (_lock) { return _state; } }
      }
  
      public WaitHandle AsyncWaitHandle
      {
        get { lock (_lock) { return _handle; } }
      }

      /// <summary>
      /// Always false, even when CCommandExecuter completes a skipped command on the calling
      /// thread.
      /// </summary>
      public bool CompletedSynchronously
      {
        get { return false; }
      }

      public bool IsCompleted
      {
        get { lock (_lock) { return _completed; } }
      }

      #endregion Members from IAsyncResult
    }

    #endregion ExecutionAsyncResult class
}
