using System.Collections.Generic;
using System.Linq;
using AlvoLor.Core;
using AlvoLor.Gameplay;
using DerbyBase.Actors.Cars.Derby;
using DerbyBase.Garage;
using DerbyBase.UI.Menus;
using UnityEngine;
using UnityEngine.UI;

namespace DerbyBase.Actors.Cars.Derby
{
    public class DerbyCar : AlvoLor.World.Actors.Pawns.Vehicles.Cars.Default.Car
    {
        public string Id;
    }
}

namespace DerbyBase.Garage
{
    /// <summary>
    /// The cars of the game, in the order the garage shows them.
    /// </summary>
    public class CarManager : Manager<CarManager>
    {
        public List<DerbyCar> Cars = new List<DerbyCar>();

        public static List<DerbyCar> GetCars()
        {
            return new List<DerbyCar>(Instance.Cars);
        }
    }
}

namespace DerbyBase.Garage.UI
{
    public class CarStatsPanel : MonoBehaviour
    {
        public Text CarNameText;

        private DerbyCar car;

        public DerbyCar Car
        {
            get { return car; }
            set
            {
                car = value;
                CarNameText.text = value.name;
            }
        }
    }
}

namespace DerbyBase.Progression
{
    /// <summary>
    /// The main profile, with the car the player chose.
    /// </summary>
    public class DerbyPlayerProfile : PlayerProfile
    {
        public static DerbyPlayerProfile Instance => Main as DerbyPlayerProfile ?? (DerbyPlayerProfile)(Main = new DerbyPlayerProfile());

        /// <summary>
        /// Saved by Id; the first car when none is saved.
        /// </summary>
        public DerbyCar SelectedCar
        {
            get
            {
                var cars = CarManager.GetCars();
                var id = PlayerPrefs.GetString("selected_car");
                return cars.FirstOrDefault(c => c.Id == id) ?? cars.FirstOrDefault();
            }
            set { PlayerPrefs.SetString("selected_car", value.Id); }
        }
    }

    public class PlayerProfileMenu : DerbyMenu
    {
        public Text PlayerNameText;

        protected override void OnEnable()
        {
            base.OnEnable();
            PlayerNameText.text = PlayerProfile.Main.PlayerName;
        }
    }
}

namespace DerbyBase.Progression.Challenges
{
    /// <summary>
    /// Matches completed in a row, out of 3; the third completes the streak and it starts again.
    /// </summary>
    public static class PlaystreakChallenge
    {
        public const int StreakLength = 3;

        public static int ConsecutiveMatches => PlayerPrefs.GetInt("consecutive_matches");

        public static void CompleteMatch()
        {
            PlayerPrefs.SetInt("consecutive_matches", (ConsecutiveMatches + 1) % StreakLength);
            PlayerPrefs.Save();
        }
    }
}
