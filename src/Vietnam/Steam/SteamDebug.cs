/*
 * Declares an empty Unity component in the Steam namespace with no behaviour.
 */
using UnityEngine;
using Steamworks;
using JsonFx.Json;

namespace Vietnam.Steam
{
    public class SteamDebug : MonoBehaviour
    {
        public SteamDebug()
        {

        }

    }

}
