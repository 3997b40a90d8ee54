// The start: dotnet run --project example -- NAME PASSWORD
// Starts the online database server stand-in at SERVER_URL (default http://localhost:5080/) with the therapist
// account NAME/PASSWORD, loads the scene with a fresh data folder, then plays each input line and prints the state.
using System;
using System.IO;
using UnityEngine;

var url = Environment.GetEnvironmentVariable("SERVER_URL") ?? "http://localhost:5080/";
using var server = new OnlineDatabaseServer.Server(url, args[0], args[1]);
Application.persistentDataPath = Directory.CreateTempSubdirectory("hand-therapy-").FullName;
var scene = new Scene(url);
string line;
while ((line = Console.ReadLine()) != null)
{
    Console.WriteLine("> " + line);
    scene.Run(line);
    Console.WriteLine(scene.State());
}
