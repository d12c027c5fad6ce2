// Stand-in for the XamSvg package's shared configuration (XamSvg.Shared.Config, ILogger): the
// assembly that holds the SVG resources, and a logger that writes traces to the console.
using System;
using System.Reflection;

namespace XamSvg.Shared
{
	public interface ILogger
	{
		bool TraceEnabled { get; }
		void Trace(Func<string> message, bool enabled = true);
	}

	public static class Config
	{
		static readonly ILogger _nativeLogger = new ConsoleLogger();

		public static Assembly ResourceAssembly { get; set; }

		public static ILogger NativeLogger
		{
			get { return _nativeLogger; }
		}
	}

	class ConsoleLogger : ILogger
	{
		public bool TraceEnabled
		{
			get { return false; }
		}

		public void Trace(Func<string> message, bool enabled = true)
		{
			if (enabled)
				Console.WriteLine("[XamSvg] " + message());
		}
	}
}
