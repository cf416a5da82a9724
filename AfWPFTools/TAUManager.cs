using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Data;
using System.Windows.Threading;
using System.Reflection;
using System.Collections;

namespace Braveren.AppFramework.WPF
{
    /// <summary>
    /// Static registry for scripting access that holds named objects and named measurement results,
    /// and offers memory and leak diagnostics.
    /// </summary>
    public static class TAUManager
    {
        private delegate void CollectDelegate();

        /// <summary>
        /// Makes an auto generated seq. number managed by TAU, for TAU scripting access
        /// </summary>
        public static readonly DependencyProperty UniqueIDProperty
           = DependencyProperty.RegisterAttached("UniqueID",
                    typeof(string),
                   typeof(TAUManager),
                   new FrameworkPropertyMetadata("", FrameworkPropertyMetadataOptions.None));
        public static void SetUniqueID(UIElement element, string value)
        {
            element.SetValue(UniqueIDProperty, value);
        }
        public static string GetUniqueID(UIElement element)
        {
            return (string)element.GetValue(UniqueIDProperty);
        }

        /// <summary>
        /// Possiblity to get measurement results from TAU scripting. Note, that
        /// this function should only called if you really have generated such results
        /// with performance tests
        /// </summary>
        /// <param name="Time"> result of measurement </param>
        /// <param name="Details">Result of measurement</param>
        /// <param name="Name">should be the name of test </param>
        public static void TauMessResult(double Time, string Details, object Name)
        {
            // A Name that is not a string arrives here as null, and a null key makes the
            // dictionary indexer throw.
            RegisterMeasurement(Name as string, Time, Details);
        }

        public static bool RegisterMeasurement(string Name, double Time, string Details)
        {
            // The indexer overwrites, so a second result under the same name replaces the first;
            // the method always returns true.
            _MessDict[Name] = new MessResult(Time, Details);
            return true;
        }

        private class MessResult
        {
            public MessResult(double time, string details)
            {
                Time = time;
                Details = details;
            }
            public double Time;
            public string Details;
        }

        private static Dictionary<string, MessResult> _MessDict = new Dictionary<string, MessResult>();

        /// <summary>
        /// Get measurement result from TAU
        /// </summary>
        /// <param name="Name"></param>
        /// <returns></returns>
        public static double GetMeasurementTime(string Name)
        {
            MessResult res;
            if (_MessDict.TryGetValue(Name, out res))
                return res.Time;
            // An unknown name returns 0, which callers cannot tell apart from a measured time of
            // zero.
            return 0;
        }

        /// <summary>
        /// Get measurement details from TAU
        /// </summary>
        /// <param name="Name"></param>
        /// <returns></returns>
        public static string GetMeasurementDetails(string Name)
        {
            MessResult res;
            if (_MessDict.TryGetValue(Name, out res))
                return res.Details;
            // An unknown name returns an empty string rather than null.
            return "";
        }

        /// <summary>
        /// Register model in TAU. Typically this is called automatically in the
        /// init. But if you for example use Project.CreateInstance to create instances
        /// you can call this to register the instance as well
        /// </summary>
        /// <param name="Name"></param>
        /// <param name="Obj"></param>
        /// <returns></returns>
        public static bool RegisterObject(string Name, object Obj)
        {
            // Re-registering a name replaces the previous object. The static dictionary keeps the
            // object reachable until it is unregistered.
            _ObjDict[Name] = Obj;
            return true;
        }

        /// <summary>
        /// Unregister a name from the list
        /// </summary>
        /// <param name="Name"></param>
        /// <returns></returns>
        public static bool UnregisterObject(string Name)
        {
            // Returns false when the name was not registered.
            return _ObjDict.Remove(Name);
        }

        private static Dictionary<string, object> _ObjDict = new Dictionary<string, object>();
        /// <summary>
        /// Get an objecr from TAU by name
        /// </summary>
        /// <param name="Name"></param>
        /// <returns></returns>
        public static object GetObject(string Name)
        {
            object res;
            if (_ObjDict.TryGetValue(Name, out res))
                return res;
            return null;
        }

        /// <summary>
        /// Have a possiblity to obtain public interfaces described in AfBaseTools
        /// </summary>
        /// <param name="NameWithNamespace"></param>
        /// <returns></returns>
        public static object GetPublicInterface(string NameWithNamespace)
        {
            ICollection<Type> types;
            if (PublicInterface.GetTypes(out types))
            {
                foreach (var t in types)
                {
                    // Type.ToString() gives the namespace-qualified name, so "Ns.IFoo" matches the
                    // type IFoo in namespace Ns; the first match wins.
                    if (t.ToString() == NameWithNamespace)
                        return PublicInterface.Get(t);
                }
            }
            return null;
        }

        public static object GetScriptingView(IModel Model)
        {
            return ModelViewManager.GetView(Model, new MvViewHint(MvExpertLevel.Scripting, null));
        }

        /// <summary>
        /// Get a property on a model from TAU
        /// </summary>
        /// <param name="modelName"></param>
        /// <param name="memberName"></param>
        /// <param name="args"></param>
        /// <returns></returns>
        public static object EvaluateScriptingViewMember(string modelName, string memberName, object[] args)
        {
            object model = GetObject(modelName);
            if (model == null)
                return null;
            // The cast throws InvalidCastException if the registered object does not implement
            // IModel.
            IModel imodel = (IModel)model;
            if (imodel == null)
                return null;
            var obj = GetScriptingView(imodel);
            if (obj == null)
                return null;

