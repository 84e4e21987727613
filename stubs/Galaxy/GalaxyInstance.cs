// Stand-in for the GOG Galaxy SDK's entry point (Galaxy.Api.GalaxyInstance). No store client
// runs here: once initialised, its apps interface answers that no DLC is installed.
namespace Galaxy.Api
{
  public static class GalaxyInstance
  {
    static GalaxyApps apps;

    /// <summary>Starts the SDK; until then Apps() is null.</summary>
    public static void Init()
    {
      if (apps == null) apps = new GalaxyApps();
    }

    public static void Shutdown()
    {
      apps = null;
    }

    public static GalaxyApps Apps()
    {
      return apps;
    }
  }
}
