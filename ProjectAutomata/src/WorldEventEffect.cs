using System;
using System.Collections.Generic;
using System.Text;
using ProjectAutomata;
using UnityEngine;


namespace ProjectAutomata
{
    /// <summary>
    /// One applied effect of a world event: shared data plus the products, buildings, vehicles,
    /// recipes, network and region it targets. Instances are pooled and reset by Recycle.
    /// </summary>
    public class WorldEventEffect
    {
      public WorldEventEffectData data;

      public float modifier
      {
        get
        {
          // The clamp keeps a scaled percentage at or above -100, so a reduction can remove a
          // value entirely but never turn it negative; with modifier -60 and multiplier 2 the
          // result is -100, not -120.
          float num = this.data.modifier * this.modifierMultiplier;
          if ((double) num < -100.0)
            num = -100f;
          return num;
        }
      }

      public float modifierMultiplier = 1f;
      public IList<ProductDefinition> products = (IList<ProductDefinition>) new List<ProductDefinition>(32);
      public IList<Building> buildings = (IList<Building>) new List<Building>(32);
      public IList<Vehicle> vehicles = (IList<Vehicle>) new List<Vehicle>(32);
      public IList<Recipe> recipes = (IList<Recipe>) new List<Recipe>(32);
      public string network;
      public Region region;
      private const int INTERNAL_CAPACITY = 32;

      /// <summary>
      /// Clears every target so a pooled instance carries nothing into its next use; the lists keep
      /// their capacity.
      /// </summary>
      public void Recycle()
      {
        this.data = (WorldEventEffectData) null;
        this.products.Clear();
        this.buildings.Clear();
        this.vehicles.Clear();
        this.recipes.Clear();
        this.network = (string) null;
        this.region = (Region) null;
      }

      public void Log(StringBuilder str)
      {
        // Guid.Empty is logged when no region is set.
        Guid empty = Guid.Empty;
        if ((UnityEngine.Object) this.region != (UnityEngine.Object) null)
          empty = this.region.id;
        // The logged Id is the content hash, so two effects with equal targets and data print the
        // same Id.
        str.AppendFormat("\tId: {0}", (object) this.GetHashCode()).AppendLine();
        str.AppendFormat("\tType: {0}", (object) this.data.type).AppendLine();
        str.AppendFormat("\tModifier: {0}", (object) this.modifier).AppendLine();
        str.AppendFormat("\tWhere: {0}", (object) empty).AppendLine();
        foreach (ProductDefinition product in (IEnumerable<ProductDefinition>) this.products)
          str.AppendFormat("\t\t{0}", (object) product.productName).AppendLine();
        foreach (Building building in (IEnumerable<Building>) this.buildings)
          str.AppendFormat("\t\t{0}", (object) building.buildingName).AppendLine();
        foreach (Vehicle vehicle in (IEnumerable<Vehicle>) this.vehicles)
          str.AppendFormat("\t\t{0}", (object) vehicle.vehicleName).AppendLine();
        foreach (Recipe recipe in (IEnumerable<Recipe>) this.recipes)
          str.AppendFormat("\t\t{0}", (object) recipe.name).AppendLine();
        if (string.IsNullOrEmpty(this.network))
          return;
        str.AppendFormat("\t\t{0}", (object) this.network).AppendLine();
      }

      /// <summary>
      /// Hash over targets, network, region and data. Starts from 19 and multiplies by 31 per
      /// element, so list order changes the result and overflow simply wraps.
      /// </summary>
      public override int GetHashCode()
      {
        int num1 = 0;
        if (this.buildings.Count > 0 || this.vehicles.Count > 0 || (this.products.Count > 0 || this.recipes.Count > 0))
        {
          int num2 = 19;
          foreach (Building building in (IEnumerable<Building>) this.buildings)
            num2 = num2 * 31 + building.GetHashCode();
          foreach (Vehicle vehicle in (IEnumerable<Vehicle>) this.vehicles)
            num2 = num2 * 31 + vehicle.GetHashCode();
          foreach (ProductDefinition product in (IEnumerable<ProductDefinition>) this.products)
            num2 = num2 * 31 + product.GetHashCode();
          foreach (Recipe recipe in (IEnumerable<Recipe>) this.recipes)
            num2 = num2 * 31 + recipe.GetHashCode();
          num1 = num2;
        }
        if (!string.IsNullOrEmpty(this.network))
        {
          // With no listed targets the network hash is used directly, since XOR with zero would
          // give the same value anyway.
          if (num1 == 0)
            num1 = this.network.GetHashCode();
          else
            num1 ^= this.network.GetHashCode();
        }
        if ((UnityEngine.Object) this.region != (UnityEngine.Object) null)
          num1 ^= this.region.id.GetHashCode();
        // Data is always mixed in, so data must be set before this is called; after Recycle it is
        // null.
        int num3 = num1 ^ this.data.GetHashCode();
        return num3;
      }
    }
}
