/*
 * Describes one time slice from Start to End with a float progress. Boolean flags mark it as in
 * process, rendered, yellow, failed, missing media, having no effects, or needing a yellow check.
 */
using Braveren.AppFramework;
using System;

namespace Braveren.TaltaNia
{
    public struct SliceInfo
    {
        public MTime Start;

        public MTime End;

        public float Progress;

        public bool InProcess;

        public bool RedRendered;

        public bool Yellow;

        public bool YellowRendered;

        public bool RenderFailed;

        public bool NoEffects;

        public bool MissingMedia;

        public bool CheckYellow;
    }
}
