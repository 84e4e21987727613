/*
 * One problem found by GameDataManifest.Validate: its severity, a message, and the index of the
 * offending entry in the manifest's asset list.
 */
using System.Diagnostics.CodeAnalysis;
using UnityEngine;

namespace ProjectAutomata
{
    public struct GameDataValidationError
    {
        public GameDataValidationErrorType type;
        public string message;
        public int assetIndex;

        public GameDataValidationError(GameDataValidationErrorType type, string message, int assetIndex)
        {
            this.type = type;
            this.message = message;
            this.assetIndex = assetIndex;
        }
    }
}
