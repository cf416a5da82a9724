/*
 * A Smart edit with one setter that takes a VideoFormat.
 */
using Braveren.AppFramework;

namespace Braveren.TaltaNia.Commands.Smart
{
  public interface ISmartSetVideoSettingsCommand : ISmartEditCommand, ICommand
  {
    VideoFormat Settings { set; }
  }
}
