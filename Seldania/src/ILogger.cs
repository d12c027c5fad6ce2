/*
 * Records an exception together with an optional action label and extra arguments.
 */
using System;
using System.ComponentModel;

namespace Seldania
{
	public interface ILogger : IInitializable, INotifyPropertyChanged
	{
		void LogException(Exception exception, string action = null, params object[] args);
	}
}
