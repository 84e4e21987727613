/*
 * Declares static callbacks for blueprint upload success and failure, alongside an upload entry
 * point and a handle type.
 */
using UnityEngine;

namespace Blueprints.BlueprintWorkshopUploader {
    public static class BlueprintWorkshopUploader {
       
        public static System.Action<Blueprint> uploadSuccessful;
        public static System.Action uploadFailed;

        public static void Upload(Blueprint blueprint) {
        }
    }

    public class BlueprintUploadHandle {
    }
}
