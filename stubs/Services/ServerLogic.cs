// Stands in for the game's analytics server (not among the game's sources): each event is written to the log instead of sent.
using GameCore.Enums;
using UnityEngine;

namespace GameCore
{
    public static class ServerLogic
    {
        public static void InformServer(ServerLogMethod method, params string[] args)
        {
            Debug.Log("Server: " + method + " " + string.Join(" ", args));
        }
    }
}
