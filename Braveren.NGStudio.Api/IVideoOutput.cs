/*
 * Video output contract holding the media player it shows, which callers can reassign.
 */
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Braveren.TaltaNia;
using Braveren.AppFramework;

namespace Braveren.NGStudio.Api
{
    public interface IVideoOutput
    {
           IPlayer MediaPlayer { get; set; }
    }

}
