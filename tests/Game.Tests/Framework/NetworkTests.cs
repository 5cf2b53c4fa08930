/*
 * Checks end to end that the network monitor and NetworkTime reach an NTP server only through
 * PRITEZA_HOST_MAP. It also checks how NetworkTime handles a date that moves back, a reply split
 * over two datagrams, and a server that stops answering.
 */
using System;
using UnityEngine;
using Xunit;

namespace Game.Tests.Framework
{
	public class NetworkTests
	{
		[Fact]
		public void monitor_connects_through_the_loopback_map_and_network_date_comes_from_ntp()
		{
			EngineDriver.reset();
			Environment.SetEnvironmentVariable("PRITEZA_HOST_MAP", TestRun.HOST_MAP);
			var date = new DateTime(2030, 5, 6, 7, 8, 9, DateTimeKind.Utc);
			using (var ntp = new NtpResponder(date))
			{
				bool? connected = null;
				NetworkStateManager.OnConnectedEvent += is_connected => connected = is_connected;
				// With the map still pointing at the over-long name, three seconds of frames must
				// leave the monitor offline.
				Loopback.run_until(() => false, 3f);
				Assert.False(NetworkStateManager.isConnected);

				Environment.SetEnvironmentVariable("PRITEZA_HOST_MAP", "pool.ntp.org=127.0.0.1:" + ntp.Port);
				NetworkTime.initialize();
				Assert.True(Loopback.run_until(() => NetworkTime.IsLoginDateSet, 40f));
				Assert.True(connected);
				Assert.Equal(date, NetworkTime.LastConfirmedDate);

				bool refused = false;
				NetworkTime.on_date_query_fail_event += () => refused = true;
				// A date an hour before the last confirmed one is expected to be refused and to
				// clear the login date.
				ntp.Date = date.AddHours(-1);
				NetworkTime.update_network_date();
				Assert.True(Loopback.run_until(() => refused, 10f));
				Assert.False(NetworkTime.IsLoginDateSet);

				ntp.Split = 40;
				ntp.Date = date.AddHours(1);
				NetworkTime.update_network_date();
				Assert.True(Loopback.run_until(() => NetworkTime.IsLoginDateSet, 10f));
				Assert.Equal(date.AddHours(1), NetworkTime.LastConfirmedDate);

				refused = false;
				ntp.Dispose();
				NetworkTime.update_network_date();
				Assert.True(Loopback.run_until(() => refused, 10f));
			}
			// Restores the run-wide map for later tests.
			Environment.SetEnvironmentVariable("PRITEZA_HOST_MAP", TestRun.HOST_MAP);
		}
	}
}
