using System;
using System.Threading;			// for AutoResetEvent
using System.Collections.Generic;

using Braveren.AppFramework;

namespace Braveren.TaltaNia
{
	// Implementation of the data for a lock on a CommandContext
	// including a re-entry count
	internal class ContextLockInfo
	{
		/// <summary>
		/// Held weakly, so a collected sequence leaves a dead lock that the next TryLock or Unlock
		/// removes.
		/// </summary>
		private WeakReference	_owner;			// command sequence
		private int				_count;			// re-entry count
		private int				_threadId;		// guard for reentrant, multi-thread
		private AutoResetEvent	_changedEvent;	// any lock changes to this record

		public ContextLockInfo(object owner)
		{
			_owner = new WeakReference(owner);
			_count = 1;
			// Captures the creating thread.
			_threadId = System.Threading.Thread.CurrentThread.ManagedThreadId;
			_changedEvent = new AutoResetEvent(false);
		}

		private ContextLockInfo()
		{
		}

		public object  Owner
		{
			set { _owner.Target = value; }
			get { return _owner.Target; }
		}

		/// <summary>
		/// Clears the owner and wakes one waiter on the auto-reset event, which then rechecks the
		/// map.
		/// </summary>
		public void Release()
		{
			_owner.Target = null;
			_count = 0;
			_threadId = 0;

			_changedEvent.Set();        
		}
		public int Count
		{
			set { _count = value; }
			get { return _count; }
		}

		public int ThreadId
		{
			get { return _threadId; }
		}

		public WaitHandle ChangedEvent
		{
			get { return _changedEvent; }
		}
	}

	// Service to allow CommandSequences to lock a CommandContext
	// for safe read, write access
	internal static class CommandContextLock
	{
		private static object					_lock = new object();
		// map of CommandContext, CommandContextLock
		private static Dictionary<CommandContext, ContextLockInfo> _contextLocks = new Dictionary<CommandContext, ContextLockInfo>();

		// Attempt to lock the CommandContext for the given owner
		// cannot block more than timeout milliseconds
		//
		// Implementation notes: there is a global lock stored for each context.  we can't
		// lock the context itself since the context itself may not have been constructed yet
		// hence there is a parallel map of contexts to locks.  When a lock already exists
		// we must wait to get it via][application threads.
		// Reentrant for serial access (same thread) since we have a re-entrant count
		internal static bool TryLock(CommandContext context, object owner, int timeout)
		{
			// TickCount arithmetic; with timeout 500 started at tick 1000, retries stop at tick
			// 1500.
			int startTime = Environment.TickCount;
			int endTimeLimit = startTime + timeout;
			bool foundIntersection = false;

			int contextThreadId = System.Threading.Thread.CurrentThread.ManagedThreadId;
			
			// a lock should never block on an empty context
			if (context.IsEmpty)
			{
				return true;
			}

			// a timeout of 0 tries once without waiting;
			// otherwise we retry until the total amount of time expires.
			while (timeout == 0 || Environment.TickCount < endTimeLimit)
			{
				// get global exclusive lock on locking structures
				if(!Monitor.TryEnter(_lock, timeout))
				{
					return false;
				}

				ContextLockInfo lockInfo = null;
				try
				{   
					foundIntersection = false;
					lockInfo = null;        

					// determine if any lock on our context already exists
					// by searching for the context itself, then intersecting groups.
					if(!_contextLocks.TryGetValue(context, out lockInfo))
					{
						foreach(CommandContext existingContext in _contextLocks.Keys)
						{
							// A lock on an overlapping context blocks this one even when the
							// owners match, because re-entry only counts exact-key matches.
							if(existingContext.Overlaps(context))
							{
								lockInfo = _contextLocks[existingContext];
								foundIntersection = true;
								break;
							}
						}

					}
					
					// lock exists. see if the lock is owned by our owner already
					// we could conceivably be overwriting a lock for a CommandSequence that
					// is dead but we are not being informed about it, however this is acceptable
					// behavior (the dead lock can be reverted the next time they try to lock
					// or unlock)
					if(!foundIntersection)
					{
						if (lockInfo != null)
						{
							object lockOwner = lockInfo.Owner;
							// see if lock is for a dead command sequence
							// get rid of it if that is the case
							if(lockOwner == null)
							{
								// The dead entry is dropped and waiters are woken. lockInfo stays
								// non-null, so this pass falls through to the wait and retries while
								// time is left.
								_contextLocks.Remove(context);		// remove dead lock
								lockInfo.Release();		// tell anyone waiting on it
							}
							else
							{
								if(Object.ReferenceEquals(lockOwner, owner))
								{
									// lock is inherited by us, increment count
									lockInfo.Count += 1;
									return true;
								}
							}
						}

						// there was no existing lock OR it was just released or overwritten
						// add a new CCommandContextLock for this context, providing the 
						// command sequence as the owner, only if no other lock just got made
						if(lockInfo == null)
						{
							// no existing lock so take it
							lockInfo = new ContextLockInfo(owner);
							_contextLocks.Add(context, lockInfo);
							return true;
						}
					}
				}
				finally
				{
					Monitor.Exit(_lock);
				}
			
				// Can't do it. enough already?  If not, wait and retry
				// only wait if we found another lock we intersect with or
				// the lock was added by someone else while we were working
				// there doesn't seem to be a way to combine these two
				// events into a single wait
				
				int waitTime = endTimeLimit - Environment.TickCount;

				// With a zero timeout, waitTime is never positive, so the loop ends after one try.
				if (waitTime > 0)
				{
					// lockInfo is never null here, because both the found and the intersecting
					// paths set it before falling through.
					if (!lockInfo.ChangedEvent.WaitOne(waitTime, false))
					{
						break;
					}
					// the event is only set when this record is retired, so pass the
					// signal on to the next thread waiting on it
					((EventWaitHandle)lockInfo.ChangedEvent).Set();
				}
				else
				{
					break;
				}
			}
			
			return false;
		}
		
