using System;
using System.Collections.Generic;

namespace Braveren.AppFramework
{
	/// <summary>
	/// Registry of implementing classes, one per interface type. Unlike PublicInterface, which
	/// holds one shared object, it hands out a new instance of the class on every CreateInstance,
	/// so each editor gets its own models.
	/// </summary>
	public static class ClassTypeImplementingInterface
	{
		private static readonly Dictionary<Type, Type> _published = new Dictionary<Type, Type>();

		/// <summary>
		/// Publishes implementingClass, a class implementing T, as the class to create for T; a
		/// later Publish of T replaces it.
		/// </summary>
		public static void Publish<T>(Type implementingClass) where T : class
		{
			lock (_published)
			{
				_published[typeof(T)] = implementingClass;
			}
		}

		/// <summary>
		/// The class published for T; false (and null) when none is.
		/// </summary>
		public static bool Find<T>(out Type implementingClass) where T : class
		{
			lock (_published)
			{
				return _published.TryGetValue(typeof(T), out implementingClass);
			}
		}

		/// <summary>
		/// A new instance of the class published for T, made with its parameterless constructor;
		/// null when no class is published for T.
		/// </summary>
		public static T CreateInstance<T>() where T : class
		{
			Type implementingClass;
			if (!Find<T>(out implementingClass))
				return null;
			return (T)Activator.CreateInstance(implementingClass);
		}
	}
}
