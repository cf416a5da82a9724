using System;
using System.Linq;
using System.Windows;
using Braveren.AppFramework;
using System.Xml;
namespace Braveren.TaltaNia
{
    /// <summary>
    /// Exposes functionality for custom formatter requesting coordinate information
    /// </summary>
    public interface ICustomFormatterSupport : Braveren.AppFramework.IPublicInterface
    {
        /// <summary>
        /// Initializes the specified sequence width.
        /// </summary>
        /// <param name="SequenceWidth">Width of the sequence.</param>
        /// <param name="SequenceHeight">Height of the sequence.</param>
        /// <param name="SequenceAspect">The sequence aspect.</param>
        /// <param name="ImageWidth">Width of the image.</param>
        /// <param name="ImageHeight">Height of the image.</param>
        void Init(double SequenceWidth, double SequenceHeight, double SequenceAspect, double ImageWidth, double ImageHeight, FormatterScalerModes mode);
        
        /// <summary>
        /// The deskop size (for original image) at original zoom.
        /// </summary>
        /// <value></value>
        System.Windows.Size Size0
        {
            // Size at the original zoom, the base size for ZoomToSize and WidthToZoom.
            get;
        }

        /// <summary>
        /// Get the size related to specified zoom
        /// </summary>
        /// <param name="zoom">The zoom.</param>
        /// <returns></returns>
        System.Windows.Size ZoomToSize(double zoom);

        /// <summary>
        /// Convert x,y to shift
        /// </summary>
        /// <param name="x">The X.</param>
        /// <param name="y">The Y.</param>
        /// <returns></returns>
        System.Windows.Vector XYToShift(double x, double y);

        /// <summary>
        /// Convert width to zoom.
        /// </summary>
        /// <param name="Width">The width.</param>
        /// <returns></returns>
        double WidthToZoom(double Width);
        
        /// <summary>
        /// Convert shift to x,y
        /// </summary>
        /// <param name="v">The shift</param>
        /// <param name="x">The desk coordinates.</param>
        /// <param name="y">The desk coordinates..</param>
        void ShiftToXY(Vector v, out double x, out double y);
        
        /// <summary>
        /// Sets the start / end frame.
        /// </summary>
        /// <param name="iOP">The IOP.</param>
        /// <param name="start">The start.</param>
        /// <param name="end">End.</param>
        /// <param name="eTI">The e TI.</param>
        /// <returns></returns>
        IOperatorProperty SetStartEndFrame(IOperatorProperty iOP, Rect start, Rect end, TimeInterpolation eTI);
        /// <summary>
        /// Sets the start / end frame.
        /// </summary>
        /// <param name="xml">Element to get Preset Nodes from.</param>
        /// <param name="OpID"></param>
        /// <param name="duration"></param>
        /// <param name="start"></param>
        /// <param name="end"></param>
        /// <param name="eTI">The interpolation state</param>
        /// <returns></returns>
        XmlDocument SetStartEndFrame(XmlElement xml,
            OperatorId OpID, MTime duration, Rect start, Rect end, TimeInterpolation eTI );


        /// <summary>
        /// Sets the zoom params.
        /// </summary>
        /// <param name="iOP">The IOP.</param>
        /// <param name="fitRect">The fit rect.</param>
        /// <returns>The modified property</returns>
        IOperatorProperty SetZoomParams(IOperatorProperty iOP, Rect fitRect);

    }
}
