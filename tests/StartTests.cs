using System.Linq;
using AlvoLor.Audio;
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
            var music = Object.FindObjectsOfType<AudioSource>().Single(s => s.GetComponent<AudioCategorizer>() != null);
            Assert.True(music.isPlaying && music.loop);
            Assert.Equal(AudioCategory.Music, music.GetComponent<AudioCategorizer>().Category);
        }
    }
}
