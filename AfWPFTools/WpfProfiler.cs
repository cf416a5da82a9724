/*
 * Profiles WPF layout, dispatcher and render work by reading WPF's event trace through a
 * TraceController session and a WpfEventConsumer. Elements are marked for instrumentation through
 * the Instrument attached property or the Instrument methods, which hand them to
 * VisualTreePerfHelper. Each StartTrace variant resets the totals and runs RunTrace asynchronously
 * through a delegate's BeginInvoke; RunTrace configures the session and then blocks in ReadEvents.
 * A one-second DispatcherTimer calls Report on the dispatcher thread, which drains queued layout,
 * dispatcher and render summaries, prints them with Dbg.Traceln and adds to the totals. The
 * TraceState machine, advanced while reports drain events, decides when StopTrace runs the final
 * report, stops the session and timer, and prints the summary. _traceSession and _eventConsumer
 * are written on the trace thread and read on the dispatcher thread.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using System.Windows.Threading;
using System.Xml.Serialization;
using Microsoft.WpfPerformance.EventTrace;

namespace Braveren.AppFramework.WPF
{
   public class WpfProfiler
   {
      public WpfProfiler()
      {

      }

      /// <summary>
      /// Setting this attached property routes through OnInstrumentPropertyChanged.
      /// </summary>
      public static readonly DependencyProperty InstrumentProperty =
         DependencyProperty.RegisterAttached("Instrument", typeof(string), typeof(WpfProfiler), new FrameworkPropertyMetadata(OnInstrumentPropertyChanged));

      /// <summary>
      /// Ignores anything that is not a FrameworkElement and does not check ProfilingEnabled. The
      /// value "Children" defers to the next layout by queuing the element in ElementsToInstrument;
      /// any other value, including null when the property is cleared, instruments the element
      /// itself at once.
      /// </summary>
      public static void OnInstrumentPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
      {
         FrameworkElement elem = d as FrameworkElement;
         if (elem == null)
         {
            return;
         }
         else
         {
            if (e.NewValue as string == "Children")
            {
               // we will traverse the element's tree next time layout occurs
               VisualTreePerfHelper.ElementsToInstrument.Add(elem);
            }
            else
            {
               VisualTreePerfHelper.InstrumentElement(elem, false);
            }
         }
      }

      public static void SetInstrument(DependencyObject element, string config)
      {
         element.SetValue(InstrumentProperty, config);
      }

      public static string GetInstrument(DependencyObject element)
      {
         return (string)element.GetValue(InstrumentProperty);
      }

      /// <summary>
      /// Static switch checked by the public entry points and StartTrace; while it is false they
      /// return without doing anything.
      /// </summary>
      public static bool ProfilingEnabled { get; set; }

      public bool ReportExclusiveTimings { get; set; } // bad if true: exclusive time cannot be computed accurately because of async traces

      /// <summary>
      /// In milliseconds, compared with layout pass and dispatcher operation durations; items below
      /// it are not printed but still count toward the totals.
      /// </summary>
      public double ReportThreshold { get; set; }  // Subitems taking less than this amount of time are not reported

      public enum SortKey { Chronological, InclusiveDuration, DepthThenDuration, LogicalTree };
      /// <summary>
      /// Chooses how SortEventSummaryList groups measured and arranged elements before
      /// PrintLayoutEventTree prints them.
      /// </summary>
      public SortKey EventSortKey { get; set; }

      // attaches the instrumentation listener
      public void InstrumentElement(UIElement elem, bool recursive)
      {
         if (!ProfilingEnabled) { return; }

         VisualTreePerfHelper.InstrumentElement(elem, true);
      }

      // recursively instruments the given element and all its children in layout events.
      // this method must be invoked on the wpf dispatcher thread.
      public void InstrumentElementTreeOnLayout(UIElement elem)
      {
         if (!ProfilingEnabled) { return; }

         // we will traverse the element's tree next time layout occurs
         VisualTreePerfHelper.ElementsToInstrument.Add(elem);
      }

      public void StartTrace()
      {
         // RunForever is never changed by the report loops, so this trace ends only when StopTrace
         // is called explicitly.
         StartTrace(TraceState.RunForever);
      }

      // Measure/Arrange events appear shortly before the next Render event is posted/dispatched
      // If the element visual tree is not dirty at that point, we can assume layout work is over
      public void TraceLayoutUntilNextRender()
      {
         StartTrace(TraceState.WaitingForLayout);
      }

      // Continue profiling until all pending layout work is completed
      public void TraceLayoutUntilIdle()
      {
         StartTrace(TraceState.RunUntilIdle);
      }

      /// <summary>
      /// Resets all totals so the final summary covers only this run.
      /// </summary>
      private void StartTrace(TraceState initState)
      {
         if (!ProfilingEnabled) { return; }

         _traceState = initState;
         _totalLayoutMs = 0.0;
         _totalRenderBatchMs = 0.0;
         _totalDispatcherOpsMs = 0.0;
         _inRenderDispatcherOpsMs = 0.0;
         _inRenderLayoutMs = 0.0;

         // start tracing in a separate thread so that all incoming wpf events are captured
         // wpf guarantees that incoming event order is as expected (ie. timestamp values increase)
         Action runTraceAction = new Action(RunTrace);
         // RunTrace runs off the dispatcher thread; the returned IAsyncResult is polled by
         // StopTraceDelayed to learn when ReadEvents has returned.
         _runTraceAsyncResult = runTraceAction.BeginInvoke(null, null);

         // Report analysis is triggered in ticks
         _timer.Interval = TimeSpan.FromSeconds(1f);
         // DispatcherTimer ticks on its dispatcher's thread, so Report and the state transitions
         // it drives run there, not on the trace thread.
         _timer.Tick += new EventHandler(TickReportProfile);
         _timer.Start();

         Dbg.Traceln(DebugUser.Perf.Misc.WpfLayout, "WpfProfiler", string.Format("Trace ({0}, report threshold={1}ms) started {2}", initState.ToString(), ReportThreshold, DateTime.Now));

         // The idle stop is queued immediately; it cannot run until the dispatcher has drained all
         // higher-priority work.
         if (_traceState == TraceState.RunUntilIdle)
         {
            TriggerStopOnIdle();
         }
      }

      private void TriggerStopOnIdle()
      {
         // idle can only occur after render is complete, so add a special method at idle time to stop
         Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, new Action(StopTraceDelayed));
      }

      /// <summary>
      /// _traceSession is assigned by RunTrace on the other thread, so until it appears this method
      /// keeps requeuing itself at the next idle.
      /// </summary>
      private void StopTraceDelayed()
      {
         // the trace thread has not created the session yet - try again at the next idle
         if (_traceSession == null)
         {
            TriggerStopOnIdle();
            return;
         }

         // got to idle - wait until trace session has flushed
         _traceSession.StopTrace();

         // Polls every 500ms at idle priority until RunTrace has finished; the tick then stops its
         // own timer and calls StopTrace, which prints the final report and summary.
         DispatcherTimer traceSessionWaitTimer = new DispatcherTimer(DispatcherPriority.ApplicationIdle);
         traceSessionWaitTimer.Interval = TimeSpan.FromMilliseconds(500);
         traceSessionWaitTimer.Tick += delegate(object o, EventArgs e)
         {
            if (_runTraceAsyncResult.IsCompleted)
            {
               ((DispatcherTimer)o).Stop();
               StopTrace();
            }
            else
            {
               Dbg.Traceln(DebugUser.Perf.Misc.WpfLayout, "WpfProfiler", "Waiting for trace session to finish...");
            }
         };

         traceSessionWaitTimer.Start();
      }

      /// <summary>
      /// The _timer.IsEnabled guard makes every call after the first a no-op. Report runs before
      /// the session and timer are stopped so that remaining queued events are drained, and the
      /// summary is printed last from the completed totals.
      /// </summary>
      public void StopTrace()
      {
         if (!ProfilingEnabled || !_timer.IsEnabled) { return; }

         Dbg.Traceln(DebugUser.Perf.Misc.WpfLayout, "WpfProfiler", string.Format("Trace stopped {0}", DateTime.Now));

         Report();

         _traceSession.StopTrace();
         _timer.Stop();

         ReportTraceSummary();
      }

      /// <summary>
      /// Constructed during field initialization, so it is tied to the dispatcher of the thread
      /// that creates the WpfProfiler.
      /// </summary>
      private System.Windows.Threading.DispatcherTimer _timer = new System.Windows.Threading.DispatcherTimer();

      /// <summary>
      /// Written by RunTrace on the trace thread and read by Report and the stop methods on the
      /// dispatcher thread.
      /// </summary>
      TraceController _traceSession = null;
      WpfEventConsumer _eventConsumer = null;

      /// <summary>
      /// PrintLayoutEventTree takes a prefix of this string whose length is an element's indent, so
      /// an indent must not exceed the string's length.
      /// </summary>
      const string indentString = "| | | | | | | | | | | | | | | | | | | | | | | | | | | | | | | | | | | | | | | | | | | | | | | | | | | | | | | | | | | | | | | | ";

      /// <summary>
      /// Runs on the asynchronous delegate thread. It requests a real-time session with thread and
      /// system-call flags at verbose level, and creates the consumer before the session starts.
      /// </summary>
      private void RunTrace()
      {
         _traceSession = TraceController.WpfController;

         _traceSession.LogFileMode = EVENT_TRACE_FILE_MODE.EVENT_TRACE_REAL_TIME_MODE;
         _traceSession.EnableFlags = EVENT_TRACE_FLAG.THREAD | EVENT_TRACE_FLAG.SYSTEMCALL;
         _traceSession.EnableLevel = TRACE_LEVEL.VERBOSE;

         _eventConsumer = new WpfEventConsumer(new TraceConsumer(_traceSession));

         ErrorCode result = _traceSession.StartTrace();

         // Access denied is reported and the run ends at once, with no retry.
         if (result == ErrorCode.ERROR_ACCESS_DENIED)
         {
            Dbg.Traceln(DebugUser.Perf.Misc.WpfLayout, "WpfProfiler", "RunTrace() failed - please run as administrator");
            StopTrace();
            return;
         }

         ErrorCode hr = ErrorCode.ERROR_SUCCESS;
         // Any other failure gets exactly one stop-and-restart; hr stays ERROR_SUCCESS when the
         // first start already succeeded. If the restart fails too, the method returns without
         // enabling the trace or reading events.
         if (result != ErrorCode.ERROR_SUCCESS)
         {
            // restart the session once if it could not be started
            _traceSession.StopTrace();
            hr = _traceSession.StartTrace();
         }
         if (hr == ErrorCode.ERROR_SUCCESS)
         {
            //Start listening
            hr = _traceSession.EnableTrace();
            if (hr == ErrorCode.ERROR_SUCCESS)
            {
               // StopTraceDelayed depends on this call returning once the session is stopped,
               // which completes _runTraceAsyncResult.
               _eventConsumer.ReadEvents(); // note: this method may block
            }
         }
      }

      /// <summary>
      /// WaitingForLayout becomes WaitingForRender when a layout summary is consumed.
      /// WaitingForRender becomes Finished and stops the trace at the next render summary, unless
      /// layout is still dirty, in which case it returns to WaitingForLayout. RunForever and
      /// RunUntilIdle are never changed by the report loops.
      /// </summary>
      enum TraceState { RunForever, WaitingForLayout, WaitingForRender, Finished, RunUntilIdle };
      private TraceState _traceState;

      /// <summary>
      /// Event times are in 100-nanosecond ticks, so ticksPerMSec is 10000; for example, a span of
      /// 25000 ticks reports as 2.5ms.
      /// </summary>
      readonly double ticksPerSec = 1e7;
      readonly double ticksPerMSec = 1e7 / 1e3;
      /// <summary>
      /// These totals accumulate across every report of one trace; the two in-render values are
      /// subsets used to derive the summary's "Other" rows.
      /// </summary>
      private double _totalLayoutMs;
      private double _totalRenderBatchMs;
      private double _totalDispatcherOpsMs;
      private double _inRenderLayoutMs;
      private double _inRenderDispatcherOpsMs;

      private IAsyncResult _runTraceAsyncResult;

      /// <summary>
      /// Ignores a tick that was already queued when the timer was stopped.
      /// </summary>
      private void TickReportProfile(object sender, EventArgs e)
      {
         if (!_timer.IsEnabled) { return; }

         Report();
      }

      /// <summary>
      /// The "Other" rows come from subtraction; for example, 40ms of dispatcher operations of
      /// which 15ms were RenderMessageHandler calls prints Other as 25ms.
      /// </summary>
      private void ReportTraceSummary()
      {
         Dbg.Traceln(DebugUser.Perf.Misc.WpfLayout, "WpfProfiler", "");
         Dbg.Traceln(DebugUser.Perf.Misc.WpfLayout, "WpfProfiler", "==== Trace summary =====================================================");
         Dbg.Traceln(DebugUser.Perf.Misc.WpfLayout, "WpfProfiler", string.Format("{0,7:F1}ms | Layout (Measure/Arrange)", _totalLayoutMs));
         Dbg.Traceln(DebugUser.Perf.Misc.WpfLayout, "WpfProfiler", string.Format("{0,7:F1}ms | Dispatcher operations", _totalDispatcherOpsMs));
         Dbg.Traceln(DebugUser.Perf.Misc.WpfLayout, "WpfProfiler", string.Format("{0,7:F1}ms |   Dispatched RenderMessageHandler calls", _inRenderDispatcherOpsMs));
         Dbg.Traceln(DebugUser.Perf.Misc.WpfLayout, "WpfProfiler", string.Format("{0,7:F1}ms |   Other", _totalDispatcherOpsMs - _inRenderDispatcherOpsMs));
         Dbg.Traceln(DebugUser.Perf.Misc.WpfLayout, "WpfProfiler", string.Format("{0,7:F1}ms | Render batch construction (RenderMessageHandler)", _totalRenderBatchMs));
         Dbg.Traceln(DebugUser.Perf.Misc.WpfLayout, "WpfProfiler", string.Format("{0,7:F1}ms |   Layout during Render batch construction", _inRenderLayoutMs));
         Dbg.Traceln(DebugUser.Perf.Misc.WpfLayout, "WpfProfiler", string.Format("{0,7:F1}ms |   Other (Loaded, Unloaded, CompositionTarget.Rendering,...)", _totalRenderBatchMs - _inRenderLayoutMs));
         Dbg.Traceln(DebugUser.Perf.Misc.WpfLayout, "WpfProfiler", "========================================================================");
      }

      /// <summary>
      /// Flushes the session so buffered events reach the consumer, then drains everything queued
      /// by passing long.MaxValue. Layout is drained before render so a WaitingForLayout to
      /// WaitingForRender transition is already made when render summaries are checked in the same
      /// report.
      /// </summary>
      public void Report()
      {
         _traceSession.FlushTrace();

         Dbg.Traceln(DebugUser.Perf.Misc.WpfLayout, "WpfProfiler", string.Format("==== Live trace (report interval: {0}ms) ==============================", _timer.Interval.TotalMilliseconds));

         PrintLayoutEventsBefore(long.MaxValue);
         PrintDispatcherEventsBefore(long.MaxValue);
         PrintRenderEventsBefore(long.MaxValue);
      }

      private void PrintLayoutEventsBefore(long timeStamp)
      {
         Dbg.Traceln(DebugUser.Perf.Misc.WpfLayout, "WpfProfiler", "");
         Dbg.Traceln(DebugUser.Perf.Misc.WpfLayout, "WpfProfiler", "------ Layout ----------------------------------------------------------");
         LayoutPassSummary summary;
         do
         {
            // Each call takes the next queued layout pass; the loop ends when none is left or one
            // starts after timeStamp.
            summary = _eventConsumer.GetLayoutSummary();

            if (summary == null || summary.LayoutStartTime > timeStamp) { break; }

            if (_traceState == TraceState.WaitingForLayout)
            {
               _traceState = TraceState.WaitingForRender;
            }

            // Ticks to milliseconds, added to the total before the threshold check so that skipped
            // passes still count.
            double layoutMs = (summary.LayoutEndTime - summary.LayoutStartTime) / ticksPerMSec;
            _totalLayoutMs += layoutMs;

            // In a do-while, continue jumps to the condition; summary is non-null here, so the
            // loop goes on to the next pass.
            if (layoutMs < ReportThreshold) continue;

            Dbg.Traceln(DebugUser.Perf.Misc.WpfLayoutVerbose, "WpfProfiler", "");
            Dbg.Traceln(DebugUser.Perf.Misc.WpfLayoutVerbose, "WpfProfiler", string.Format("{0,7:F1}ms | Layout pass: {1} elements measured, {2} elements arranged", layoutMs, summary.MeasuresCompleted, summary.ArrangesCompleted));

            if (summary.MeasuredElements.Count > 0)
            {
               Dbg.Traceln(DebugUser.Perf.Misc.WpfLayoutVerbose, "WpfProfiler", "");
               Dbg.Traceln(DebugUser.Perf.Misc.WpfLayoutVerbose, "WpfProfiler", "Measure pass logical tree breakdown:");
               List<List<ElementLayoutSummary>> eventTree = SortEventSummaryList(summary.MeasuredElements);
               PrintLayoutEventTree(eventTree, "M");
            }

            if (summary.ArrangedElements.Count > 0)
            {
               Dbg.Traceln(DebugUser.Perf.Misc.WpfLayoutVerbose, "WpfProfiler", "");
               Dbg.Traceln(DebugUser.Perf.Misc.WpfLayoutVerbose, "WpfProfiler", "Arrange pass logical tree breakdown:");
               List<List<ElementLayoutSummary>> eventTree = SortEventSummaryList(summary.ArrangedElements);
               PrintLayoutEventTree(eventTree, "A");
            }
         } while (summary != null);
      }

      /// <summary>
      /// Prints each group in order, indenting every element by its indent value; in exclusive mode
      /// the exclusive time is printed next to the inclusive time.
      /// </summary>
      private void PrintLayoutEventTree(List<List<ElementLayoutSummary>> eventTree, string label)
      {
         foreach (List<ElementLayoutSummary> summaryList in eventTree)
         {
            foreach (ElementLayoutSummary els in summaryList)
            {
               if (ReportExclusiveTimings)
               {
                  Dbg.Traceln(DebugUser.Perf.Misc.WpfLayoutVerbose, "WpfProfiler", string.Format("{0} {1}{2:F2}ms inc, {3:F2}ms exc -- {4}", label, indentString.Substring(0, els.indent),
                     els.inclusiveTime / ticksPerMSec, els.exclusiveTime / ticksPerMSec, VisualTreePerfHelper.GetElementName(els.elementID)));
               }
               else
               {
                  Dbg.Traceln(DebugUser.Perf.Misc.WpfLayoutVerbose, "WpfProfiler", string.Format("{0} {1}{2:F2}ms -- {3}", label, indentString.Substring(0, els.indent),
                     els.inclusiveTime / ticksPerMSec, VisualTreePerfHelper.GetElementName(els.elementID)));
               }
            }
         }
      }

      /// <summary>
      /// InclusiveDuration builds the chronological groups first and then orders the groups by
      /// their first element's inclusive time, longest first.
      /// </summary>
      private List<List<ElementLayoutSummary>> SortEventSummaryList(List<ElementLayoutSummary> summaryList)
      {
         List<List<ElementLayoutSummary>> sortedTree = new List<List<ElementLayoutSummary>>();
         switch (EventSortKey)
         {
            case SortKey.LogicalTree:
               SortEventSummaryListIntoLogicalTree(summaryList, sortedTree);
               break;
            case SortKey.Chronological:
               SortEventSummaryListChronological(summaryList, sortedTree);
               break;
            case SortKey.InclusiveDuration:
               SortEventSummaryListChronological(summaryList, sortedTree);
               sortedTree.Sort(SortSummaryListByDuration);
               break;
         }
         return sortedTree;
      }

      // use the Id tree collected by instrumentation to sort eventSummaries into a tree
      private void SortEventSummaryListIntoLogicalTree(List<ElementLayoutSummary> summaryList, List<List<ElementLayoutSummary>> tree)
      {
         List<ElementLayoutSummary> currentBranch = new List<ElementLayoutSummary>();
         SortEventSummaryListIntoLogicalTreeRec(VisualTreePerfHelper.ElementIdTree, summaryList, currentBranch, tree, 0);
      }

      /// <summary>
      /// Depth-first walk over the collected id tree, where each root-to-leaf path becomes one
      /// printed group. The first child extends the parent's list, while later children start a
      /// fresh list, so ancestors are printed only once. For example, root R with leaf children A
      /// and B yields [R, A] and [B], with indents 0, 1 and 1. Ids without a summary are skipped
      /// but still deepen the indent, and summaries whose id is not in the tree are never printed.
      /// </summary>
      private void SortEventSummaryListIntoLogicalTreeRec(IdNode idNode, List<ElementLayoutSummary> summaryList, List<ElementLayoutSummary> currentBranch, List<List<ElementLayoutSummary>> tree, int depth)
      {
         ElementLayoutSummary summary = FindSummaryById(summaryList, idNode.Id);

         if (summary != null)
         {
            summary.indent = depth;
            currentBranch.Add(summary);
         }

         if (idNode.Children == null || idNode.Children.Count == 0)
         {
            tree.Add(currentBranch);
            return;
         }

         bool firstChild = true;
         for (int i = 0; i < idNode.Children.Count; ++i)
         {
            if (false == firstChild)
            {
               // need to branch out into a new list so that that node can follow the correct chain of decendant ids
               currentBranch = new List<ElementLayoutSummary>();
            }

            SortEventSummaryListIntoLogicalTreeRec(idNode.Children[i], summaryList, currentBranch, tree, depth + 1);
            firstChild = false;
         }
      }

      /// <summary>
      /// List.Find returns the first match, or null when no summary has this id.
      /// </summary>
      private ElementLayoutSummary FindSummaryById(List<ElementLayoutSummary> summaryList, long id)
      {
         return summaryList.Find(delegate(ElementLayoutSummary x) { return x.elementID == id; });
      }

      /// <summary>
      /// Events arrive in order, and a group is a run of strictly decreasing StackDepth; an equal
      /// or greater depth starts a new group. Inserting at the front reverses each run so the
      /// shallowest item comes first, and its position becomes its indent. For example, depths 3,
      /// 2, 1, 4, 3 give groups [1, 2, 3] and [3, 4].
      /// </summary>
      private void SortEventSummaryListChronological(List<ElementLayoutSummary> summaryList, List<List<ElementLayoutSummary>> tree)
      {
         int lastDepth = 0;
         List<ElementLayoutSummary> currentList = null;

         foreach (ElementLayoutSummary item in summaryList)
         {
            if (item.StackDepth >= lastDepth)
            {
               // a new tree is starting - just divide them up into flat lists of indented items
               if (null != currentList)
               {
                  for (int i = 0; i < currentList.Count; ++i)
                  {
                     currentList[i].indent = i;
                  }

                  tree.Add(currentList);
               }

               currentList = new List<ElementLayoutSummary>();
            }

            currentList.Insert(0, item);
            lastDepth = item.StackDepth;
         }

         // Closes the final group, which the loop itself never adds.
         if (null != currentList)
         {
            for (int i = 0; i < currentList.Count; ++i)
            {
               currentList[i].indent = i;
            }

            tree.Add(currentList);
         }
      }

      /// <summary>
      /// Comparison for List.Sort that orders groups by their first element's inclusive ticks,
      /// descending.
      /// </summary>
      private int SortSummaryListByDuration(List<ElementLayoutSummary> elsList1, List<ElementLayoutSummary> elsList2)
      {
         ElementLayoutSummary node1 = elsList1[0];
         return (int)(elsList2[0].inclusiveTime - node1.inclusiveTime);
      }

      void PrintReportTimeDiff(EventSummary es)
      {
         // Shows how long after its timestamp the event was reported, in milliseconds.
         Dbg.Traceln(DebugUser.Perf.Misc.WpfLayoutVerbose, "WpfProfiler", string.Format("timestamp: {1} (report time - timestamp = {0:F2}ms)", (es.ReportTime - es.TimeStamp) / ticksPerMSec, es.TimeStamp));
      }

      /// <summary>
      /// Peeks before dequeuing, so summaries at or after timeStamp stay queued for a later report.
      /// </summary>
      private void PrintRenderEventsBefore(long timeStamp)
      {
         // !! Render threads events appear to be posted BEFORE normal dispatcher events.
         // this means that means that timestamps of events queued for printing do not
         // increase monontonically. To correct this while printing chronologically sorted stuff,
         // the render-thread and dispatcher events should be compared here before printing
         // to preserver time order, but how?? Is it allowed by the api to call logging code within
         // the RenderMessageHandler?

         Dbg.Traceln(DebugUser.Perf.Misc.WpfLayout, "WpfProfiler", "");
         Dbg.Traceln(DebugUser.Perf.Misc.WpfLayout, "WpfProfiler", "---- Render batch construction -+- without layout ----------------------");

         RenderSummary renderSummary = null;
         do
         {
            renderSummary = _eventConsumer.PeekRenderSummary();

            if (renderSummary != null && renderSummary.TimeStamp < timeStamp)
            {
               _eventConsumer.GetRenderSummary();

               // Only render-handler events print and add to the totals; the second column
               // subtracts the layout time measured inside the render.
               if (renderSummary.eventGuid == WpfEventConsumer.WClientRenderHandler)
               {
                  double renderMs = (renderSummary.endTime - renderSummary.startTime) / ticksPerMSec;
                  double batchNoLayoutMs = renderSummary.layoutTime / ticksPerMSec;
                  Dbg.Traceln(DebugUser.Perf.Misc.WpfLayoutVerbose, "WpfProfiler", string.Format("{0,7:F1}ms                       | {1,7:F1}ms", renderMs, renderMs - batchNoLayoutMs));

                  _totalRenderBatchMs += renderMs;
                  _inRenderLayoutMs += batchNoLayoutMs;
               }

               // Any consumed render summary, whatever its type, ends a WaitingForRender phase;
               // returning leaves the remaining render summaries queued for the next report.
               if (_traceState == TraceState.WaitingForRender)
               {
                  if (VisualTreePerfHelper.IsLayoutDirty)
                  {
                     _traceState = TraceState.WaitingForLayout;
                     return;
                  }
                  else
                  {
                     _traceState = TraceState.Finished;
                     // StopTrace calls Report again, which drains the remaining events before the
                     // session stops; the state is now Finished, so this branch is not entered
                     // again.
                     StopTrace();
                     return;
                  }
               }
            }
            else
            {
               renderSummary = null;
            }
         } while (renderSummary != null);
      }

      /// <summary>
      /// Same peek-then-dequeue pattern as the render loop. Operations still running are printed
      /// without a duration and add nothing to the totals.
      /// </summary>
      private void PrintDispatcherEventsBefore(long timeStamp)
      {
         Dbg.Traceln(DebugUser.Perf.Misc.WpfLayout, "WpfProfiler", "");
         Dbg.Traceln(DebugUser.Perf.Misc.WpfLayout, "WpfProfiler", "---- Dispatched operations ---------------------------------------------");

         DispatcherSummary dispOpSummary = null;
         do
         {
            dispOpSummary = _eventConsumer.PeekDispatcherSummary();

            if (dispOpSummary != null && dispOpSummary.TimeStamp < timeStamp)
            {
               _eventConsumer.GetDispatcherSummary();

               // An endTime of zero marks an operation whose end event has not been seen yet.
               if (dispOpSummary.endTime == 0)
               {
                  // operation has not completed
                  Dbg.Traceln(DebugUser.Perf.Misc.WpfLayoutVerbose, "WpfProfiler", string.Format("(runs)  | \"{0}\", prio {1}", dispOpSummary.operationName, dispOpSummary.priority));
               }
               else
               {
                  double opMs = (dispOpSummary.endTime - dispOpSummary.startTime) / ticksPerMSec;

                  if (opMs >= this.ReportThreshold)
                  {
                     Dbg.Traceln(DebugUser.Perf.Misc.WpfLayoutVerbose, "WpfProfiler", string.Format(" {2,7:F1}ms | \"{0}\", prio {1}", dispOpSummary.operationName, dispOpSummary.priority, opMs));
                  }

                  _totalDispatcherOpsMs += opMs;

                  // Operations whose name contains RenderMessageHandler also count toward the
                  // in-render subset that the summary splits out.
                  if (dispOpSummary.operationName.Contains("RenderMessageHandler"))
                  {
                     _inRenderDispatcherOpsMs += opMs;
                  }
               }
            }
            else
            {
               // Setting the summary to null ends the do-while.
               dispOpSummary = null;
            }
         } while (dispOpSummary != null);
      }
   }
}
