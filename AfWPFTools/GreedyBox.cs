using System;
using System.Windows;
using System.Windows.Controls;

namespace Braveren.AppFramework.WPF
{
	/// <summary>
	/// Holds one child and lets it measure itself with all the width it wants; DesiredChildSize
	/// keeps that size, while the box itself asks no more than it is offered, so its owner can size
	/// a column from what the child would like.
	/// </summary>
	public class GreedyBox : Decorator
	{
		public Size DesiredChildSize { get; private set; }

		protected override Size MeasureOverride(Size constraint)
		{
			if (Child == null)
			{
				DesiredChildSize = new Size();
				return DesiredChildSize;
			}
			Child.Measure(new Size(double.PositiveInfinity, constraint.Height));
			DesiredChildSize = Child.DesiredSize;
			return new Size(Math.Min(DesiredChildSize.Width, constraint.Width), Math.Min(DesiredChildSize.Height, constraint.Height));
		}
	}
}
