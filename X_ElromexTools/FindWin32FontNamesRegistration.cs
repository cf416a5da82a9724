/*
 * Publishes the single shared FindWin32FontNames instance under IFindWin32FontNames at Init, and
 * at ShutDown stops its background font lookup before revoking it.
 */
using Braveren.AppFramework;

namespace Braveren.NGStudio.ElromexTools
{
    public class FindWin32FontNamesRegistration : ExtenderRegistration
    {
        private static string[] dependon = new string[] 
		{ 
		}; 
        private static string[] publish = new string[]
		{ "IFindWin32FontNames"
        };

        private static FindWin32FontNames _findWin32FontNames;
			
        public override Error GetDependencies(out string[] depending, out string[] publishing)
        {
            depending = dependon;
            publishing = publish;
            return Error.NoError;
        }

        public override Error Init()
        {
            _findWin32FontNames = FindWin32FontNames.Instance;
            PublicInterface.Publish<IFindWin32FontNames>(_findWin32FontNames);
            return Error.NoError;
        }

        public override Error PostInit()
        {
            return Error.NoError;
        }

        public override Error ShutDown()
        {
            // Shutdown discards the cached font map and stops the lookup thread before the
            // interface is revoked.
            if(_findWin32FontNames != null)
                _findWin32FontNames.Shutdown();
            PublicInterface.Revoke<IFindWin32FontNames>(_findWin32FontNames);
            _findWin32FontNames = null;
            return base.ShutDown();
        }
    }
	
}
