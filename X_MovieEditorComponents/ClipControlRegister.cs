using System.Collections.Generic;
using Braveren.AppFramework.WPF;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    /// <summary>
    /// The registry of clip control factories (IClipControlRegister) that the clip control
    /// registers fill and the track panels ask for a control per view id. The factory that ranks
    /// best for the view id creates the control.
    /// </summary>
    public class ClipControlRegister : IClipControlRegister
    {
        private readonly List<IClipControlFactory> _factories = new List<IClipControlFactory>();

        public string Description
        {
            get { return "Clip control register"; }
        }

        public void Register(IClipControlFactory factory)
        {
            if (factory != null && !_factories.Contains(factory))
                _factories.Add(factory);
        }

        public bool IsControlMatchViewId(object control, string viewId)
        {
            foreach (IClipControlFactory factory in _factories)
            {
                if (factory.IsControlMatchViewId(control, viewId))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Null when no factory can show clips in that view.
        /// </summary>
        public ITimelineClipControl CreateControl(string viewId)
        {
            IClipControlFactory best = null;
            MvRanking bestRanking = MvRanking.MisMatch;
            foreach (IClipControlFactory factory in _factories)
            {
                MvRanking ranking = factory.GetRanking(viewId);
                if (ranking > bestRanking)
                {
                    best = factory;
                    bestRanking = ranking;
                }
            }
            return best != null ? best.Create() : null;
        }
    }
}
