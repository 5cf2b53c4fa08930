/*
 * Loopback doubles for the framework tests: a UDP responder that answers NTP queries and an HTTP
 * server for a folder, each bound to a free loopback port and served from a background thread
 * until disposed. run_until drives engine frames while those threads answer, and set_static writes
 * a static field or property by reflection so tests can put statics into a known state.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using UnityEngine;

namespace Game.Tests.Framework
{
	/// <summary>Test servers on 127.0.0.1 and frame helpers for the framework tests.</summary>
	static class Loopback
	{
		/// <summary>Runs frames, letting socket and HTTP threads work between them.</summary>
		public static bool run_until(Func<bool> done, float seconds)
		{
			// Each pass advances one engine frame, so seconds bounds engine time rather than wall
			// time; done is checked before every step and once more after the last.
			for (float t = 0f; t < seconds; t += EngineDriver.FrameSeconds)
			{
				if (done())
					return true;
				EngineDriver.step();
				// The short sleep lets the socket and HTTP threads run between frames.
				Thread.Sleep(1);
			}
			return done();
		}

		public static void set_static(Type type, string name, object value)
		{
			const BindingFlags flags = BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public;
			FieldInfo field = type.GetField(name, flags);
			if (field != null)
				field.SetValue(null, value);
			else
				type.GetProperty(name, flags).SetValue(null, value);
		}
	}

	/// <summary>Answers NTP requests on 127.0.0.1 with the transmit time in Date.</summary>
	sealed class NtpResponder : IDisposable
	{
		readonly UdpClient m_client = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
		public DateTime Date;
		/// <summary>The reply is sent as two datagrams split at this byte; 48 sends it whole.</summary>
		public int Split = 48;
		public int Port { get { return ((IPEndPoint)m_client.Client.LocalEndPoint).Port; } }

		public NtpResponder(DateTime date)
		{
			Date = date;
			new Thread(serve) { IsBackground = true }.Start();
		}

		void serve()
		{
			try
			{
				while (true)
				{
					IPEndPoint from = null;
					m_client.Receive(ref from);
					byte[] reply = new byte[48];
					// Seconds since the NTP epoch of 1900 go into bytes 40 to 43, most significant
					// first, and the other bytes stay zero. Date is read on each request, so a
					// test can change it between queries.
					ulong seconds = (ulong)(Date - new DateTime(1900, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds;
					for (int i = 0; i < 4; i++)
						reply[40 + i] = (byte)(seconds >> (24 - 8 * i));
					// With Split 40, bytes 0 to 39 go first and the whole timestamp arrives alone
					// in the second datagram.
					m_client.Send(reply, Split, from);
					if (Split < reply.Length)
						m_client.Send(reply[Split..], reply.Length - Split, from);
				}
			}
			catch (Exception)
			{
			}
		}

		public void Dispose()
		{
			// Closing makes the blocked Receive throw, and the empty catch in serve then ends the
			// thread.
			m_client.Close();
		}
	}

	/// <summary>Serves the files of a folder over HTTP on 127.0.0.1.</summary>
	sealed class FolderServer : IDisposable
	{
		readonly HttpListener m_listener = new HttpListener();
		readonly string m_folder;
		public int Port { get; private set; }

		public FolderServer(string folder)
		{
			m_folder = folder;
			// A TcpListener on port 0 is started and stopped only to learn a free port for the
			// HTTP prefix.
			var probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			Port = ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();
			m_listener.Prefixes.Add("http://127.0.0.1:" + Port + "/");
			m_listener.Start();
			new Thread(serve) { IsBackground = true }.Start();
		}

		void serve()
		{
			try
			{
				while (true)
				{
					HttpListenerContext context = m_listener.GetContext();
					string path = Path.Combine(m_folder, context.Request.Url.AbsolutePath.TrimStart('/'));
					context.Response.StatusCode = File.Exists(path) ? 200 : 404;
					if (File.Exists(path))
						context.Response.OutputStream.Write(File.ReadAllBytes(path));
					context.Response.Close();
				}
			}
			catch (Exception)
			{
			}
		}

		public void Dispose()
		{
			m_listener.Close();
		}
	}
}
