/*
 * Base for identifiers with subclass-defined equality and a shared invalid sentinel, which starts
 * as a private instance whose IsInvalid always returns true.
 */
using System;

namespace Braveren.TaltaNia
{
  [Serializable]
  public abstract class ID
  {
    private static ID _invalidId = new MyInvalidId();
    /// <summary>
    /// Replaces the sentinel and returns it; storing null makes InvalidId throw afterwards.
    /// </summary>
    protected static ID SetInvalidId(ID invalidId) { return _invalidId = invalidId; }

    public static ID InvalidId
    {
      get
      {
        if (_invalidId == null)
	  {
	    throw new InvalidOperationException("Error: Must initialize first!");
	  }
        return _invalidId;
      }
    }

    public abstract bool IsInvalid();
    public abstract override bool Equals(object obj);
    public abstract override int GetHashCode();

    /// <summary>
    /// A null left side equals only null; otherwise the subclass Equals decides.
    /// </summary>
    public static bool operator== (ID id1, ID id2)
    {
      if (Object.ReferenceEquals(id1, null))
	return Object.ReferenceEquals(id2, null);
      return id1.Equals(id2);
    }

    public static bool operator!= (ID id1, ID id2)
    {
      if (Object.ReferenceEquals(id1, null))
	return !Object.ReferenceEquals(id2, null);
      return !id1.Equals(id2);
    }

    /// <summary>
    /// True for any ID whose IsInvalid is false; the argument must not be null.
    /// </summary>
    public static implicit operator bool(ID id)
    {
      return !id.IsInvalid();
    }

    private class MyInvalidId: ID
    {
      public override bool Equals(Object obj) { return obj is MyInvalidId; }
      public override int GetHashCode() { return 0; }
      public override bool IsInvalid() { return true; }
    }
  }
}
