/*
 * Keeps a list of command types and creates commands from it. RegisterCommandClass checks a type
 * before appending it. UnRegisterCommandClass removes it again. CreateCommand<T> builds an
 * instance of the first registered type assignable to T.
 */
using System;
using System.Collections.Generic;

using Braveren.AppFramework ;
using static Braveren.AppFramework.DebugUser;
using static Braveren.AppFramework.DebugLevel;


namespace Braveren.TaltaNia
{
    public class CCommandRegistry : ICommandRegistry, IPublicInterface
    {
        /// <summary>
        /// Kept in registration order, with nothing stopping duplicates: registering one type twice
        /// adds two entries.
        /// </summary>
        private List<Type> TypeList = new List<Type>();

        #region ICommandRegistry Members
        public bool RegisterCommandClass(Type T)
        {
            // The checks run in this order, and the first one that fails throws ArgumentException
            // before anything is added.
            if (!typeof(ICommandControl).IsAssignableFrom(T))
            {
                throw new ArgumentException(
                    string.Format("{0} does not implement ICommandControl!", T.FullName));
            }

            if ( T.IsAbstract )
            {
                throw new ArgumentException(String.Format("{0} is Abstract!", T.FullName));
            }

            if (!T.IsSerializable)
            {
                throw new ArgumentException(String.Format("{0} is not Serializable!", T.FullName));
            }

            if (!T.IsClass)
            {
                throw new ArgumentException(String.Format("{0} is not a class!", T.FullName));
            }

            DebugLog.Traceln(Users.Commands, Levels.Warning, "  ---> REGISTERING COMMAND CLASS: {0} <--- ", T.Name);

            TypeList.Add(T);

            return true;
        }

        public bool UnRegisterCommandClass(Type T)
        {
            // List.Remove drops only the first matching entry and returns false when the type is
            // absent; the result is logged and then returned.
            bool removed = TypeList.Remove(T);

            if( removed )
            {
                DebugLog.Traceln(Users.Commands, Levels.Warning, "  ---> UNREGISTERING COMMAND CLASS: {0} <--- ", T.Name);
            }
            else
            {
                DebugLog.Traceln(Users.Commands, Levels.Warning, "  ---> UNREGISTERING COMMAND CLASS: {0} - FAILED! <--- ", T.Name);
            }

            return removed;
        }

        public T CreateCommand<T>() where T : class , ICommand
        {
            Type reqType = typeof(T);

            T cmd = default( T ) ;
            // The first match in registration order wins. If types A then B both implement IFoo,
            // CreateCommand<IFoo> returns an A. When construction throws, the error is logged and
            // the next assignable type is tried. With no success the method returns null.
            foreach ( Type concreteType in TypeList )
            {
                if ( reqType.IsAssignableFrom( concreteType ) )
                {
                    try
                    {
                        cmd = Activator.CreateInstance( concreteType ) as T;
                        break;
                    }
                    catch ( Exception ex )
                    {
                        DebugLog.Traceln( Users.General , Levels.Critical , "Exception while instantiating concrete class {0}. Abstract? {1}" , concreteType.FullName , ex.Message ) ;
                    }
                }
            }
            return cmd;
        }



        #endregion

        #region IPublicInterface Members

        public string Description
        {
            get { return "Command Registry"; }
        }

        #endregion
    }
}
