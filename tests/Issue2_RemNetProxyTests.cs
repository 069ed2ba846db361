/*
 * Runs the RemNetProxy program under Mono and checks both of its paths. Without a RAS error,
 * RemNet's log must gain a line with the dial arguments. With one, the running app exits and is
 * started again with -autologin.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace ZenroLin.Mobile.Tests
{
	public class Issue2_RemNetProxyTests : IDisposable
	{
		private const string RemNetLog = "/Windows/RemNet.log";

		public Issue2_RemNetProxyTests()
		{
			Issue2Programs.CleanUp();
		}

		public void Dispose()
		{
			Issue2Programs.CleanUp();
		}

		[Fact]
		public void WithoutRasError_StartsRemNetWithTheArguments()
		{
			// Counting the existing lines first means the wait below reacts only to a line this
			// run adds, since the log outlives each test.
			var before = File.Exists(RemNetLog) ? File.ReadAllLines(RemNetLog).Length : 0;

			Issue2Programs.Mono("ZenroLin.Mobile.RemNetProxy.exe", "-dial \"Work Net\"", "/tmp");

			Issue2Programs.WaitFor(() => File.Exists(RemNetLog) && File.ReadAllLines(RemNetLog).Length > before);
			Assert.Equal("started: -dial Work Net", File.ReadAllLines(RemNetLog).Last());
		}

		[Fact]
		public void WithRasErrorInAnyCase_RestartsTheAppThroughConfig()
		{
			var running = Issue2Programs.StartApp();

			Issue2Programs.Mono("ZenroLin.Mobile.RemNetProxy.exe", "-RasError 633", "/tmp");

			Assert.True(running.WaitForExit(20000));
			Issue2Programs.WaitFor(() => Issue2Programs.AppStarts().Length == 2);
			Assert.Equal("started: -autologin", Issue2Programs.AppStarts().Last());
		}
	}
}
