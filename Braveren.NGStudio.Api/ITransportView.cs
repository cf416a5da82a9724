/*
 * View for the transport controls; Elements selects which TransportElements flags it shows.
 */
using System.Windows;
using System.Windows.Markup;
using Braveren.AppFramework;
using Braveren.AppFramework.WPF;

namespace Braveren.NGStudio.Api
{
    public interface ITransportView : IView
    {
        TransportElements Elements { get; set; }
    }
}
