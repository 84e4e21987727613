/*
 * Lazily caches the networks named Road and Rail from ConnectivityNetworkManager. A null lookup is
 * not cached and is retried on the next access. Road returns null while no manager exists, whereas
 * Rail reads the manager without that check.
 */
namespace ProjectAutomata
{
    public static class ConnectivityNetworks
    {
        private static ConnectivityNetwork _road;
        private static ConnectivityNetwork _rail;

        public static ConnectivityNetwork Road
        {
            get
            {
                if (_road == null && ConnectivityNetworkManager.instance)
                {
                    _road = ConnectivityNetworkManager.instance.GetNetwork("Road");
                }
                return _road;
            }
        }

        public static ConnectivityNetwork Rail
        {
            get
            {
                if (_rail == null)
                {
                    _rail = ConnectivityNetworkManager.instance.GetNetwork("Rail");
                }
                return _rail;
            }
        }
    }
}
