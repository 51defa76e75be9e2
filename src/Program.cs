using System;

/// <summary>
/// Starts the program through Functions.Start and hands its exit code back.
/// </summary>
public static class Program
{	// class Program

	[STAThread]
	public static int Main(String[] asCmdLine)
	{
		return Functions.Start(asCmdLine);
	}  // Main
}	// class Program
