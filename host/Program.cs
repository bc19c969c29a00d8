/*
 * Runs a console session: the first argument without a leading "--" names the scene to start, the
 * menu by default, and "--edit" is passed to the engine. Each input line is split on whitespace
 * and dispatched by its first word. Blank lines and lines starting with '#' are skipped, and
 * "quit" or end of input ends the loop. An exception is printed with its line, and the lines after
 * it still run.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Threading;
using UnityEngine;

// The console host: builds the first scene, then runs the typed lines of the device and the inspector.
public static class Program
{
	public static int Main(string[] args)
	{
		// Makes float.Parse and all number formatting on this thread culture-independent, so "0.5"
		// always reads as a half.
		Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
		string scene = args.FirstOrDefault(a => !a.StartsWith("--")) ?? "_Menu";
		Scenes.Register();
		Engine.Start(scene, args.Contains("--edit"));
		string line;
		while ((line = Console.ReadLine()) != null)
		{
			string[] w = line.Trim().Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
			if (w.Length == 0 || w[0].StartsWith("#"))
			{
				continue;
			}
			if (w[0] == "quit")
			{
				break;
			}
			try
			{
				Run(w, line.Trim());
			}
			catch (Exception e)
			{
				Console.WriteLine("host: " + line.Trim() + ": " + e.Message);
			}
		}
		Engine.Quit();
		return 0;
	}

	static void Run(string[] w, string line)
	{
		switch (w[0])
		{
			case "wait": Engine.Run(float.Parse(w[1])); break;
			case "touch": Engine.TouchDown(float.Parse(w[1]), float.Parse(w[2])); break;
			case "move": Engine.TouchMove(float.Parse(w[1]), float.Parse(w[2])); break;
			case "release": Engine.TouchUp(); break;
			case "key": Engine.PressKey((KeyCode)Enum.Parse(typeof(KeyCode), w[1], true)); break;
			case "axis": Engine.SetAxis(w[1], float.Parse(w[2])); break;
			case "screen": Engine.SetScreen(int.Parse(w[1]), int.Parse(w[2])); break;
			case "pause": Engine.Pause(bool.Parse(w[1])); break;
			case "focus": Engine.Focus(bool.Parse(w[1])); break;
			// Words after the method name are joined back with single spaces into one argument;
			// with none, the method is called without an argument.
			case "call": Inspector.Call(Inspector.Find(w[1]), w[2], w.Length > 3 ? string.Join(" ", w.Skip(3)) : null); break;
			case "set": Inspector.Set(Inspector.Find(w[1]), w[2], string.Join(" ", w.Skip(3))); break;
			case "show":
				if (w.Length == 1)
				{
					Inspector.ShowTexts();
				}
				else if (w.Length == 2)
				{
					Inspector.ShowAll(w[1]);
				}
				else
				{
					Inspector.ShowField(Inspector.Find(w[1]), w[2]);
				}
				break;
			default: Console.WriteLine("host: unknown line: " + line); break;
		}
	}
}