		/// <summary>
		/// Decrements the exact-key lock held by owner and frees it when the count reaches 0. An
		/// unknown or foreign context throws.
		/// </summary>
		internal static void Unlock(CommandContext context, object owner)
		{
			ContextLockInfo lockInfo = null;

			if (context.IsEmpty)
			{
				return;
			}
			
			lock(_lock)
			{       
				// do as above, to determine if we really own the lock
				// it is probably not an error if somehow we can't find our lock
				 
				if(!_contextLocks.TryGetValue(context, out lockInfo))
				{
					foreach(CommandContext existingContextMatch in _contextLocks.Keys)
					{
						if(existingContextMatch.Overlaps(context))
						{
							// An overlapping lock whose key differs cannot be released through
							// this context.
							throw new InvalidOperationException("The CommandContext cannot be locked, a different intersecting context holds the lock!");
						}
					}
					
					// Unlocking a context that has no lock throws rather than being ignored.
					throw new InvalidOperationException("The CommandContext is not currently locked");
				}
				
				// release the lock if the count was decremented to zero,
				// otherwise this was a re-entrant lock so the context should
				// stay locked
				object lockOwner = lockInfo.Owner;
				if(lockOwner != null)
				{
					if(Object.ReferenceEquals(lockOwner, owner))
					{
						lockInfo.Count -= 1;
						if(lockInfo.Count == 0)
						{				
							// no longer locked by command sequence
							_contextLocks.Remove(context);
						}
						else
						{
							// lockInfo is still valid, but we dont need to notify since
							// we stay locked, our count was just decremented
							lockInfo = null;
						}
					}
					else
					{
						// they should not be allowed to release this lock
						throw new InvalidOperationException("Attempted to release lock for non-legitimate owner!");
					}
				}
				else // lock was a dead owner, remove it
				{       
					// remove the dead lock, who cares whose it was
					_contextLocks.Remove(context);
				}
			}

			// notify other threads if the lock was released
			// AFTER being removed from the lock collection
			// must do this outside the lock or we deadlock
			if (lockInfo != null)
			{
				// Waiters are woken only after the entry is removed and _lock is left, so they
				// find the slot free when they retry.
				lockInfo.Release();		// tell anyone waiting on it
			}
		}
	}
}
