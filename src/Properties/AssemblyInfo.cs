using System.Runtime.CompilerServices;

// The Player and the tests point ApplicationController's login server setting at the stand-in.
[assembly: InternalsVisibleTo("Player")]
[assembly: InternalsVisibleTo("Client.Tests")]
