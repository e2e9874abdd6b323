// Stand-in for Photon PUN, the network: a PhotonView whose RPC calls the [PunRPC] method of that
// name on its object, with the arguments and a PhotonMessageInfo from the master, for each target
// on this machine. This machine is the master; All reaches it, Others reaches no one here.
using System;
using System.Linq;
using System.Reflection;
using Photon.Realtime;

namespace Photon.Realtime
{
    public class Player
    {
        public bool IsMasterClient { get; internal set; }
    }
}

namespace Photon.Pun
{
    public enum RpcTarget { All, Others, MasterClient }

    [AttributeUsage(AttributeTargets.Method)]
    public class PunRPC : Attribute { }

    public struct PhotonMessageInfo
    {
        public Player Sender;
    }

    public class PhotonView : UnityEngine.MonoBehaviour
    {
        private static readonly Player master = new() { IsMasterClient = true };
        private static int lastViewID;
        public int ViewID;

        private void Awake()
        {
            if (ViewID == 0) ViewID = ++lastViewID;
        }

        /// <summary>An unknown name or wrong arguments throw, whoever the target is.</summary>
        public void RPC(string methodName, RpcTarget target, params object[] parameters)
        {
            var found = gameObject.components.OfType<UnityEngine.MonoBehaviour>()
                .Select(c => (c, m: c.GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)))
                .FirstOrDefault(x => x.m != null && x.m.IsDefined(typeof(PunRPC)));
            if (found.m == null) throw new MissingMethodException("No [PunRPC] method " + methodName);
            var wanted = found.m.GetParameters();
            var args = wanted.Length == parameters.Length + 1 && wanted[parameters.Length].ParameterType == typeof(PhotonMessageInfo)
                ? parameters.Append(new PhotonMessageInfo { Sender = master }).ToArray()
                : parameters;
            if (args.Length != wanted.Length || args.Zip(wanted, (a, p) => a != null && !p.ParameterType.IsInstanceOfType(a)).Any(bad => bad))
                throw new ArgumentException("Wrong arguments for RPC " + methodName);
            if (target != RpcTarget.Others) found.m.Invoke(found.c, args);
        }
    }
}
