using System;
using System.Diagnostics;
using System.IO;
using Xunit;

/// <summary>
/// Runs the devices' stand-in from the test output folder until disposed.
/// </summary>
public sealed class DeviceStubProcess : IDisposable
{
	private Process m_process;

	public DeviceStubProcess(string args)
	{
		string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "DeviceStub.exe");
		ProcessStartInfo info = new ProcessStartInfo("mono", exe + " " + args);
		info.UseShellExecute = false;
		info.RedirectStandardOutput = true;
		m_process = Process.Start(info);
		Assert.Equal("ready", m_process.StandardOutput.ReadLine());
	}

	public void Dispose()
	{
		m_process.Kill();
		m_process.WaitForExit();
	}
}
