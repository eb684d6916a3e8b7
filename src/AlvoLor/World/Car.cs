/*
 * Gives a car quick access to its NetworkIdentity and CarAudio components, each found with
 * GetComponent on every read; CarAudio turns the engine's audio source on or off.
 */
using UnityEngine;
using UnityEngine.Networking;

namespace AlvoLor.World.Actors.Pawns.Vehicles.Cars.Default
{
    using AlvoLor.World.Actors.Pawns.Vehicles.Cars.Default.Components;

    public class Car : MonoBehaviour
    {
        public NetworkIdentity NetworkIdentity => GetComponent<NetworkIdentity>();

        public CarAudio CarAudio => GetComponent<CarAudio>();
    }
}

namespace AlvoLor.World.Actors.Pawns.Vehicles.Cars.Default.Components
{
    public class CarAudio : MonoBehaviour
    {
        public AudioSource EngineAudioSource;

        public void SetEngineAudioEnabled(bool isEnabled)
        {
            EngineAudioSource.enabled = isEnabled;
        }
    }
}
