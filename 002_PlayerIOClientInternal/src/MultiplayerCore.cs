/*
 * Joins a multiplayer room and opens a connection to one of the game servers returned for it.
 * CreateJoinRoom asks the API channel for the room, then passes the returned endpoints through
 * filterEndpoints, which applies a development server override, a user filter, or port reordering
 * on mobile data. convertToIPEndpoints then resolves names to addresses, and connect works through
 * the resulting list. connect tries the first endpoint and, on a socket error, either expands that
 * address through DNS once or moves on to the next endpoint, reporting failure only when none
 * remain. Results go through fireCallback onto the callback queue, and DNS answers are cached in a
 * static dictionary shared by all instances.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using PlayerIOClient;
using UnityEngine;

namespace PlayerIOClient.Internal
{
    class MultiplayerCore : Multiplayer
    {
        ApiChannel channel;
        /// <summary>
        /// Optional sink for diagnostic text; each debug message is built only when it is set.
        /// </summary>
        Action<string> debugChannel;
        public MultiplayerCore(ApiChannel channel)
        {
            this.channel = channel;
        }
        /// <summary>
        /// Shared by every instance and guarded by lock; a name is cached only after a successful
        /// lookup.
        /// </summary>
        static Dictionary<string, IPAddress[]> dnsCache = new Dictionary<string, IPAddress[]>();
        /// <summary>
        /// The flag DevelopmentServer != null is passed to the channel, and connect runs only when
        /// a success callback was given.
        /// </summary>
        public override void CreateJoinRoom(string roomId, string roomType, bool visible, Dictionary<string, string> roomData, Dictionary<string, string> joinData, Callback<Connection> successCallback, Callback<PlayerIOError> errorCallback)
        {
            channel.CreateJoinRoom(roomId, roomType, visible, roomData, joinData, DevelopmentServer != null, delegate (ApiChannel.Dnet_CreateJoinRoomResult result)
            {
                if (debugChannel != null)
                {
                    debugChannel("got join room response from api server");
                }
                if (successCallback != null)
                {
                    connect(convertToIPEndpoints(filterEndpoints(result.Endpoints)), result.JoinKey, new Dictionary<string, bool>(), joinData, successCallback, errorCallback);
                }
            }, errorCallback);
        }
        /// <summary>
        /// Literal IP addresses are used as they are. Host names expand into one endpoint per
        /// resolved address with the same port, and a name that fails to resolve adds nothing.
        /// </summary>
        private List<IPEndPoint> convertToIPEndpoints(List<ApiChannel.Dnet_Endpoint> endpoints)
        {
            List<IPEndPoint> list = new List<IPEndPoint>();
            foreach (ApiChannel.Dnet_Endpoint current in endpoints)
            {
                IPAddress item;
                if (IPAddress.TryParse(current.Address, out item))
                {
                    list.Add(new IPEndPoint(item, current.Port));
                }
                else
                {
                    IPAddress[] array = dnsLookup(current.Address);
                    for (int i = 0; i < array.Length; i++)
                    {
                        IPAddress address = array[i];
                        list.Add(new IPEndPoint(address, current.Port));
                    }
                }
            }
            if (this.debugChannel != null)
            {
                StringBuilder sb = new StringBuilder();
                sb.AppendLine("convertedEndpoints:");
                list.ForEach(delegate (IPEndPoint ep)
                {
                    sb.AppendLine("  " + ep.Address + " " + ep.AddressFamily + " " + ep.Port);
                });
                this.debugChannel(sb.ToString());
            }
            return list;
        }
        /// <summary>
        /// Tries endpoints in list order, one at a time, recursing from the failure callback.
        /// dnsExpanded records the addresses already expanded, so each address is expanded at most
        /// once per join and a repeated unreachable error cannot cause endless retries on the same
        /// address.
        /// </summary>
        private void connect(List<IPEndPoint> endpoints, string joinKey, Dictionary<string, bool> dnsExpanded, Dictionary<string, string> joinData, Callback<Connection> successCallback, Callback<PlayerIOError> errorCallback)
        {
            // With no endpoint left to try, the join fails as when the last one fails.
            if (endpoints.Count == 0)
            {
                if (errorCallback != null)
                {
                    fireCallback<PlayerIOError>(errorCallback, new PlayerIOError(ErrorCode.GeneralError, "Unable to connect, no endpoints to try"));
                }
                return;
            }
            if (debugChannel != null)
            {
                debugChannel("Connecting to: " + endpoints[0].Address + ":" + endpoints[0].Port);
            }
            // Only the first endpoint is tried here; later ones are reached through the recursive
            // calls below.
            new Connection(endpoints[0], joinKey, joinData, delegate (Connection connection)
            {
                fireCallback<Connection>(successCallback, connection);
            }, delegate (SocketError error)
            {
                if (debugChannel != null)
                {
                    debugChannel(string.Format("Error connecting to: {0}:{1} {2}", endpoints[0], endpoints[0].Port, error));
                }
                string text = endpoints[0].Address.ToString();
                // On NetworkUnreachable, the failing address is re-resolved and replaced by its
                // lookup results, and the new list is tried from its start. For [A, B] where A
                // expands to A1 and A2, the next attempts are A1, then A2, then B.
                if (error == SocketError.NetworkUnreachable && !dnsExpanded.ContainsKey(text))
                {
                    endpoints = performDnsExpansion(endpoints, endpoints[0].Address);
                    dnsExpanded[text] = true;
                    if (debugChannel != null)
                    {
                        debugChannel("Trying to connect to expanded endpoint... ");
                    }
                    connect(endpoints, joinKey, dnsExpanded, joinData, successCallback, errorCallback);
                }
                else
                {
                    // Any other socket error, or an address that was already expanded, drops the
                    // first endpoint and tries the next.
                    if (endpoints.Count > 1)
                    {
                        endpoints.RemoveAt(0);
                        if (debugChannel != null)
                        {
                            debugChannel("Trying to connect to next endpoint... ");
                        }
                        connect(endpoints, joinKey, dnsExpanded, joinData, successCallback, errorCallback);
                    }
                    else
                    {
                        if (debugChannel != null)
                        {
                            debugChannel("No more endpoints to try, failing completely and calling errorCallback.");
                        }
                        if (errorCallback != null)
                        {
                            fireCallback<PlayerIOError>(errorCallback, new PlayerIOError(ErrorCode.GeneralError, "Unable to connect, errorcode=" + error));
                        }
                    }
                }
            }, delegate (PlayerIOError error)
            {
                // A PlayerIOError from the connection goes straight to the caller, and no further
                // endpoints are tried.
                if (debugChannel != null)
                {
                    debugChannel(string.Format("Error: {0}, {1}:", error.ErrorCode, error.Message));
                }
                if (errorCallback != null)
                {
                    fireCallback<PlayerIOError>(errorCallback, error);
                }
            }, UseSecureConnections);
        }
        /// <summary>
        /// Replaces every entry whose address equals the given one with one entry per looked-up
        /// address, keeping that entry's port and the order of the other entries. If the lookup
        /// yields nothing, those entries are simply dropped, which can leave the list empty.
        /// </summary>
        private List<IPEndPoint> performDnsExpansion(List<IPEndPoint> input, IPAddress addressToExpandAndReplace)
        {
            if (debugChannel != null)
            {
                StringBuilder sb = new StringBuilder();
                sb.AppendLine("performDnsExpansion.input:");
                input.ForEach(delegate (IPEndPoint ep)
                {
                    sb.AppendLine("  " + ep.Address + " " + ep.AddressFamily + " " + ep.Port);
                });
                debugChannel(sb.ToString());
            }
            IPAddress[] array = dnsLookup(addressToExpandAndReplace.ToString());
            List<IPEndPoint> list = new List<IPEndPoint>();
            foreach (IPEndPoint current in input)
            {
                if (current.Address.Equals(addressToExpandAndReplace))
                {
                    IPAddress[] array2 = array;
                    for (int i = 0; i < array2.Length; i++)
                    {
                        IPAddress address = array2[i];
                        list.Add(new IPEndPoint(address, current.Port));
                    }
                }
                else
                {
                    list.Add(current);
                }
            }
            if (debugChannel != null)
            {
                StringBuilder sb2 = new StringBuilder();
                sb2.AppendLine("performDnsExpansion.output:");
                list.ForEach(delegate (IPEndPoint ep)
                {
                    sb2.AppendLine("  " + ep.Address + " " + ep.AddressFamily + " " + ep.Port);
                });
                debugChannel(sb2.ToString());
            }
            return list;
        }
        /// <summary>
        /// Returns cached addresses when present; otherwise it asks Dns.GetHostEntry and caches a
        /// non-null result. The lock covers only the cache reads and writes, not the lookup itself,
        /// so two threads may resolve the same name at once. It never returns null: a failed lookup
        /// gives an empty array and is not cached, so the next call tries again.
        /// </summary>
        private IPAddress[] dnsLookup(string address)
        {
            IPAddress[] array = null;
            bool flag;
            lock (dnsCache)
            {
                flag = dnsCache.TryGetValue(address, out array);
            }
            if (!flag || array == null)
            {
                IPHostEntry hostEntry = null;
                // A name that does not resolve gives no addresses.
                try { hostEntry = Dns.GetHostEntry(address); }
                catch (SocketException) { }
                if (hostEntry != null && hostEntry.AddressList != null)
                {
                    lock (dnsCache)
                    {
                        dnsCache[address] = (array = hostEntry.AddressList);
                    }
                }
            }
            if (debugChannel != null)
            {
                StringBuilder sb = new StringBuilder();
                sb.AppendLine("dnsLookup(" + address + "):");
                if (array != null)
                {
                    Array.ForEach(array, delegate (IPAddress ep)
                    {
                        sb.AppendLine("  " + ep + " " + ep.AddressFamily);
                    });
                }
                else
                {
                    sb.AppendLine("null");
                }
                debugChannel(sb.ToString());
            }
            return array ?? new IPAddress[0];
        }
        /// <summary>
        /// Callbacks are queued on CallbackExecuter rather than invoked directly.
        /// </summary>
        private void fireCallback<T>(Callback<T> callback, T value)
        {
            CallbackExecuter.Enqueue(new CallbackExecuter.CallbackItem<T> { Callback = callback, Value = value }, true);
        }
        /// <summary>
        /// Returns the endpoint list to connect to, turning a null list into an empty one. With a
        /// development server set, the list is replaced by that single endpoint. With a
        /// GameServerEndpointFilter, the endpoints are converted to ServerEndpoint, filtered, and
        /// written back into the same list.
        /// </summary>
        private List<ApiChannel.Dnet_Endpoint> filterEndpoints(List<ApiChannel.Dnet_Endpoint> endpoints)
        {
            if (endpoints == null)
            {
                endpoints = new List<ApiChannel.Dnet_Endpoint>();
            }
            if (DevelopmentServer != null)
            {
                endpoints.Clear();
                endpoints.Add(new ApiChannel.Dnet_Endpoint
                {
                    Address = DevelopmentServer.Address,
                    Port = DevelopmentServer.Port
                });
            }
            else
            {
                if (GameServerEndpointFilter != null)
                {
                    List<ServerEndpoint> list = new List<ServerEndpoint>(endpoints.Count);
                    foreach (ApiChannel.Dnet_Endpoint current in endpoints)
                    {
                        list.Add(new ServerEndpoint(current.Address, current.Port));
                    }
                    list = GameServerEndpointFilter(list);
                    endpoints.Clear();
                    foreach (ServerEndpoint current2 in list)
                    {
                        endpoints.Add(new ApiChannel.Dnet_Endpoint
                        {
                            Address = current2.Address,
                            Port = current2.Port
                        });
                    }
                }
                else
                {
                    // On a carrier data connection, endpoints with ports of 1024 or above move to
                    // the front in reverse order and the rest follow in their original order:
                    // [A:80, B:8184, C:443, D:9000] becomes [D:9000, B:8184, A:80, C:443]. Only
                    // this branch returns a new list; the others change the list passed in.
                    if (Application.internetReachability == NetworkReachability.ReachableViaCarrierDataNetwork)
                    {
                        List<ApiChannel.Dnet_Endpoint> list2 = new List<ApiChannel.Dnet_Endpoint>();
                        foreach (ApiChannel.Dnet_Endpoint current3 in endpoints)
                        {
                            if (current3.Port < 1024)
                            {
                                list2.Add(current3);
                            }
                            else
                            {
                                list2.Insert(0, current3);
                            }
                        }
                        return list2;
                    }
                }
            }
            return endpoints;
        }
    }
}
