/*
 * Hands out a new CCommandExecuter for every request, and these executers share at most two
 * workers, chosen round-robin from a request counter. The single instance is created on the first
 * call to Instance.
 */
using System.Collections.Generic;

namespace Braveren.TaltaNia
{
  class CCommandExecuterPool
  {
    #region Public interface
    public static CCommandExecuterPool Instance()
    {
      if (_commandExecuterPool == null)
      {
        _commandExecuterPool = new CCommandExecuterPool();
      }
      return _commandExecuterPool;
    }

    /// <summary>
    /// Example: requests 0 and 1 create workers bound to executers #0 and #1; request 2 gets index
    /// 0 and reuses #0's worker, and request 3 reuses #1's.
    /// </summary>
    public ICommandExecuter Get(Braveren.AppFramework.ICommandSequence cmdSequence)
    {
      //create the command executer
      int index = (int)(_requestCounter % _maxNumberOfWorkers);
      CCommandExecuter cmdExec = new CCommandExecuter("Command Executer #" + _requestCounter);
      if (_requestCounter < _maxNumberOfWorkers)
      {
        //by default create a worker for the executer
        _workers[index] = new CCommandExecuterWorker(cmdExec);
      }
      _requestCounter++;
      cmdExec.SetWorker(_workers[index]);
      return cmdExec;
    }

    #endregion Public interface

    #region private data members

    private const int _maxNumberOfWorkers = 2;
    private uint _requestCounter = 0;
    private static CCommandExecuterPool _commandExecuterPool = null;
    private Dictionary<int, CCommandExecuterWorker> _workers = new Dictionary<int, CCommandExecuterWorker>();
    #endregion private data members
  }
}
