// Stand-in for the Unity engine: Application, Time, Debug, Screen, Cursor, coroutine yields and the script attributes.
using System;
using System.Globalization;
using System.IO;

namespace UnityEngine
{
	public enum RuntimePlatform
	{
		OSXEditor = 0,
		OSXPlayer = 1,
		WindowsPlayer = 2,
		WindowsEditor = 7,
		IPhonePlayer = 8,
		Android = 11,
		LinuxPlayer = 13
	}

	public enum SystemLanguage
	{
		Afrikaans, Arabic, Basque, Belarusian, Bulgarian, Catalan, Chinese, Czech, Danish, Dutch, English, Estonian, Faroese,
		Finnish, French, German, Greek, Hebrew, Hugarian, Icelandic, Indonesian, Italian, Japanese, Korean, Latvian, Lithuanian,
		Norwegian, Polish, Portuguese, Romanian, Russian, SerboCroatian, Slovak, Slovenian, Spanish, Swedish, Thai, Turkish,
		Ukrainian, Vietnamese, ChineseSimplified, ChineseTraditional, Unknown
	}

	public enum LogType
	{
		Error,
		Assert,
		Warning,
		Log,
		Exception
	}

	public static class Application
	{
		public delegate void LogCallback(string condition, string stackTrace, LogType type);

		public static event LogCallback logMessageReceived;

		public static string loadedLevelName { get; internal set; }

		public static bool isPlaying
		{
			get { return !Engine.editMode; }
		}

		public static bool isEditor
		{
			get { return false; }
		}

		public static RuntimePlatform platform
		{
			// Always reports Android whatever the host runs on, where Unity reports the platform
			// of the running player.
			get { return RuntimePlatform.Android; }
		}

		public static SystemLanguage systemLanguage
		{
			get
			{
				CultureInfo c = CultureInfo.CurrentUICulture;
				while (!c.IsNeutralCulture && !c.Equals(CultureInfo.InvariantCulture))
				{
					c = c.Parent;
				}
				SystemLanguage language;
				return Enum.TryParse(c.EnglishName, out language) ? language : SystemLanguage.Unknown;
			}
		}

		public static string persistentDataPath
		{
			get
			{
				string path = Environment.GetEnvironmentVariable("PERSISTENT_DATA_PATH");
				return string.IsNullOrEmpty(path) ? Path.Combine(Directory.GetCurrentDirectory(), "save") : path;
			}
		}

		public static string dataPath
		{
			// Here dataPath is an Assets folder inside persistentDataPath; in Unity the two are
			// separate locations.
			get { return Path.Combine(persistentDataPath, "Assets"); }
		}

		public static void OpenURL(string url)
		{
			// Only prints the address; Unity hands it to the system to open.
			Console.WriteLine("OpenURL: " + url);
		}

		public static void LoadLevel(string name)
		{
			Engine.LoadLevel(name);
		}

		public static AsyncOperation LoadLevelAdditiveAsync(string levelName)
		{
			return Engine.LoadAdditive(levelName);
		}

		internal static void Log(string condition, string stackTrace, LogType type)
		{
			string line = (type == LogType.Log ? "" : type + ": ") + condition;
			Console.WriteLine(line.Replace("\r", "").Replace("\n", " "));
			if (logMessageReceived != null)
			{
				logMessageReceived(condition, stackTrace, type);
			}
		}
	}

	public static class Debug
	{
		public static void Log(object message)
		{
			Application.Log(message == null ? "Null" : message.ToString(), "", LogType.Log);
		}

		public static void LogWarning(object message)
		{
			Application.Log("" + message, "", LogType.Warning);
		}

		public static void LogError(object message)
		{
			Application.Log("" + message, "", LogType.Error);
		}

		public static void LogException(Exception exception)
		{
			Application.Log(exception.GetType().Name + ": " + exception.Message, exception.StackTrace ?? "", LogType.Exception);
		}
	}

	public static class Time
	{
		public static float time { get; private set; }
		public static float deltaTime { get; internal set; }
		/// <summary>
		/// Frames here are a fixed 1/60 second, scaled by timeScale for deltaTime, rather than
		/// measured from the clock as in Unity.
		/// </summary>
		public static float unscaledDeltaTime { get { return 1f / 60f; } }
		public static int frameCount { get; private set; }
		public static float timeScale = 1f;

		internal static void Reset()
		{
			time = deltaTime = 0f;
			frameCount = 0;
			timeScale = 1f;
		}

		internal static void BeginFrame()
		{
			frameCount++;
			deltaTime = timeScale / 60f;
			time += deltaTime;
		}
	}

	// The host's device: a 1080 x 1920 portrait screen unless the host sets another size, which holds from the next frame.
	public static class Screen
	{
		internal static int nextWidth = 1080, nextHeight = 1920;

		public static int width { get; private set; } = 1080;
		public static int height { get; private set; } = 1920;

		internal static void BeginFrame()
		{
			width = nextWidth;
			height = nextHeight;
		}
	}

	public static class Cursor
	{
		static bool shown = true;

		public static bool visible
		{
			get { return shown; }
			set
			{
				if (shown != value)
				{
					Debug.Log("Cursor: " + (value ? "shown" : "hidden"));
				}
				shown = value;
			}
		}
	}

	public class YieldInstruction
	{
	}

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal float seconds;

		public WaitForSeconds(float seconds)
		{
			this.seconds = seconds;
		}
	}

	public sealed class WaitForEndOfFrame : YieldInstruction
	{
	}

	public sealed class Coroutine : YieldInstruction
	{
		internal MonoBehaviour owner;
		internal System.Collections.IEnumerator routine;
		internal string name;
		internal object wait;
		internal float resumeAt;
		internal int frame;
		internal bool done;
	}

	public class AsyncOperation : YieldInstruction
	{
		public bool isDone { get; internal set; }

		public float progress
		{
			// Progress jumps from 0 to 1 here, while Unity reports fractions while a load runs.
			get { return isDone ? 1f : 0f; }
		}
	}

	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public sealed class RequireComponent : Attribute
	{
		public Type m_Type0, m_Type1, m_Type2;

		public RequireComponent(Type requiredComponent, Type requiredComponent2 = null, Type requiredComponent3 = null)
		{
			m_Type0 = requiredComponent;
			m_Type1 = requiredComponent2;
			m_Type2 = requiredComponent3;
		}
	}

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class ExecuteInEditMode : Attribute
	{
	}

	[AttributeUsage(AttributeTargets.Field)]
	public sealed class SerializeField : Attribute
	{
	}

	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
	public sealed class HideInInspector : Attribute
	{
	}

	[AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
	public class HeaderAttribute : Attribute
	{
		public HeaderAttribute(string header)
		{
		}
	}

	[AttributeUsage(AttributeTargets.Field)]
	public sealed class RangeAttribute : Attribute
	{
		public RangeAttribute(float min, float max)
		{
		}
	}
}
