/*
 * Names the TypeConverter type that LocalizedToolTipValueConverter should create to build tooltip
 * text for the marked type.
 */
using System;

namespace Braveren.LocalizationTools
{
	public class LocalizedToolTipProviderAttribute : Attribute
	{
		public Type LocalizedToolTipProviderType { get; set; }

		public LocalizedToolTipProviderAttribute(Type localizedToolTipProviderType)
		{
			this.LocalizedToolTipProviderType = localizedToolTipProviderType;
		}
	}
}
