/*
 * Snapshot of a list of programs with start and end menu references.
 */
using System.Collections.Generic;

namespace Braveren.TaltaNia
{
    public interface IProgramChain : IObjectSnapshot
    {
        List<IProgram> Programs { get; }
        MenuReference StartMenu { get; }
        MenuReference EndMenu { get; }
    }
}
