using System;

namespace Drarivan.Loader.Net
{
/// <summary>
/// Raised when the worker library cannot be read from the assembly's resources or loaded.
/// </summary>
public class WorkerLoaderException : Exception
{
	public WorkerLoaderException(string message) : base(message)
	{
	}
}
}
