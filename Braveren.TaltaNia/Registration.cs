/*
 * Declares this extender's published services and creates them: GetDependencies lists no
 * dependencies and names the two interfaces, and Init builds a command registry and a command
 * sequence manager and publishes each under its interface.
 */
using System;

namespace Braveren.TaltaNia
{
	public class Registration : Braveren.AppFramework.ExtenderRegistration
	{
		public override Error GetDependencies(out string[] depending, out string[] publishing)
		{			
			depending = null;
			// These names match the two interface types that Init passes to Publish.
			publishing = new String[]{"ICommandRegistry", "ICommandSequenceManager"};
			return Error.NoError;
		}
		
		public override Error Init()
		{						
			CCommandRegistry commandRegistry = new CCommandRegistry();
			if(commandRegistry == null)
			{
				return Error.SERVICE_BLANK;
			}
			Braveren.AppFramework.PublicInterface.Publish<Braveren.AppFramework.ICommandRegistry>(commandRegistry);

			CCommandSequenceManager commandSequenceManager = new CCommandSequenceManager();
			if(commandSequenceManager == null)
			{
				return Error.SERVICE_BLANK;
			}
			Braveren.AppFramework.PublicInterface.Publish<Braveren.AppFramework.ICommandSequenceManager>(commandSequenceManager);
			return Error.NoError;
		}
	}
}
