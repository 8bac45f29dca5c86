/*
 * Keeps a registry of data viewers filed by viewer interface, so callers can fetch every
 * registered viewer of an interface or the one tied to a given entity. Registration walks a type
 * and its interfaces, and adds the viewer to a typed list for each interface that derives from
 * IDataViewer other than IDataViewer itself. The list is created on first use. Unregistration
 * walks the same types and removes the viewer. Lookups read the lists back by typeof(T).
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using LansaLix.Ares;

namespace LansaLix
{
    public class AppViewersDB : AppViewersDB.IReadonly
    {
        public  interface IReadonly
        {
            bool TryGetViewersRo<T>( out IReadOnlyList<T> value ) where T : IDataViewer;
            bool TryGetViewer<T>( EntityHandle entityHandle, out T value ) where T : class, IDataViewer;             
        }

        /// <summary>
        /// Maps each registerable interface Type to a List of that interface type. Once created, a
        /// list stays in the table even after its last viewer is removed.
        /// </summary>
        Hashtable            viewers = new Hashtable();

        public WorldStateChanges EntitiesLoading { get; } = new WorldStateChanges();

        /// <summary>
        /// Uses the compile-time T. With T an interface, the viewer is filed only under T and T's
        /// base interfaces, so another viewer interface on its class is skipped. RegisterAllViewers
        /// uses the runtime class instead, so the viewer is filed under every viewer interface that
        /// class implements.
        /// </summary>
        public void RegisterViewer<T>( T viewer ) where T : IDataViewer
        {
            RegisterViewersOfType( typeof( T ), viewer );
        }

        public void RegisterAllViewers<T>( T viewer ) where T : IDataViewer
        {
            RegisterViewersOfType( viewer.GetType(), viewer );
        }

        void RegisterViewersOfType( Type viewerType, object viewer )
        {
            if( IsRegisterableType( viewerType ) )
            {
                RegisterSingleViewer( viewerType, viewer );
            }

            foreach( Type i in viewerType.GetInterfaces() )
            {
                if( IsRegisterableType( i ) )
                {
                    RegisterSingleViewer( i, viewer );
                }
            }
        }

        void RegisterSingleViewer( Type viewerType, object viewer )
        {
            IList viewersList = (IList)viewers[ viewerType ];
            if( viewersList == null )
            {
                // Builds a List of viewerType by reflection rather than a list of objects.
                // TryGetViewers reads the entry back with 'as List<T>', which would give null for
                // any other list type.
                viewersList = (IList)Activator.CreateInstance( typeof(List<>).MakeGenericType(viewerType ) );
                viewers[ viewerType ] = viewersList;
            }

            // Skips duplicates, so registering the same viewer through both RegisterViewer and
            // RegisterAllViewers leaves one entry per interface.
            if( !viewersList.Contains( viewer ) )
            {
                viewersList.Add( viewer );
            }
        }

        public void UnRegisterViewer<T>( T viewer ) where T : IDataViewer
        {
            UnRegisterViewersOfType( typeof( T ), viewer );
        }

        public void UnRegisterAllViewers<T>( T viewer ) where T : IDataViewer
        {
            UnRegisterViewersOfType( viewer.GetType(), viewer );
        }

        void UnRegisterViewersOfType( Type viewerType, object viewer )
        {
            if( IsRegisterableType( viewerType ) )
            {
                UnRegisterSingleViewer( viewerType, viewer );
            }

            foreach( Type i in viewerType.GetInterfaces() )
            {
                if( IsRegisterableType( i ) )
                {
                    UnRegisterSingleViewer( i, viewer );
                }
            }
        }

        void UnRegisterSingleViewer( Type viewerType, object viewer )
        {
            IList viewersList = (IList)viewers[ viewerType ];
            if( viewersList != null )
            {
                viewersList.Remove( viewer );
            }
        }

        /// <summary>
        /// Scans the viewers filed under T in order and returns the first whose EntityHandle equals
        /// the given handle. It returns false, with value null, when T has no list or nothing
        /// matches.
        /// </summary>
        public bool TryGetViewer<T>( EntityHandle entityHandle, out T value ) where T : class, IDataViewer
        {
            bool wasFound = false;
            value = null;

            IList<T> viewers;
            if( TryGetViewers<T>( out viewers ) )
            {
                foreach( T viewer in viewers)
                {
                    if( viewer.EntityHandle == entityHandle )
                    {
                        value = viewer;
                        wasFound = true;
                        break;
                    }
                }
            }

            return wasFound;
        }

        public bool TryGetViewers<T>( out IList<T> value ) where T : IDataViewer
        {
            bool wasFound = false;
            value = null;

            // Hands out the stored list itself, so later registrations show up in it. The result
            // is true even when that list has emptied out. It is false for any T never registered,
            // including IDataViewer and class types.
            List<T> viewersList = viewers[ typeof( T ) ] as List<T>;
            if( viewersList != null )
            {
                value = viewersList;
                wasFound = true;
            }

            return wasFound;
        }

        public bool TryGetViewersRo<T>( out IReadOnlyList<T> value ) where T : IDataViewer
        {
            bool wasFound = false;
            value = null;

            List<T> viewersList = viewers[ typeof( T ) ] as List<T>;
            if( viewersList != null )
            {
                value = viewersList;
                wasFound = true;
            }

            return wasFound;
        }

        /// <summary>
        /// Only interfaces strictly below IDataViewer qualify, so classes and IDataViewer itself
        /// are never used as keys.
        /// </summary>
        static bool IsRegisterableType( Type viewerType )
        {
            return viewerType.IsInterface && viewerType != typeof(IDataViewer) && typeof(IDataViewer).IsAssignableFrom( viewerType );
        }

        public string DumpViewers()
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine( "Dump " + this.GetType().Name + ":");

            foreach (DictionaryEntry kvp in viewers)
            {
                Type viewerType = kvp.Key as Type;
                IList viewerList = kvp.Value as IList;
                
                string viewerTypeName = viewerType != null ? viewerType.Name : "???";
                // An entry that is not the expected Type and IList shows as "???" and -1 rather
                // than failing the dump.
                int viewerListCount = viewerList != null ? viewerList.Count : -1;
                
                sb.AppendLine( string.Format("  {0} ({1})", viewerTypeName, viewerListCount) );
            }

            return sb.ToString();
        }
    }
}
