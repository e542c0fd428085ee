// Names that files of several namespaces use without importing the namespace that holds them.
global using AC215Commands = Brarenix.Musketeer.Shared.ACEntities.AC215Commands;
global using eHlxCommands = Brarenix.Musketeer.Shared.ACEntities.eHlxCommands;
// The facade's other name, as the engine and the networks call it.
global using DB = Brarenix.Musketeer.Server.ServerDatabase;
// A camera's recording status, as the video-server library reports it (the facade's IViTrax events).
global using RecordStatusEventArgs = Brarenix.Musketeer.Shared.VitraxLib.RecordStatusEventArgs;

// The project's InternalsVisibleTo item is not written while GenerateAssemblyInfo is off (the
// first commit carries its own assembly attributes), so the test project is named here.
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("Server.Tests")]
