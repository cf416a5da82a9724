// Stand-in for the native media engine, which is outside this code: its global settings (the
// default durations of stills, transitions and titles that the desktop's project settings page
// hands on), kept in memory.
using System;
using System.Collections.Generic;
using Braveren.TaltaNia;

namespace EngineStandIn
{
    public class GlobalSettings : IGlobalSettings
    {
        private readonly Dictionary<GlobalSetting, float> _values = new Dictionary<GlobalSetting, float>();

        public string Description
        {
            get { return "GlobalSettings"; }
        }

        public bool Set(GlobalSetting Ident, float value)
        {
            lock (_values)
            {
                _values[Ident] = value;
            }
            return true;
        }

        public float Get(GlobalSetting Ident) { throw new NotSupportedException(); }
        public bool Init() { throw new NotSupportedException(); }
        public bool Exit() { throw new NotSupportedException(); }
    }
}
