// Stand-in for the game's network library (Photon PUN): one machine, whose RPCs reach the
// components of the object here with this machine's player as the sender.
using System;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace Photon.Realtime
{
    public sealed class Player
    {
        public int ActorNumber { get; }
        public Player(int actorNumber) => ActorNumber = actorNumber;
        public bool IsMasterClient => ActorNumber == Pun.PhotonNetwork.MasterClient.ActorNumber;
    }
}

namespace Photon.Pun
{
    using Photon.Realtime;

    public static class PhotonNetwork
    {
        public static Player LocalPlayer { get; set; } = new(1);
        public static Player MasterClient { get; set; } = LocalPlayer;
        public static bool IsMasterClient => LocalPlayer.IsMasterClient;
    }

    public enum RpcTarget { All, AllBuffered }

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class PunRPC : Attribute { }

    public struct PhotonMessageInfo
    {
        public Player Sender { get; }
        public PhotonMessageInfo(Player sender) => Sender = sender;
    }

    public sealed class PhotonView : MonoBehaviour
    {
        public int ViewID;
        public int OwnerActorNr;

        /// <summary>Calls the [PunRPC] method of that name on this object's components here.</summary>
        public void RPC(string methodName, RpcTarget target, params object[] parameters)
        {
            // The target is ignored and the call runs only on this machine, while PUN also sends
            // it to the other clients in the room and buffers AllBuffered calls for later joiners.
            foreach (var component in gameObject.components.ToList())
            {
                var method = component.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                    .FirstOrDefault(m => m.Name == methodName && m.GetCustomAttribute<PunRPC>() != null);
                if (method == null) continue;
                var declared = method.GetParameters();
                var args = new object[declared.Length];
                for (int i = 0; i < args.Length; i++)
                    args[i] = declared[i].ParameterType == typeof(PhotonMessageInfo) ? new PhotonMessageInfo(PhotonNetwork.LocalPlayer) : parameters[i];
                method.Invoke(component, args);
            }
        }
    }
}
