// Stand-in for the GOG Galaxy SDK's apps interface (what GalaxyInstance.Apps() returns).
using System.Collections.Generic;

namespace Galaxy.Api
{
  public class GalaxyApps
  {
    readonly HashSet<uint> installedDlcs = new HashSet<uint>();

    /// <summary>False for every DLC unless a test has marked it installed.</summary>
    public bool IsDlcInstalled(uint appId)
    {
      return installedDlcs.Contains(appId);
    }

    /// <summary>For tests only: nothing in the game or the host calls this.</summary>
    public void SetDlcInstalled(uint appId, bool installed)
    {
      if (installed) installedDlcs.Add(appId);
      else installedDlcs.Remove(appId);
    }
  }
}
