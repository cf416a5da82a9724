/*
 * Wraps an operator type description together with a caller-assigned number. Its ID, name and
 * description are passed through as read-only properties, read from the description on each
 * access.
 */
using System;
using System.Windows.Threading;
using System.ComponentModel;
using System.Timers;
using Braveren.TaltaNia;
using Braveren.AppFramework;
using Braveren.AppFramework.WPF;
using Braveren.NGStudio.Api;
using Braveren.NGStudio.ElromexTools;
using Timer = System.Timers.Timer;

namespace Braveren.NGStudio.EditorComponents.Smart
{
  public class SmartTheme
  {
    private readonly IOperatorTypeDescription _transformer;

    /// <summary>
    /// The number is stored as given; nothing checks its range or uniqueness.
    /// </summary>
    public SmartTheme(int number, IOperatorTypeDescription transformer)
    {
      Number = number;
      _transformer = transformer;
    }

    public int Number { get; private set; }
    public OperatorId ID { get { return _transformer.ID; } }
    public String Title { get { return _transformer.name; } }
    public String Description { get { return _transformer.description; } }
  }
}
