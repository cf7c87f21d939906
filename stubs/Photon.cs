// Stand-in for Photon PUN and its server (Photon.Pun, ExitGames.Client.Photon): a room of clients inside this one
// process. Each client is a Scene holding its own copy of every networked object; RPCs and the stream reach the
// other copies at once. The host joins the scenes (clients) and runs the room's frames.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace Photon.Pun
{
    public enum RpcTarget { All, AllBuffered }

    [AttributeUsage(AttributeTargets.Method)]
    public class PunRPC : Attribute { }

    public interface IPunObservable
    {
        void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info);
    }

    public struct PhotonMessageInfo { }

    public class PhotonStream
    {
        readonly Queue<object> data;
        internal PhotonStream(bool writing, Queue<object> data) { IsWriting = writing; this.data = data; }
        public bool IsWriting { get; }
        public void SendNext(object obj) => data.Enqueue(obj);
        public object ReceiveNext() => data.Dequeue();
    }

    public class PhotonView : Component
    {
        public int ViewID { get; internal set; }
        public bool IsMine { get; internal set; }

        // Every client is in the room from the start, so AllBuffered acts as All.
        public void RPC(string methodName, RpcTarget target, params object[] parameters)
        {
            foreach (var copy in PhotonNetwork.Copies(ViewID))
                copy.gameObject.scene.Run(() =>
                {
                    foreach (var component in copy.gameObject.components.ToList())
                        foreach (var method in component.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                                     .Where(m => m.Name == methodName && m.IsDefined(typeof(PunRPC))))
                            method.Invoke(component, BindingFlags.DoNotWrapExceptions, null, parameters, null);
                });
        }
    }

    public class MonoBehaviourPunCallbacks : MonoBehaviour
    {
        public PhotonView photonView => GetComponent<PhotonView>();
    }

    public static class PunExtensions
    {
        public static PhotonView GetPhotonView(this GameObject go) => go.GetComponent<PhotonView>();
    }

    public static class PhotonNetwork
    {
        // The room: one scene a client, joined by the host.
        public static readonly List<Scene> clients = new List<Scene>();
        static int lastViewID;

        // Each client makes its own prefab of that name; all copies share one view id; the caller's copy is its own.
        public static GameObject Instantiate(string prefabName, Vector3 position, Quaternion rotation)
        {
            var caller = Scene.active;
            GameObject mine = null;
            lastViewID++;
            foreach (var client in clients)
                client.Run(() =>
                {
                    var copy = UnityEngine.Object.Instantiate(client.resources[prefabName], position, rotation);
                    var view = copy.GetPhotonView();
                    view.ViewID = lastViewID;
                    view.IsMine = client == caller;
                    if (view.IsMine)
                        mine = copy;
                });
            return mine;
        }

        public static void Destroy(GameObject targetGo)
        {
            foreach (var copy in Copies(targetGo.GetPhotonView().ViewID))
                UnityEngine.Object.Destroy(copy.gameObject);
        }

        internal static List<PhotonView> Copies(int viewID) => Views().Where(v => v.ViewID == viewID).ToList();

        static IEnumerable<PhotonView> Views() =>
            clients.SelectMany(c => c.objects).Select(o => o.GetPhotonView()).Where(v => v);

        // One frame of the room: each client's scene, then each owner's stream to the other copies.
        public static void Frame()
        {
            Time.time += Time.deltaTime;
            clients.ForEach(c => c.Frame());
            foreach (var owner in Views().Where(v => v.IsMine).ToList())
            {
                var data = new Queue<object>();
                Serialize(owner, new PhotonStream(true, data));
                foreach (var copy in Copies(owner.ViewID).Where(v => v != owner))
                    Serialize(copy, new PhotonStream(false, new Queue<object>(data)));
            }
        }

        static void Serialize(PhotonView view, PhotonStream stream) => view.gameObject.scene.Run(() =>
        {
            foreach (var observed in view.gameObject.components.OfType<IPunObservable>())
                observed.OnPhotonSerializeView(stream, new PhotonMessageInfo());
        });
    }
}

namespace ExitGames.Client.Photon
{
    public class Hashtable { }
}
