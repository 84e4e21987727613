// The company shares' part of the scene "game": the warning the player gets when a competitor buys shares of the
// company; the HUD's players panel, closed until the player opens it, which lists the companies and shows each in a
// company view (a player's with its shares: a competitor's bundles to buy, the player's own to sell; or the State's);
// and the popup that offers to sell the buildings of a company taken over.
using ProjectAutomata;
using UnityEngine;
using UnityEngine.UI;

namespace Host {
  public static partial class HostScenes {
    private static void Shares(GameObject human, Transform hud) {
      human.GetComponent<CompanySharesAgent>().shareBundleAcquiredEvent = Asset<StaticWorldEventData>("ShareBundleAcquired");
      PlayersInfoUIPanel players = Add<PlayersInfoUIPanel>(Child("Players", hud, false));
      SellCompanyBuildingsConfirmation sell = Add<SellCompanyBuildingsConfirmation>(Child("SellCompanyBuildings", players.transform, false));
      sell.yesButton = Add<Button>(Child("Yes", sell.transform, true));
      players.sellCompanyBuildingPopup = sell;
      // The list of the companies: a view made from its element for each entry of the panel, which the element's list
      // binding hands to the view's model.
      GameObject row = HostPanels.List(players.transform, "Companies", HostPanels.Bind<PlayersInfoUIPanel>(players.gameObject), "actorViewModels");
      ActorInfoElementViewModel element = Add<ActorInfoElementViewModel>(Child("Company", row.transform, true));
      HostPanels.Leaf(row.GetComponent<UI.DataBindings.DataBindingListElement>(), null, element, "model");
      element.playerInfo = Add<PlayerInfoViewModel>(Child("Player", element.transform, false));
      element.stateInfo = Add<StateInfoViewModel>(Child("State", element.transform, false));
    }
  }
}
