using System;

namespace Braveren.TaltaNia
{
    /// <summary>
    /// Guids for Smart settings
    /// </summary>
    public static class SmartGeneratorDefines
    {
        /// <summary>
        /// These Guids are fixed identities and must not be regenerated; anything comparing against
        /// them stops matching if they change.
        /// </summary>
        private static Guid _ManagedEngineGuid    = new Guid ("4081AE5B-30AD-4c83-B356-1067DB16B0B1");
        /// <summary>
        /// Stored in fields and exposed through getter-only properties, so callers cannot reassign
        /// them.
        /// </summary>
        private static Guid _UnmanagedEngineGuid  = new Guid ("3a5d9c76-64c1-4697-8c61-841432e17859");

        /// <summary>
        /// This engine has no UI, takes no SEWP input, renders standard MPEG2 HD and progressive windows media filetypes.. It also renders to a disc. 
        /// But it uses the output settings widget and the http/ftp widgets.
        /// </summary>
        public static Guid ManagedEngineGuid              { get { return _ManagedEngineGuid; } }

        /// <summary>
        /// This engine has a UI, takes SEWP input and renders both standard AND custom profile MPEG2 HD and progressive windows media filetypes. 
        /// It also renders to a disc.
        /// </summary>
        public static Guid UnmanagedEngineGuid            { get { return _UnmanagedEngineGuid; } }

        /// <summary>
        /// Target Guids, like the engine Guids, are compared by value; changing one silently breaks
        /// lookups keyed on it.
        /// </summary>
        private static Guid _MovieGuid        = new Guid("BA6AF8F4-64E9-4447-9E71-1D2D2E4931EE");
        private static Guid _SlideshowGuid    = new Guid("0B5D86CE-51E5-4783-97E1-B3927458B128");
        private static Guid _HTMLGuid         = new Guid("6E690063-6035-4a85-BE14-745F72ED3DF1");

        /// <summary>
        /// Guid for Movie Target, Used by ManagedEngine
        /// </summary>
        public static Guid MovieTarget        { get { return _MovieGuid; } }
        /// <summary>
        /// Guid for Slideshow Target, Used by ManagedEngine
        /// </summary>
        public static Guid SlideshowTarget    { get { return _SlideshowGuid; } }
        /// <summary>
        /// Guid for HTML Target, Used by ManagedEngine
        /// </summary>
        public static Guid HTMLTarget         { get { return _HTMLGuid; } }
    }
}
