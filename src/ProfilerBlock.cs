using System;

/// <summary>
/// Marks a named block of work for profiling, as `using (ProfilerBlock.Start("name"))`. No profiler
/// is attached, so the block only keeps its name.
/// </summary>
public struct ProfilerBlock : IDisposable
{
    public string name;

    public static ProfilerBlock Start(string name)
    {
        return new ProfilerBlock { name = name };
    }

    public void Dispose()
    {
    }
}
