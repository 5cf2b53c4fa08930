/*
 * Keeps a connectivity flag and fetches network time from a list of NTP servers over UDP. A
 * persistent singleton runs two coroutines: one resolves server hostnames through DNS into a
 * locked shared map of addresses, the other, once any lookup has succeeded, periodically starts a
 * connect test and reports connection changes on the main thread. query_network_date reuses the
 * same connect path but sends an NTP request; socket callbacks on other threads store the reply in
 * s_ntp_data, and a main-thread coroutine polls for it, parses it and raises on_date_set_event.
 * Failures step to the next address, then the next hostname, and stop() clears the shared busy
 * flag that lets the next attempt begin.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Net;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Threading;

/// <summary>
/// Almost all state is static; the instance exists to run coroutines and to hold the connection
/// event.
/// </summary>
public class NetworkStateManager : MonoBehaviour
{
	// consts + static readonlys
	protected const string MANAGER_OBJECT_NAME = "NetworkStateManager";
	/// <summary>
	/// Index 0 is the hostname first used for connections; both the DNS loop and hostname cycling
	/// walk this array with wrap.
	/// </summary>
	protected static readonly string[] NTP_SERVERS = { "2.pool.ntp.org",
														"pool.ntp.org",
														"0.pool.ntp.org",
														"1.pool.ntp.org",
														"3.pool.ntp.org" };
	protected const float DNS_QUERY_POLL_SECS = 600.0f; // 10 minutes
	protected const float DNS_QUERY_UNINITIALIZED_POLL_SECS = 10.0f; // We want to initialize, then space out future queries
	protected const float CONNECTION_TEST_POLL_SECS = 10.0f;
	protected const float CONNECTION_TEST_UNINITIALIZED_POLL_SECS = 1.0f; // We need to query DNS query first
	protected const float NTP_DATA_POLL_SECS = 0.5f;
	/// <summary>
	/// Milliseconds the receive may take before on_timeout ends the attempt.
	/// </summary>
	protected const int TIMEOUT = 3000;
	/// <summary>
	/// Both the request buffer and the expected reply length; replies shorter than this are read
	/// again until full.
	/// </summary>
	protected const int NTP_MESSAGE_SIZE = 48;
	protected const int SOCKET_BUFFER_SIZE = 1024;
	protected const int UDP_PORT_NUMBER = 123;
	/// <summary>
	/// Values swapped into NetworkObject.Flag from 0; whichever of receive or timeout claims it
	/// first decides the outcome.
	/// </summary>
	protected const int FLAG_RECEIVED = 1;
	protected const int FLAG_TIMEOUT = 2;
	/// <summary>
	/// Byte offset in the reply from which parse_ntp_data reads the eight-byte server timestamp.
	/// </summary>
	protected const byte SERVER_OFFSET = 40;

	/// <summary>
	/// Cached statically so the loops reuse one WaitForSeconds each instead of allocating every
	/// iteration.
	/// </summary>
	protected static readonly YieldInstruction DNS_QUERY_POLL_YIELD = new WaitForSeconds(DNS_QUERY_POLL_SECS);
	protected static readonly YieldInstruction DNS_QUERY_UNINITIALIZED_POLL_YIELD = new WaitForSeconds(DNS_QUERY_UNINITIALIZED_POLL_SECS);
	protected static readonly YieldInstruction CONNECTION_TEST_POLL_YIELD = new WaitForSeconds(CONNECTION_TEST_POLL_SECS);
	protected static readonly YieldInstruction CONNECTION_TEST_UNINITIALIZED_POLL_YIELD = new WaitForSeconds(CONNECTION_TEST_UNINITIALIZED_POLL_SECS);
	protected static readonly YieldInstruction NTP_DATA_POLL_YIELD = new WaitForSeconds(NTP_DATA_POLL_SECS);

	// statics
	protected static NetworkStateManager s_instance = null;
	/// <summary>
	/// Only one timer exists at a time; it is disposed before a new one is made and when an attempt
	/// stops.
	/// </summary>
	protected static System.Threading.Timer s_timer = null;
	/// <summary>
	/// Written by a socket callback thread and read by poll_data_coroutine; non-null means a full
	/// reply is waiting.
	/// </summary>
	protected static byte[] s_ntp_data = null;
	/// <summary>
	/// default(DateTime) means no date has been received yet, and no date is replayed.
	/// </summary>
	protected static DateTime s_network_date;
	protected static string s_current_ntp_hostname = string.Empty;
	protected static int s_current_ntp_hostname_index = 0;
	protected static int s_current_ip_address_index = 0;
	protected static int s_failures = 0;
	/// <summary>
	/// Busy flag shared by connect tests and date queries: set before connect_async, cleared by
	/// stop(), and its clearing also ends poll_data_coroutine.
	/// </summary>
	protected static bool s_connection_test_in_progress = false;
	/// <summary>
	/// Prevents overlapping lookups; on_dns_query_complete clears it on every path.
	/// </summary>
	protected static bool s_dns_query_in_progress = false;
	protected static bool s_currently_connected = false;
	protected static bool s_previously_connected = false;
	/// <summary>
	/// Until true, no connection test runs and DNS is retried every 10 s instead of every 10
	/// minutes.
	/// </summary>
	protected static bool s_ever_queried_dns_successfully = false;

	// public static events
	public static event System.Action<DateTime> on_date_set_event;
	public static event System.Action<bool> OnConnectedEvent
	{
		// Subscribing goes through Instance, so it creates the manager if needed; removing only
		// touches an existing one, so unsubscribing never creates an object.
		add { Instance.on_connected_event += value; }
		remove
		{
			if (s_instance != null)
				s_instance.on_connected_event -= value;
		}
	}
	// protected iVars
	protected event System.Action<bool> on_connected_event;
	/// <summary>
	/// DNS callbacks run on other threads, so every read or write of the map and its lists takes
	/// this lock.
	/// </summary>
	protected static object s_address_mapping_lock_object = new object();
	protected static Dictionary<string, List<IPAddress>> s_hostname_to_address_mapping = new Dictionary<string, List<IPAddress>>();

	// public static properties
	static NetworkStateManager Instance
	{
		get
		{
			// Lookup order is an existing scene object, then a new GameObject; either way it is
			// kept across scene loads.
			if (s_instance == null)
			{
				// find the instance in the scene if there is one
				s_instance = FindObjectOfType(typeof(NetworkStateManager)) as NetworkStateManager;
				if (s_instance == null)
				{
					// create a GameObject to attach the script to since one doesn't exist in the scene
					GameObject managerObject = new GameObject(MANAGER_OBJECT_NAME);
					s_instance = managerObject.AddComponent(typeof(NetworkStateManager)) as NetworkStateManager;
				}
				// make sure that our instance isn't destroyed b/w scene loads
				DontDestroyOnLoad(s_instance.gameObject);
			}
			return s_instance;
		}
	}
	public static bool isConnected
	{
		get { return s_currently_connected; }
	}

	#region monobehaviour methods

	void Start()
	{
		// A second copy removes only its component, leaving its GameObject and the shared static
		// state alone.
		if (s_instance != null && s_instance != this)
		{
			Destroy(this);
		}
		else
		{
			s_current_ntp_hostname = NTP_SERVERS[0];

			StartCoroutine(continuous_dns_query_coroutine());
			StartCoroutine(continuous_connection_test_coroutine());

			SessionManager.OnApplicationResumeEvent += application_resume_event_listener;
		}
	}

	#endregion

	#region connection test

	/// <summary>
	/// Raises the event only on a change; s_currently_connected is written by socket callbacks and
	/// compared here on the main thread.
	/// </summary>
	protected void check_connection_changed()
	{
		if (on_connected_event != null && s_previously_connected != s_currently_connected)
			on_connected_event(s_currently_connected);

		s_previously_connected = s_currently_connected;
	}

	protected IEnumerator continuous_dns_query_coroutine()
	{
		// Kept separate from s_current_ntp_hostname_index, so lookups cycle through all hostnames
		// whatever the connection path is using.
		int hostname_index = 0;

		while (true)
		{
			if (!s_dns_query_in_progress)
			{
				s_dns_query_in_progress = true;
				query_dns_for_ip_addresses(NTP_SERVERS[hostname_index]);

				// With five servers, index 4 wraps to 0.
				hostname_index = wrap(hostname_index + 1, 0, NTP_SERVERS.Length-1);
			}

			if (s_ever_queried_dns_successfully)
				yield return DNS_QUERY_POLL_YIELD;
			else
				yield return DNS_QUERY_UNINITIALIZED_POLL_YIELD;
		}
	}

	protected IEnumerator continuous_connection_test_coroutine()
	{

		while(true)
		{
			// Connection tests need resolved addresses, so they wait in 1 s steps until a lookup
			// has succeeded.
			if (!s_ever_queried_dns_successfully)
			{
				yield return CONNECTION_TEST_UNINITIALIZED_POLL_YIELD;
				continue;
			}

			if (!s_connection_test_in_progress)
			{
				// Each test starts with a fresh failure count, so retry can try every address of
				// the hostname.
				s_failures = 0;
				s_connection_test_in_progress = true;
				connect_async(true);
			}

			yield return CONNECTION_TEST_POLL_YIELD;

			// Checked after the wait, giving the asynchronous connect time to update
			// s_currently_connected.
			check_connection_changed();
		}
	}

	protected void application_resume_event_listener(bool should_start_new_session)
	{
		check_connection_changed();
	}

	#endregion

	#region api

	/// <summary>
	/// Ends an attempt: no timeout can fire afterwards, and the next test or query may start.
	/// </summary>
	public static void stop()
	{
		dispose_timer();
		s_connection_test_in_progress = false;
	}

	public static void query_network_date()
	{
		Debug.Log("NetworkStateManager: Querying date from NTP server...");

		// Offline or busy requests send no packet but still replay the last received date, if any.
		if (!isConnected || s_connection_test_in_progress)
		{
			Debug.Log(string.Format("NetworkStateManager: {0} ",(isConnected ? "Request already in progress!" : "Cannot contact server without network access.")));
			if (s_network_date != default(DateTime))
			{
				Debug.Log(string.Format("NetworkStateManager: Returning last received date of: {0} {1} ",s_network_date.ToLongDateString(), s_network_date.ToLongTimeString()));
				if (on_date_set_event != null)
					on_date_set_event(s_network_date);
			}
			return;
		}

		// Clearing the old reply first keeps poll_data_coroutine from parsing stale data.
		s_ntp_data = null;
		s_failures = 0;

		s_connection_test_in_progress = true;
		connect_async(false);

		// Polled from the main thread so the date event fires where Unity APIs can be used.
		Instance.StartCoroutine(poll_data_coroutine());
	}

	#endregion

	#region dns query to get server ip addresses

	/// <summary>
	/// The empty list is created under the lock before the lookup, so the completion callback and
	/// connect_async find an entry even before results arrive.
	/// </summary>
	protected static void query_dns_for_ip_addresses(string hostname)
	{
		lock (s_address_mapping_lock_object)
		{
			if (!s_hostname_to_address_mapping.ContainsKey(hostname))
				s_hostname_to_address_mapping[hostname] = new List<IPAddress>();
		}

		try
		{
			// The original hostname travels as the async state and is the map key; only the
			// resolved name comes from HostMap.get_host.
			Dns.BeginGetHostAddresses(HostMap.get_host(hostname), on_dns_query_complete, hostname);
		}
		catch (Exception e)
		{
			Debug.Log("NetworkStateManager: query_dns_for_ip_addresses: Exception encountered: " + e);
		}
	}

	protected static void on_dns_query_complete(IAsyncResult async_result)
	{
		string hostname = async_result.AsyncState as string;

		try
		{
			IPAddress[] addresses;

			lock (s_address_mapping_lock_object)
			{
				// Shouldn't be able to get here
				List<IPAddress> current_list;
				if (!s_hostname_to_address_mapping.TryGetValue(hostname, out current_list))
				{
					Debug.LogError(string.Format("NetworkStateManager: on_dns_query_complete: Dictionary doesn't contain an entry for '{0}', this shouldn't be possible!", hostname));
					s_dns_query_in_progress = false;
					return;
				}

				// Called inside the lock; if it throws, the catch below logs and the busy flag is
				// still cleared at the end.
				addresses = Dns.EndGetHostAddresses(async_result);

				// An empty result keeps the previously stored addresses.
				if (addresses.Length == 0)
				{
					Debug.Log(string.Format("NetworkStateManager: on_dns_query_complete: Hostname: {0}, 0 IP addresses returned", hostname));
					s_dns_query_in_progress = false;
					return;
				}

				// clear current list and copy new addresses over
				current_list.Clear();
				current_list.AddRange(addresses);

				// sort the list with ipv6 first
				current_list.Sort((x, y) =>
				{
					if (x.AddressFamily == y.AddressFamily) return 0;
					else if (x.AddressFamily == AddressFamily.InterNetworkV6) return -1;
					else return 1;
				});
			}

			// Flag that we have at least one successful call
			s_ever_queried_dns_successfully = true;
		}
		catch (Exception e)
		{
			Debug.Log("NetworkStateManager: on_dns_query_complete: Exception encountered: " + e);
		}

		s_dns_query_in_progress = false;
	}

	#endregion

	#region make connection and recv data from server

	/// <summary>
	/// Uses the address at s_current_ip_address_index of the current hostname; the address is
	/// copied out so the lock is not held during socket calls.
	/// </summary>
	protected static void connect_async(bool is_connect_test = false)
	{
		IPAddress address = null; // cache locally so we don't lock during connect call or try/catch

		// lock since we might be in the middle of a connect, only need to do this briefly
		lock (s_address_mapping_lock_object)
		{
			// If nothing currently exists in the hostname to addr dictionary, move on to the next hostname
			List<IPAddress> current_list;
			// No entry means no lookup has begun for this hostname yet, so the next hostname is
			// used next time.
			if (!s_hostname_to_address_mapping.TryGetValue(s_current_ntp_hostname, out current_list))
			{
				cycle_to_next_ntp_hostname();
				s_connection_test_in_progress = false;
				return;
			}

			// Shouldn't ever get here but catching just in case as a fail safe
			if (current_list == null || current_list.Count == 0 || current_list.is_index_valid(s_current_ip_address_index) == false)
			{
				// An empty list or stale index is handled like a missing entry: next hostname, and
				// the busy flag is freed.
				cycle_to_next_ntp_hostname();
				s_connection_test_in_progress = false;
				return;
			}

			address = current_list[s_current_ip_address_index];
		}

		NetworkObject network_object = null;
		try
		{
			network_object = new NetworkObject();
			network_object.IsConnectTest = is_connect_test;
			network_object.Data = new byte[NTP_MESSAGE_SIZE];

			// on_failure is called without an object here, so it only counts the failure before
			// retry picks another address.
			if (address.AddressFamily != AddressFamily.InterNetworkV6 &&
				address.AddressFamily != AddressFamily.InterNetwork)
			{
				Debug.LogError(string.Format("NetworkStateManager: IP address is neither IPv6 nor IPv4 - this shouldn't be possible! Hostname {0}, Address: {1}, AddressFamily: {2}", s_current_ntp_hostname, address, address.AddressFamily));
				on_failure();
				retry();
				return;
			}

			network_object.Socket = new Socket(address.AddressFamily, SocketType.Dgram, ProtocolType.Udp);
			network_object.Socket.SendBufferSize = SOCKET_BUFFER_SIZE;
			// The port comes from HostMap.get_port, given the hostname and UDP_PORT_NUMBER.
			network_object.Socket.BeginConnect(address, HostMap.get_port(s_current_ntp_hostname, UDP_PORT_NUMBER), on_connect_complete, network_object);
		}
		catch (Exception e)
		{
			on_socket_exception(e, network_object);
			return;
		}
	}

	protected static void on_connect_complete(IAsyncResult async_result)
	{
		try
		{
			NetworkObject network_object = async_result.AsyncState as NetworkObject;
			network_object.Socket.ReceiveBufferSize = SOCKET_BUFFER_SIZE;
			network_object.Socket.EndConnect(async_result);
			// A connect test's only result is this flag; network errors reach on_socket_exception
			// instead.
			s_currently_connected = network_object.Socket.Connected;

			if (network_object.IsConnectTest)
			{
				// if this was only a connect test then we're done
				close_socket(network_object);
				// A test needs no data, so the socket closes and the busy flag clears at once.
				stop();
			}
			else
			{
				byte[] send_data = new byte[NTP_MESSAGE_SIZE];
				send_data[0] = 0x1B; // NTP version is 3, Client mode is 3

				network_object.Socket.BeginSend(send_data, 0, NTP_MESSAGE_SIZE,
					SocketFlags.None, on_send_complete, network_object);
			}
		}
		catch (Exception e)
		{
			on_socket_exception(e, async_result.AsyncState as NetworkObject);
			return;
		}
	}

	protected static void on_send_complete(IAsyncResult async_result)
	{
		try
		{
			NetworkObject network_object = async_result.AsyncState as NetworkObject;
			// Receives up to a full reply into the object's own Data buffer.
			async_result = network_object.Socket.BeginReceive(network_object.Data, 0, NTP_MESSAGE_SIZE,
				SocketFlags.None, on_receive_complete, network_object);

			// set a timer if the request doesn't complete within the expected time
			if (!async_result.IsCompleted)
			{
				dispose_timer();
				// One-shot timer (infinite period) firing after TIMEOUT ms unless stop() disposes
				// it first.
				s_timer = new System.Threading.Timer(on_timeout, network_object, TIMEOUT, Timeout.Infinite);
			}
		}
		catch (Exception e)
		{
			on_socket_exception(e, async_result.AsyncState as NetworkObject);
			return;
		}
	}

	protected static void on_receive_complete(IAsyncResult async_result)
	{
		try
		{
			NetworkObject network_object = async_result.AsyncState as NetworkObject;

			// Claims the object for the receive; if the timeout already claimed it, this reply is
			// dropped.
			if (Interlocked.CompareExchange(ref network_object.Flag, FLAG_RECEIVED, 0) != 0)
				return;

			network_object.BytesRead += network_object.Socket.EndReceive(async_result);

			// A short read continues filling Data at the offset where it stopped, with Flag free
			// again for the next reply or the timeout.
			if (network_object.BytesRead < NTP_MESSAGE_SIZE)
			{
				network_object.Flag = 0;
				network_object.Socket.BeginReceive(network_object.Data, network_object.BytesRead,
					NTP_MESSAGE_SIZE - network_object.BytesRead, SocketFlags.None, on_receive_complete,
					network_object);
			}
			else
			{
				// the request was a success so save data and close socket
				s_ntp_data = network_object.Data;
				// A full reply ends the attempt; stop() disposes the timer so it cannot claim the
				// object.
				network_object.Socket.Shutdown(SocketShutdown.Both);
				network_object.Socket.Close();
				stop();
			}
		}
		catch (Exception e)
		{
			on_socket_exception(e, async_result.AsyncState as NetworkObject);
			return;
		}
	}

	#endregion

	#region error handling - socket exceptions / retry failures / timeouts

	protected static void on_socket_exception(Exception e, NetworkObject network_object = null)
	{
		on_failure(network_object);

		// this error code tells us our device has no network access - no need to keep retrying
		if (e is SocketException && (((SocketException)e).SocketErrorCode == SocketError.NetworkUnreachable))
		{
			// An unreachable network marks the device offline and gives up without trying more
			// addresses.
			Debug.Log("NetworkStateManager: Network is unreachable");
			s_currently_connected = false;
			stop();
		}
		else
		{
			Debug.Log("NetworkStateManager: on_socket_exception: " + e);
			retry();
		}
	}

	/// <summary>
	/// Example with two addresses: after the first failure s_failures is 1, below 2, so index 0
	/// becomes 1 and a new connect starts; after the second, 2 is not below 2, so the next hostname
	/// is chosen and the attempt stops.
	/// </summary>
	protected static void retry()
	{
		int cur_list_size = 0;

		// lock during read, connect_async will grab appropriate address when available and connect
		lock (s_address_mapping_lock_object)
		{
			List<IPAddress> current_list;
			if (s_hostname_to_address_mapping.TryGetValue(s_current_ntp_hostname, out current_list))
			{
				cur_list_size = current_list.Count;
			}
		}

		// try connecting w/ the next IPAddress (i.e., IPv4 vs IPv6), if possible
		if (s_failures < cur_list_size)
		{
			s_current_ip_address_index = wrap(s_current_ip_address_index + 1, 0, cur_list_size - 1);
			connect_async();
		}
		else
		{
			cycle_to_next_ntp_hostname();
			stop();
		}
	}

	protected static void cycle_to_next_ntp_hostname()
	{
		// Moving hostnames restarts at its first address with no failures counted.
		s_current_ntp_hostname_index = wrap(s_current_ntp_hostname_index + 1, 0, NTP_SERVERS.Length - 1);
		s_current_ntp_hostname = NTP_SERVERS[s_current_ntp_hostname_index];

		s_current_ip_address_index = 0;
		s_failures = 0;
	}

	/// <summary>
	/// Runs on a timer thread; it only acts if the receive has not already claimed the object.
	/// </summary>
	protected static void on_timeout(object obj)
	{
		NetworkObject network_object = obj as NetworkObject;
		if (Interlocked.CompareExchange(ref network_object.Flag, FLAG_TIMEOUT, 0) != 0)
			return;

		// Disposes the timer here as well, should it fire without stop() having run.
		dispose_timer(); // just in case the timer fired because of an error condition

		on_failure(network_object);
		stop();
	}

	protected static void on_failure(NetworkObject network_object = null)
	{
		// Counts even when there is no socket to close, as with an unexpected address family.
		s_failures++;
		close_socket(network_object);
	}

	protected static void close_socket(NetworkObject network_object)
	{
		// Close errors are only logged, so failure handling carries on.
		if (network_object == null || network_object.Socket == null)
			return;

		try
		{
			if (network_object.Socket.Connected)
				network_object.Socket.Shutdown(SocketShutdown.Both);

			network_object.Socket.Close();
		}
		catch (Exception e)
		{
			Debug.Log("NetworkStateManager: close_socket: " + e);
		}
	}

	protected static void dispose_timer()
	{
		if (s_timer != null)
		{
			s_timer.Dispose();
			s_timer = null;
		}
	}

	#endregion

	#region ntp server data

	/// <summary>
	/// Runs on the main thread, so the event fires where Unity APIs can be used. It waits until a
	/// reply arrives or the attempt ends without one; then, as when offline, only a date already
	/// received is sent again.
	/// </summary>
	protected static IEnumerator poll_data_coroutine()
	{
		// Ends when a reply is stored or when stop() clears the busy flag after a failure or
		// timeout.
		while (s_ntp_data == null && s_connection_test_in_progress)
			yield return NTP_DATA_POLL_YIELD;

		if (s_ntp_data != null)
			parse_ntp_data();

		if (on_date_set_event != null && s_network_date != default(DateTime))
			on_date_set_event(s_network_date);
	}

	protected static void parse_ntp_data()
	{
		bool is_empty = true;
		// An all-zero reply is treated as no data and leaves the previous date unchanged.
		for (int i = 0; i < NTP_MESSAGE_SIZE; i++)
		{
			if (s_ntp_data[i] != 0)
			{
				is_empty = false;
				break;
			}
		}

		if (is_empty)
		{
			Debug.Log("NetworkStateManager: s_ntp_data is empty!");
			return;
		}

		// The integer part is whole seconds, read big-endian from four bytes at SERVER_OFFSET.
		ulong intPart  = (ulong)s_ntp_data[SERVER_OFFSET] << 24 |
						 (ulong)s_ntp_data[SERVER_OFFSET + 1] << 16 |
						 (ulong)s_ntp_data[SERVER_OFFSET + 2] << 8 |
						 (ulong)s_ntp_data[SERVER_OFFSET + 3] << 0;

		ulong fractPart =(ulong)s_ntp_data[SERVER_OFFSET + 4] << 24 |
						 (ulong)s_ntp_data[SERVER_OFFSET + 5] << 16 |
						 (ulong)s_ntp_data[SERVER_OFFSET + 6] << 8 |
						 (ulong)s_ntp_data[SERVER_OFFSET + 7] << 0;

		// The fraction is scaled by 1000/2^32; for example 0x80000000 adds 500 ms, and 10 seconds
		// with that fraction give 10500 ms.
		ulong milliseconds = (intPart * 1000) + (fractPart * 1000 / 0x100000000L);

		// The count is added to a UTC base of 1 January 1900.
		s_network_date = new DateTime(1900, 1, 1, 0, 0, 0, DateTimeKind.Utc);
		s_network_date = s_network_date.AddMilliseconds((long)milliseconds);

		// Clearing the reply keeps a later poll from parsing it a second time.
		s_ntp_data = null;

		Debug.Log("NetworkStateManager: Server date is " + s_network_date.ToLongDateString() + " " + s_network_date.ToLongTimeString());
	}

	#endregion

	#region utility functions

	/// <summary>
	/// Maps any integer into min..max inclusive: wrap(5, 0, 4) gives 0, and wrap(-1, 0, 4) first
	/// adds 5 to get 4, then returns 4.
	/// </summary>
	static int wrap(int value, int min, int max)
	{
		int range = (max - min) + 1;

		if (value < min)
			value += range * ((min - value) / range + 1);

		return min + (value - min) % range;
	}

	#endregion

	#region classes

	/// <summary>
	/// State for one attempt, passed as the async state through connect, send, receive and timeout
	/// callbacks.
	/// </summary>
	public class NetworkObject
	{
		public Socket Socket;
		public byte[] Data;
		/// <summary>
		/// 0 until the receive or the timeout claims it with FLAG_RECEIVED or FLAG_TIMEOUT.
		/// </summary>
		public int Flag;
		/// <summary>
		/// Bytes received so far; also the offset at which a short read continues.
		/// </summary>
		public int BytesRead;
		public bool IsConnectTest;
	}

	#endregion

}
