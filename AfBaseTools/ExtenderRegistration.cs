namespace Braveren.AppFramework
{
	/// <summary>
	/// Base of every extender. The application creates each extender, orders them by
	/// GetDependencies (an extender initialises after every extender that publishes what it
	/// depends on), calls Init, then PostInit, and ShutDown in reverse order on exit.
	/// </summary>
	public abstract class ExtenderRegistration
	{
		/// <summary>
		/// Result of each step of an extender.
		/// </summary>
		public enum Error
		{
			/// <summary>The step succeeded.</summary>
			NoError = 0,
			/// <summary>An interface or implementing class that this extender needs from another extender is not published.</summary>
			MandatoryPublishNotPresent,
			/// <summary>The service this extender provides could not be created or started.</summary>
			SERVICE_BLANK
		}

		/// <summary>
		/// Names the interfaces (or extenders) this extender depends on and the interfaces it publishes.
		/// </summary>
		public virtual Error GetDependencies(out string[] depending, out string[] publishing)
		{
			depending = new string[0];
			publishing = new string[0];
			return Error.NoError;
		}

		/// <summary>
		/// Publishes the extender's interfaces and registers its parts; called once its dependencies are initialised.
		/// </summary>
		public virtual Error Init()
		{
			return Error.NoError;
		}

		/// <summary>
		/// Called after every extender has been initialised.
		/// </summary>
		public virtual Error PostInit()
		{
			return Error.NoError;
		}

		/// <summary>
		/// Called on exit, in the reverse order of Init.
		/// </summary>
		public virtual Error ShutDown()
		{
			return Error.NoError;
		}
	}
}
