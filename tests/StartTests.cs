/*
 * On a first visit with an empty name, the title shows with the first car in the list as the menu
 * car. That car's networking, state syncing and engine sound are off, while the camera animation
 * and a looping music source play.
 */
using System.Linq;
using AlvoLor.Audio;
using AlvoLor.Networking.StateSyncing;
using Derby.UI;
using DerbyBase.Garage;
using UnityEngine;
using Xunit;

namespace Derby.Tests
{
    public class StartTests
    {
        [Fact]
        public void FirstVisitShowsTitleWithFirstCarAndMusic()
        {
            var game = TestGame.Start(firstVisit: true, playerName: "");

            Assert.StartsWith("== TitleScreenMenu ==\n  [StartButton]", game.Screen());
            Assert.Equal(CarManager.GetCars()[0], MainMenuManager.CarPrefab);
            var car = MainMenuManager.CarInstance;
            Assert.False(car.NetworkIdentity.enabled || car.GetComponent<StateSynchronizer>().enabled || car.CarAudio.EngineAudioSource.enabled);
            Assert.True(Camera.main.GetComponent<Animation>().isPlaying);
            // Single fails unless exactly one audio source carries a categorizer.
            var music = Object.FindObjectsOfType<AudioSource>().Single(s => s.GetComponent<AudioCategorizer>() != null);
            Assert.True(music.isPlaying && music.loop);
            Assert.Equal(AudioCategory.Music, music.GetComponent<AudioCategorizer>().Category);
        }
    }
}
