/*
 * Reports the Factory's current progress to IProductionProgressProvider users; Awake looks up the
 * Factory once.
 */
using UnityEngine;

namespace ProjectAutomata
{
    public class FactoryProductionProgressProvider : MonoBehaviour, IProductionProgressProvider
    {
        private Factory _factory;

        public float GetProductionProgress()
        {
            return _factory.currentProgress;
        }

        private void Awake()
        {
            _factory = GetComponent<Factory>();
        }
    }
}
