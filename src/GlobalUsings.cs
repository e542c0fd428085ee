// Names that files of several namespaces use without importing the namespace that holds them.
global using AC215Commands = Brarenix.Musketeer.Shared.ACEntities.AC215Commands;
global using eHlxCommands = Brarenix.Musketeer.Shared.ACEntities.eHlxCommands;
