/*
 * Builds a request's display name, preferring an explicit override and otherwise filling
 * requestNameFormat with the endpoint's building name and the product name.
 */
using System;
using TMPro;
using UnityEngine;

namespace ProjectAutomata {
    [LocalizedType]
    public class LogisticNetworkLocalization : MonoBehaviour
    {
        [TextArea] public string requestNameFormat;
        
        public string GetRequestName(LogisticRequest request) {
            if (!string.IsNullOrEmpty(request.nameOverride))
                return request.nameOverride;

            if (!request.endpoint || !request.product)
                return String.Empty;
            try {
                return string.Format(requestNameFormat, request.endpoint.buildingName, request.product.productName);
            }
            catch (FormatException) {
                // A malformed format string is shown as written instead of throwing.
                return requestNameFormat;
            }
        }
    }
}
