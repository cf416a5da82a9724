/*
 * Holds a winding progress value that is fixed at construction and returned unchanged by Progress.
 */
using System;
using Braveren.AppFramework;

namespace Braveren.TaltaNia
{
  public class CCommandWindingProgressedEventArgs : CommandWindingProgressedEventArgs
  {
    public override double Progress { get { return _progress; } }

    public CCommandWindingProgressedEventArgs(double progress)
    {
      _progress = progress;
    }

    private double _progress;
  }
}
