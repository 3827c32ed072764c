// The Android head imports Evbevio's nested enums with `using Evbevio;` as the shared project does
// (see 001_XFBrileRix/src/Evbevio.cs), and names MessageType (Evbevio.SharedEntities) unqualified:
// this brings them in here too.
global using static XF_BrileRix.Evbevio;
global using Evbevio.SharedEntities;
