namespace Braveren.TaltaNia
{
    /// <summary>
    /// DependentModified means something the object depends on changed.
    /// </summary>
    public enum ObjectChangeType
    {
        None,
        Added,
        Deleted,
        Modified,
        DependentModified,
        TreeReload,         // the object's tree was loaded again
    }
}
