namespace Runtime.Engine;

/// <summary>
/// One audio file found by <see cref="Collector"/>: where it is on disk, and the name it is
/// shown and zipped under (relative to the folder that held the dropped item, with '/').
/// </summary>
public sealed record AudioFile(string Path, string Name);
