/*
 * Makes IMTimeImplementation instances. MTime.RegisterFactory installs one, and MTime calls it to
 * build new values and its four constants.
 */
namespace Braveren.TaltaNia
{
    public interface IMTimeFactory
    {
        IMTimeImplementation Create ();
        IMTimeImplementation Create (double time);
        IMTimeImplementation Create (IMTimeImplementation implementation);
        IMTimeImplementation CreateZero ();
        IMTimeImplementation CreateUnassigned ();
        IMTimeImplementation CreatePInfinity ();
        IMTimeImplementation CreateMInfinity ();
    }
}
