// The company shares' part of the scene "game": the warning the player gets when a competitor buys shares of the
// company; the HUD's players panel, closed until the player opens it with its button, which lists the companies and
// shows each in a company view (a player's with its shares: a competitor's bundles to buy, the player's own to sell, and
// its details once expanded, its products and its buildings of each kind; or the State's; in the scenario editor, the
// buttons that play as a company and delete a competitor); and the popup that offers to sell the buildings of a company taken over
// (Yes sells them, No hides it).
using System.Linq;
using ProjectAutomata;
using UI.DataBindings;
using UnityEngine;
using UnityEngine.UI;

namespace Host {
  public static partial class HostScenes {
    private static void Shares(GameObject human, Transform hud) {
      human.GetComponent<CompanySharesAgent>().shareBundleAcquiredEvent = Asset<StaticWorldEventData>("ShareBundleAcquired");
      PlayersInfoUIPanel players = Add<PlayersInfoUIPanel>(Child("Players", hud, false));
      SellCompanyBuildingsConfirmation sell = Add<SellCompanyBuildingsConfirmation>(Child("SellCompanyBuildings", players.transform, false));
      sell.yesButton = Add<Button>(Child("Yes", sell.transform, true));
      HostPanels.AddButton(sell.transform, "No", () => sell.gameObject.SetActive(false));
      players.sellCompanyBuildingPopup = sell;
      // The list of the companies: a view made from its element for each entry of the panel, which the element's list
      // binding hands to the view's model.
      DataBinding panel = HostPanels.Bind<PlayersInfoUIPanel>(players.gameObject);
      GameObject row = HostPanels.List(players.transform, "Companies", panel, "actorViewModels");
      ActorInfoElementViewModel element = Add<ActorInfoElementViewModel>(Child("Company", row.transform, true));
      HostPanels.Leaf(row.GetComponent<DataBindingListElement>(), null, element, "model");
      element.playerInfo = Add<PlayerInfoViewModel>(Child("Player", element.transform, false));
      element.stateInfo = Add<StateInfoViewModel>(Child("State", element.transform, false));
      // A player's view: its company's bundles, each with its buy and sell buttons; its buttons that move the camera to
      // its headquarters and switch a competitor's initiative.
      DataBinding company = HostPanels.Bind<PlayerInfoViewModel>(element.playerInfo.gameObject);
      GameObject bundle = HostPanels.List(element.playerInfo.transform, "Bundles", HostPanels.Node(company, "companySharesViewModel"), "bundles");
      foreach (string method in new[] { "Purchase", "Sell" })
        HostPanels.ClickChild(bundle.transform, method, bundle.GetComponent<DataBindingListElement>(), method);
      foreach (string method in new[] { "FocusOnHQ", "ToggleInitiative" })
        HostPanels.ClickChild(element.playerInfo.transform, method, company, method);
      // Its button that expands it, showing the company's details: the products it makes and sells most, and how many
      // buildings it has of each kind. In the scenario editor, a company's button that plays as it (the State's too) and a
      // competitor's that deletes it.
      HostPanels.ClickChild(element.playerInfo.transform, "ToggleExpandInfo", company, "ToggleExpandInfo");
      GameObject details = Child("Details", element.playerInfo.transform, false);
      HostPanels.Shown<PlayerInfoViewModel>(company, "expandInfo", details);
      foreach (string list in new[] { "topProduction", "topSales", "ownedBuildingInfoViewModels" }) HostPanels.List(details.transform, list, company, list);
      HostPanels.FixedIntervals(details);
      element.playerInfo.ownedBuildingInfo = new[] { ("Farm", "Farms"), ("Gatherer", "Gatherers"), ("Factory", "Factories"), ("Logistics", "Logistics") }
        .Select(kind => new PlayerOwnedBuildingInfo { tag = Asset<BuildingTag>(kind.Item1), name = kind.Item2 }).ToArray();
      foreach ((ActorInfoViewModel view, DataBinding binding) in new (ActorInfoViewModel, DataBinding)[] { (element.playerInfo, company), (element.stateInfo, HostPanels.Bind<StateInfoViewModel>(element.stateInfo.gameObject)) }) {
        GameObject editing = Child("ScenarioEditing", view.transform, false);
        HostPanels.Shown<ActorInfoViewModel>(binding, "scenarioEditingControlsEnabled", editing);
        HostPanels.ClickChild(editing.transform, "Select", binding, "Select");
      }
      GameObject delete = HostIndustry.Child<RectTransform>("Delete", element.playerInfo.transform.Find("ScenarioEditing")).gameObject;
      HostPanels.Shown<PlayerInfoViewModel>(company, "canBeDeleted", HostPanels.Click(delete, company, "Delete"));
      // The panel's button that adds a competitor (in the scenario editor, while the regions leave room), and the HUD's
      // button that opens and closes the panel.
      HostPanels.Shown<PlayersInfoUIPanel>(panel, "canAddMoreAiPlayers", HostPanels.AddButton(players.transform, "CreateAiPlayer", players.CreateAiPlayer).gameObject);
      HostPanels.AddButton(hud, "PlayersButton", players.TogglePanel);
    }
  }
}
