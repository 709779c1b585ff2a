using System;
using System.Diagnostics;
using System.IO;
using Xunit;

/// <summary>
/// Runs a stand-in from the test output folder until disposed; it says "ready" once it serves.
/// </summary>
public sealed class StubProcess : IDisposable
{
	private Process m_process;

	public StubProcess(string name, string args)
	{
		string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, name);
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
