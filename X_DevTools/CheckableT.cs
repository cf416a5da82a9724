/*
 * Adds to a Checkable a typed Value, fixed at construction, and the launcher; the second
 * constructor also sets IsChecked, which triggers OnIsCheckedCnanged only when it becomes true.
 */
using System;
using SYTALOR;
namespace Braveren.NGStudio.DevTools
{
    public abstract class CheckableT<T> : Checkable
    {
        protected readonly ITauLauncher _tauLancher;

        protected CheckableT(T value, String name, ITauLauncher launcher)
        {
            Value = value;
            Name = name;
            _tauLancher = launcher;
        }

        protected CheckableT(T value, String name, ITauLauncher launcher, Boolean isChecked) : this(value, name, launcher)
        {
            IsChecked = isChecked;
        }

        public T Value
        {
            get; private set;
        }
    }
}
