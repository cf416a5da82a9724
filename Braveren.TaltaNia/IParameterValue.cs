/*
 * Parameter value contract that exposes only its ParameterTypes type tag.
 */
using System;

namespace Braveren.TaltaNia
{
    public interface IParameterValue
    {
        ParameterTypes Type { get; }
    }
}