            //
            // Check to see whether the MemberName matches [x], in which case we'll treat
            // is as an array index and store it for later
            Match indexMatch = _indexRegex.Match(memberName);
            if (indexMatch.Success)
                memberName = memberName.Substring(0, indexMatch.Index);

            //
            // Check to see whether the MemberName matches ()
            Match argMatch = _argRexex.Match(memberName);
            // The parentheses are only syntax; any method arguments still come from args.
            if (argMatch.Success)
                memberName = memberName.Substring(0, argMatch.Index);

            //
            // Get the property of the object
            obj = obj.GetType().InvokeMember(
                      memberName,
                      BindingFlags.GetProperty | BindingFlags.GetField | BindingFlags.InvokeMethod | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance,
                      null,
                      obj,
                      args);
            // Now process the index we found earlier
            if (indexMatch.Success)
            {
                // Drops the brackets, so "[12]" gives 12. A digit run too long for int makes
                // int.Parse throw OverflowException.
                int index = int.Parse(indexMatch.Value.Substring(1, indexMatch.Length - 2));

                obj = GetObjectAtIndex(obj, index);
            }
            return obj;
        }

        private static Regex _indexRegex = new Regex(@"\[\d+\]$");
        private static Regex _argRexex = new Regex(@"\(\)$");

        /// <summary>
        /// Throws if obj is neither an IList nor an IEnumerable.
        /// </summary>
        private static object GetObjectAtIndex(object obj, int index)
        {
            //
            // Special case for IList
            if (obj is IList)
                return ((IList)obj)[index];

            //
            // For all other cases (custom indexer, ie ItemCollection) enumerate up to the given index
            int idx = 0;
            foreach (var o in (IEnumerable)obj)
            {
                if (idx == index)
                    return o;

                ++idx;
            }

            // At this point idx equals the number of items enumerated.
            throw new IndexOutOfRangeException("Index was " + index + " but object contained " + idx + " items only");
        }


        /// <summary>
        /// Repeats full collections as long as BindingOperations.Cleanup returns true, so binding
        /// data released by one pass is collected in the next.
        /// </summary>
        private static void CleanupMemoryNow()
        {
            //////////
            // Normally we only call the .NET` 's GC and finalization methods, but since
            // we're trying to unrun the bindings completely, which largely revolves around
            // handling the page's procedural graph, we should also call 
            // BindingOperations.Cleanup, which only takes effect after a certain idle period.
            //////////
            System.GC.Collect();
            // Waiting for finalizers between the two collections lets the second pass reclaim
            // objects that finalizers released.
            System.GC.WaitForPendingFinalizers();
            System.GC.Collect();
            do
            {
                System.GC.GetTotalMemory(/* forceFullCollection= */true);
            }
            while ((bool)_miCleanup.Invoke(null, null));
        }

        // It's annoying that we need reflection to call the Cleanup() method
        static MethodInfo _miCleanup = typeof(BindingOperations).GetMethod("Cleanup", BindingFlags.Static | BindingFlags.InvokeMethod | BindingFlags.NonPublic);

        /// <summary>
        /// Groups candidates by InstanceDescription in order of first appearance. For [A, B, A] the
        /// result is "  2 x A\r\n  1 x B\r\n". An empty list gives "".
        /// </summary>
        public static string GetLeakingObjects(string Category)
        {
            MemDebug.Check();
            IList<MemDebug.CollectionCandidate> leakers = MemDebug.GetCollectionCandidates(Category);
            string result = "";
            int i = 0;
            int count = 1;
            for (; i < leakers.Count; ++i)
            {
                count = 1;
                for (int j = i + 1; j < leakers.Count; ++j)
                {
                    if (leakers[j].InstanceDescription == leakers[i].InstanceDescription)
                    {
                        ++count;
                        // Removes later duplicates from the list, so each description is counted
                        // once; --j revisits the slot the next item shifted into.
                        leakers.RemoveAt(j);
                        --j;
                    }
                }
                // {0,3} right-aligns the count in three characters.
                result = result + string.Format("{0,3} x ", count) + leakers[i].InstanceDescription + "\r\n";
            }
            return result;
        }

        public static void ResetLeakingObjects()
        {
            MemDebug.Reset();
        }

        public static void GarbageCollect()
        {
            if (!Application.Current.Dispatcher.CheckAccess())
            {
                // Invoke is synchronous, so a caller on another thread waits until the UI thread
                // reaches idle priority and finishes collecting.
                Application.Current.Dispatcher.Invoke(DispatcherPriority.ApplicationIdle, new CollectDelegate(GarbageCollectNow));
                return;
            }
            GarbageCollectNow();
        }

        private static void GarbageCollectNow()
        {
            CleanupMemoryNow();
            // A final full pass after the binding cleanup picks up objects the cleanup loop
            // released.
            GC.Collect();
            GC.WaitForPendingFinalizers();
            GC.Collect();
        }

        public static MemoryInfo GetMemoryInfo()
        {
            var res = new MemoryInfo();
            IStatistics stats = PublicInterface.Get<IStatistics>();
            // Without a registered IStatistics, a default MemoryInfo is returned.
            if (stats != null)
                res = stats.GetMemoryInfo();
            return res;
        }
    }
}
