/*
 * Holds one live world event effect: its shared effect data, a multiplier that scales that data,
 * and the products, buildings, vehicles, recipes, network string and region it targets. The
 * modifier property derives the effective value from data and multiplier. Recycle empties the
 * instance so the same object can be filled again. Log writes a tab-indented dump whose Id line is
 * the value GetHashCode builds from the targets, network, region and data.
 */
using System;
using System.Collections.Generic;
using System.Text;
using ProjectAutomata;
using UnityEngine;


namespace ProjectAutomata
{
    public class WorldEventEffect
    {
      public WorldEventEffectData data;

      /// <summary>
      /// The value is clamped only from below. Data modifier 40 with multiplier 3 gives 120
      /// unchanged; -60 with multiplier 2 gives -120, which is returned as -100.
      /// </summary>
      public float modifier
      {
        get
        {
          float scaledModifier = this.data.modifier * this.modifierMultiplier;
          if ((double) scaledModifier < -100.0)
            scaledModifier = -100f;
          return scaledModifier;
        }
      }

      /// <summary>
      /// Defaults to 1, so modifier equals data.modifier until changed; Recycle does not reset it,
      /// so a reused instance keeps its previous multiplier.
      /// </summary>
      public float modifierMultiplier = 1f;
      public IList<ProductDefinition> products = new List<ProductDefinition>(INTERNAL_CAPACITY);
      public IList<Building> buildings = new List<Building>(INTERNAL_CAPACITY);
      public IList<Vehicle> vehicles = new List<Vehicle>(INTERNAL_CAPACITY);
      public IList<Recipe> recipes = new List<Recipe>(INTERNAL_CAPACITY);
      public string network;
      public Region region;
      private const int INTERNAL_CAPACITY = 32;

      /// <summary>
      /// Sets data to null, so modifier, Log and GetHashCode dereference null until data is
      /// assigned again.
      /// </summary>
      public void Recycle()
      {
        this.data = null;
        this.products.Clear();
        this.buildings.Clear();
        this.vehicles.Clear();
        this.recipes.Clear();
        this.network = null;
        this.region = null;
      }

      /// <summary>
      /// A missing region is printed as Guid.Empty. Target names follow, two tabs deep, in the
      /// order products, buildings, vehicles, recipes, then the network only when it is non-empty.
      /// </summary>
      public void Log(StringBuilder str)
      {
        Guid regionId = Guid.Empty;
        if (this.region != null)
          regionId = this.region.id;
        str.AppendFormat("\tId: {0}", this.GetHashCode()).AppendLine();
        str.AppendFormat("\tType: {0}", this.data.type).AppendLine();
        str.AppendFormat("\tModifier: {0}", this.modifier).AppendLine();
        str.AppendFormat("\tWhere: {0}", regionId).AppendLine();
        foreach (ProductDefinition product in this.products)
          str.AppendFormat("\t\t{0}", product.productName).AppendLine();
        foreach (Building building in this.buildings)
          str.AppendFormat("\t\t{0}", building.buildingName).AppendLine();
        foreach (Vehicle vehicle in this.vehicles)
          str.AppendFormat("\t\t{0}", vehicle.vehicleName).AppendLine();
        foreach (Recipe recipe in this.recipes)
          str.AppendFormat("\t\t{0}", recipe.name).AppendLine();
        if (string.IsNullOrEmpty(this.network))
          return;
        str.AppendFormat("\t\t{0}", this.network).AppendLine();
      }

      /// <summary>
      /// Targets are folded with seed 19 and factor 31 in list order, so the same targets in
      /// another order hash differently. One building hashing to 5 gives 19*31+5 = 594. The
      /// network, region id and data hashes are then XORed in, and integer overflow wraps.
      /// </summary>
      public override int GetHashCode()
      {
        int hash = 0;
        if (this.buildings.Count > 0 || this.vehicles.Count > 0 || (this.products.Count > 0 || this.recipes.Count > 0))
        {
          int targetsHash = 19;
          foreach (Building building in this.buildings)
            targetsHash = targetsHash * 31 + building.GetHashCode();
          foreach (Vehicle vehicle in this.vehicles)
            targetsHash = targetsHash * 31 + vehicle.GetHashCode();
          foreach (ProductDefinition product in this.products)
            targetsHash = targetsHash * 31 + product.GetHashCode();
          foreach (Recipe recipe in this.recipes)
            targetsHash = targetsHash * 31 + recipe.GetHashCode();
          hash = targetsHash;
        }
        if (!string.IsNullOrEmpty(this.network))
        {
          if (hash == 0)
            hash = this.network.GetHashCode();
          else
            hash ^= this.network.GetHashCode();
        }
        if (this.region != null)
          hash ^= this.region.id.GetHashCode();
        return hash ^ this.data.GetHashCode();
      }
    }
}
