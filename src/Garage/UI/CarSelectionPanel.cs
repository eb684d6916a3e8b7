/*
 * Lets the player browse cars in a carousel and save one as the profile's selected car. The
 * current choice is not kept here: SelectedCar reads and writes MainMenuManager's car prefab, so
 * each carousel change swaps the car shown at the menu spawn point. Awake wires the carousel and
 * select button and loads the car list, and Start then sizes the carousel and jumps to the current
 * car without lerping. Saving writes the choice to the player profile, and Refresh updates the
 * select button against the saved car.
 */
using System;
using UnityEngine;

namespace Derby.Garage.UI
{
    using Derby.UI;
    using DerbyBase.Actors.Cars.Derby;
    using DerbyBase.Garage;
    using DerbyBase.Progression;
    using AlvoLor.Analytics;
    using AlvoLor.Core;
    using AlvoLor.UI.Components;
    using UnityEngine.UI;

    public class CarSelectionPanel : MonoBehaviour
    {
        #region Inspector

        public Transform CarSpawnPoint { get { return Manager<MainMenuManager>.Instance.CarSpawnPoint; } }

        public DerbyCar SelectedCar
        {
            get { return MainMenuManager.CarPrefab; }
            set { MainMenuManager.SetCarPrefab(value); }
        }

        public Carousel Carousel;
        public Button BuyCarButton;
        public Button SelectCarButton;

        #endregion

        #region Private fields

        private System.Collections.Generic.List<DerbyCar> selectableCars;

        #endregion

        #region Events

        public Action OnCarSelected;
        public Action OnCarSelectionSaved;

        #endregion

        #region Unity methods

        protected virtual void Awake()
        {
            Carousel.OnSelectionChanged += SetSelectedCar;
            SelectCarButton.onClick.AddListener(SaveSelection);

            selectableCars = CarManager.GetCars();

            BuyCarButton.gameObject.SetActive(false);
            SelectCarButton.gameObject.SetActive(true);
        }

        protected virtual void Start()
        {
            // IndexOf returns -1 when the current prefab is null or not in the list, so Max clamps
            // that case to the first car.
            var carIndex = Mathf.Max(selectableCars.IndexOf(SelectedCar), 0);
            Carousel.SetCapacity(selectableCars.Count, carIndex);
            Carousel.SkipLerping();
        }

        #endregion

        public void SetCarIndex(int index)
        {
            Carousel.SetSelectedNode(index);
        }

        private int GetCarIndex(DerbyCar car)
        {
            if (car == null)
            {
                return -1;
            }

            return selectableCars.IndexOf(car);
        }

        public void SetSelectedCar(DerbyCar carPrefab)
        {
            // A null prefab, or one missing from selectableCars, maps to -1 and is ignored without
            // raising OnCarSelected.
            var carIndex = GetCarIndex(carPrefab);
            if (carIndex == -1)
            {
                return;
            }

            SetSelectedCar(carIndex);
        }

        public void SetSelectedCar(int carIndex)
        {
            // Only indexes 0 to Count - 1 pass; with 5 cars, 5 or -1 return silently.
            if (carIndex < 0 || carIndex > selectableCars.Count - 1)
            {
                return;
            }

            // The setter goes through MainMenuManager.SetCarPrefab, which replaces the displayed
            // car instance unless the prefab is unchanged.
            SelectedCar = selectableCars[carIndex];

            Refresh();

            if (OnCarSelected != null)
            {
                OnCarSelected();
            }
        }

        public void SaveSelection()
        {
            if (SelectedCar == null)
            {
                Debug.LogWarning("Can't save car selection because no car is selected.");
                return;
            }

            var playerProfile = DerbyPlayerProfile.Instance;
            playerProfile.SelectedCar = SelectedCar;
            playerProfile.Save();

            Refresh();

            // Records the saved car's Id as analytics dimension 1.
            AnalyticsManager.SetDimension(1, SelectedCar.Id);

            if (OnCarSelectionSaved != null)
            {
                OnCarSelectionSaved();
            }
        }

        private void Refresh()
        {
            // False when the shown car is already the saved one, so the fade state tells the
            // player whether saving would change anything.
            var canSelectCar = DerbyPlayerProfile.Instance.SelectedCar != SelectedCar;
            UiEffects.FadeButton(SelectCarButton, canSelectCar);
        }
    }
}
