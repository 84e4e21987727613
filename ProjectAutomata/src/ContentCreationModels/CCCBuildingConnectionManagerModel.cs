/*
 * Turns a building's connection definition into runtime data. Each parking path name is looked up
 * as a child of the component's own GameObject, and each Connection entry is converted into a
 * ProjectAutomata.Connection by its Get method. Names with no matching child are dropped by the
 * Where filter, so the parking path can be shorter than the name list.
 */
using Newtonsoft.Json;
using ProjectAutomata;
using System.Linq;
using UnityEngine;

namespace ProjectAutomata.ContentCreationModels
{
    [ContentCreationComponentModel(componentType = typeof(BuildingConnectionManager))]
    public class CCCBuildingConnectionManagerModel : ContentCreationComponentModel<BuildingConnectionManager>
    {
        /// <summary>
        /// Defaults to a single child named ParkingSpot. The alias lets validation match this field
        /// to parkingPath on the component.
        /// </summary>
        [CCMValidationFieldAlias("parkingPath")]
        public string[] parkingPathTransforms = new string[] { "ParkingSpot" };
        public Connection[] connections;

        protected override void _LoadData(BuildingConnectionManager component)
        {
            component.parkingPath = parkingPathTransforms
                .Select(p => Utils.FindChildWithName(component.gameObject, p))
                .Where(p => p != null)
                .ToArray();
            component.connections = connections.Select(c => c.Get()).ToArray();
        }

        /// <summary>
        /// Serialized form of one connection. direction and connectionType use StringEnumConverter,
        /// so the JSON can give them by enum name. Fields left out keep the defaults below: 2
        /// tiles, implied connectivities and the DEFAULT type.
        /// </summary>
        public class Connection
        {
            public int x;
            public int y;
            [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
            public Direction direction;
            public int tilesAmt = 2; 
            public bool impliesConnectivities = true;
            [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
            public ConnectionFlags connectionType = ConnectionFlags.DEFAULT;
            public int tier;
            public bool invisible;
            /// <summary>
            /// Copied to the runtime connection as a plain name; it is not resolved to an asset.
            /// </summary>
            public string network;
            public bool preventDemolish;

            public ProjectAutomata.Connection Get()
            {
                return new ProjectAutomata.Connection()
                {
                    x = x, y = y,
                    connectionType = connectionType,
                    direction = direction,
                    impliesConnectivities = impliesConnectivities,
                    preventDemolish = preventDemolish,
                    invisible = invisible,
                    tier = tier,
                    tilesAmt  = tilesAmt,
                    network = network
                };
            }
        }
    }
}
