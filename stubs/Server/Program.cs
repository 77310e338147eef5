// Stand-in for the association's servers (the real ones cannot be had).
using PelraNor.Server;

ServerApp.Build(args).Run();
