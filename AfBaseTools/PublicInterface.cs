using System;
using System.Collections.Generic;

namespace Braveren.AppFramework
{
	/// <summary>
	/// The framework's service registry: one object per interface type, published by the
	/// extenders and looked up by everyone else.
	/// </summary>
	public static class PublicInterface
	{
		private static readonly Dictionary<Type, object> _published = new Dictionary<Type, object>();

		/// <summary>
		/// Publishes obj as the implementation of T; a later Publish of T replaces it.
		/// </summary>
		public static void Publish<T>(T obj) where T : class
		{
			lock (_published)
			{
				_published[typeof(T)] = obj;
			}
		}

		/// <summary>
		/// Withdraws obj as the implementation of T; does nothing when another object is published for T.
		/// </summary>
		public static void Revoke<T>(T obj) where T : class
		{
			lock (_published)
			{
				object current;
				if (_published.TryGetValue(typeof(T), out current) && ReferenceEquals(current, obj))
					_published.Remove(typeof(T));
			}
		}

		/// <summary>
		/// The object published for T, or null when none is.
		/// </summary>
		public static T Get<T>() where T : class
		{
			return Get(typeof(T)) as T;
		}

		/// <summary>
		/// The object published for the interface type, or null when none is.
		/// </summary>
		public static object Get(Type type)
		{
			lock (_published)
			{
				object obj;
				_published.TryGetValue(type, out obj);
				return obj;
			}
		}

		/// <summary>
		/// Every published object that implements T, each once; false when there is none.
		/// </summary>
		public static bool Get<T>(out IList<T> implementers) where T : class
		{
			implementers = new List<T>();
			lock (_published)
			{
				foreach (object obj in _published.Values)
				{
					T implementer = obj as T;
					if (implementer != null && !implementers.Contains(implementer))
						implementers.Add(implementer);
				}
			}
			return implementers.Count > 0;
		}

		/// <summary>
		/// The interface types published so far; false when there are none.
		/// </summary>
		public static bool GetTypes(out ICollection<Type> types)
		{
			lock (_published)
			{
				types = new List<Type>(_published.Keys);
			}
			return types.Count > 0;
		}
	}
}
