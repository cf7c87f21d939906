/*
 * Each input line drives client 1 through one room frame, then prints a numbered report for every
 * client.
 */
using System;
using UnityEngine;

Scene[] clients = Game.Room();
int frame = 0;
for (string line; (line = Console.ReadLine()) != null;)
{
    Game.Frame(clients[0], line);
    frame++;
    for (int i = 0; i < clients.Length; i++)
        Console.WriteLine($"{frame} c{i + 1} {Game.Report(clients[i])}");
}
