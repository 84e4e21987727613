/*
 * Builds an option's value list at runtime from every GameData asset of the type named by
 * typeFullName, in place of the serialized values. Initialize must run before use: it refills
 * _assets and the parallel _assetNames in the same order, so entry i of GetValueNames names
 * GetValue(i). Dispose empties both lists until the next Initialize.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace ProjectAutomata
{
    [CreateAssetMenu(menuName = "Rise of Industry/UI/New Game Options/dynamic")]
    public class DynamicWorldOption : NewGameOptionIndexable<UnityEngine.Object>, IDynamicNewGameOption, IDisposable
    {
        [Header("Dynamic World Option (\"Values\" will be ignored)")]
        [NonLocalizedField]
        public string typeFullName;

        [NonLocalizedField]
        public string nameField;

        [NonLocalizedField]
        public string uiOrderField;

        [NonLocalizedField]
        private List< String > _assetNames = new List<string>();

        private List< UnityEngine.Object > _assets = new List< UnityEngine.Object >();

        public void Initialize()
        {
            _assets.Clear();
            _assetNames.Clear();
            
            var type = ReflectionHelper.GetTypeFast( typeFullName );
            // An unknown type name is logged and leaves both lists empty.
            if( type == null )
            {
                Debug.LogError("Cannot find dynamic option type '" + typeFullName + "'.");
                return;
            }

            _assets.AddRange( GameData.instance.GetAssetsRO( type ) );

            if( _assets.Count > 0 )
            {
                // The order member is looked up on the first asset's runtime type and used for
                // every asset; a field named uiOrderField wins over a property, and its value is
                // cast to int.
                var orderingFieldInfo = _assets[0].GetType().GetField( uiOrderField );
                var orderingPropertyInfo = _assets[0].GetType().GetProperty( uiOrderField );
                if( orderingFieldInfo != null )
                {
                    _assets.Sort(
                        ( x, y ) => ( (int) orderingFieldInfo.GetValue( x ) ).CompareTo( (int)orderingFieldInfo.GetValue(y ))
                    );
                }
                else if( orderingPropertyInfo != null )
                {
                    _assets.Sort(
                        ( x, y ) => ( (int) orderingPropertyInfo.GetValue( x ) ).CompareTo( (int)orderingPropertyInfo.GetValue(y ))
                    );
                }
                else
                {
                    _assets.Sort();
                }
            }

            // Display names come from the public field named nameField on the requested type when
            // it exists, otherwise from each asset's Unity name.
            var nameFieldInfo = type.GetField(nameField);
            _assetNames.AddRange( _assets.Select( x =>
                nameFieldInfo?.GetValue( x ) ?? x.name ).Cast<string>());
        }

        public void Dispose()
        {
            _assets.Clear();
            _assetNames.Clear();
        }

        public override IEnumerable< string > GetValueNames()
        {
            return _assetNames;
        }

        /// <summary>
        /// Indexes the loaded list directly, so index must lie within the list built by the last
        /// Initialize.
        /// </summary>
        public override UnityEngine.Object GetValue( int index )
        {
            return _assets[ index ];
        }
    }
}
