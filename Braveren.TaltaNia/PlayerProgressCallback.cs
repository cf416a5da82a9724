/*
 * Handlers get a float progress and must assign Cancel before returning, as an out parameter
 * requires.
 */
using Braveren.AppFramework;
using System;

namespace Braveren.TaltaNia
{
    public delegate void PlayerProgressCallback(float Progress, out bool Cancel);
}
