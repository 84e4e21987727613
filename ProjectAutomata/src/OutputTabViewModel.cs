/*
 * Reports whether the panel's building has a Factory and its progress. The progress bar shows only
 * for factories, and progress reads 0 otherwise.
 */
using UnityEngine;

namespace ProjectAutomata {
    public class OutputTabViewModel : BuildingPanelModuleViewModel {

        #region Factory properties
        
        private LazyComponentRef<Factory> _factory;
        private Factory factory => !building ? null : _factory.Get(building);

        public bool isFactory => factory;
        public float factoryProgress => factory ? factory.currentProgress : 0;
        
        public bool progressBarVisible => isFactory;

        #endregion

    }
}
