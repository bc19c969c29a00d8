using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;

// Starts the built host program with its own save folder, types the lines and returns what it printed.
public static class HostRun
{
	public static string NewSave()
	{
		string dir = Path.Combine(Path.GetTempPath(), "orb-test-" + Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(dir);
		return dir;
	}

	public static string Run(string lines, string save = null, string args = "")
	{
		var info = new ProcessStartInfo("dotnet", "\"" + Path.Combine(AppContext.BaseDirectory, "Host.dll") + "\" " + args)
		{
			RedirectStandardInput = true,
			RedirectStandardOutput = true,
			RedirectStandardError = true,
			UseShellExecute = false,
			WorkingDirectory = AppContext.BaseDirectory,
		};
		info.Environment["PERSISTENT_DATA_PATH"] = save ?? NewSave();
		using (var process = Process.Start(info))
		{
			var output = process.StandardOutput.ReadToEndAsync();
			var error = process.StandardError.ReadToEndAsync();
			process.StandardInput.Write(lines.Replace("; ", "\n") + "\nquit\n");
			process.StandardInput.Close();
			if (!process.WaitForExit(120000))
			{
				process.Kill(true);
				throw new TimeoutException("host did not end: " + lines);
			}
			return output.Result + error.Result;
		}
	}
}

// Starts a scene inside the test process as a new run of the game: its own save folder, and no manager kept from an earlier start.
public static class InProcess
{
	public static string Start(string scene = "Empty", string save = null)
	{
		save = save ?? HostRun.NewSave();
		foreach (Type t in typeof(GameManager).Assembly.GetTypes())
		{
			FieldInfo f = t.GetField("createdInstance", BindingFlags.Public | BindingFlags.Static | BindingFlags.DeclaredOnly);
			if (f != null)
			{
				f.SetValue(null, false);
			}
		}
		typeof(Scenes).GetField("_managersMade", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
		Environment.SetEnvironmentVariable("PERSISTENT_DATA_PATH", save);
		Scenes.Register();
		UnityEngine.Engine.RegisterScene("Empty", () => { });
		UnityEngine.Engine.Start(scene, false);
		return save;
	}
}
