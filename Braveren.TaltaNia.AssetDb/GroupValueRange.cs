using System;

namespace Braveren.TaltaNia.AssetDb
{
public class GroupValueRange
{
    // a string representation of the range
    public string RangeAsString;
}

/// <summary>
/// Subclasses fix T, so a caller handed a base GroupValueRange casts it by the sort key that was
/// asked for.
/// </summary>
public class GroupValueRange<T> : GroupValueRange
{
    // a value for a group
    public T RangeStart;

    // a value for a group    
    public T RangeEnd;
}

public class GroupDateValueRange : GroupValueRange <DateTime> {}

public class GroupIntValueRange : GroupValueRange <int> {}

public class GroupStringValueRange : GroupValueRange <string> {}
}
