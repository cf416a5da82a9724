namespace Braveren.NGStudio.EditorComponents.Util
{
    // The change events of TimelinePanel; times are in seconds, and SimulateOn is true while the
    // drag goes on and false for the final value.
    public delegate void PreChangedHandler(TimelineItem Element);
    public delegate void StartChangedHandler(TimelineItem Element, double NewStart, double DeltaTime, bool SimulateOn);
    public delegate void DurationChangedHandler(TimelineItem Element, double TimeChange, double NewDuration, bool SimulateOn);
    public delegate void StartAndDurationChangedHandler(TimelineItem Element, double TimeChange, double NewStart, double NewDuration, bool SimulateOn);
}
