/*
 * Runs TestApp's entry point against an in-process server on a free loopback port, with a
 * config.txt and empty console input, then checks the tickets the server saved for Masa 1 and the
 * captured console output.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using Xunit;

namespace TestApp.Tests
{
    public class ProgramTests
    {
        [Fact]
        public void MainPaysAndClosesEachTicket()
        {
            // Port 0 lets the OS pick a free port; the listener is stopped so the server can bind
            // it.
            var free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            int port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            var server = new SambaPosServer.Server(port);
            server.Start();

            Directory.SetCurrentDirectory(Directory.CreateTempSubdirectory().FullName);
            File.WriteAllText("config.txt", "http://localhost:" + port + ";Admin;1234;testapp;Adisyon;Server;Restoran;Masa 1;Çay;5.5;Nakit;2;Masalar");
            var output = new StringWriter();
            Console.SetOut(output);
            // Empty input makes any console read see end of input instead of waiting.
            Console.SetIn(new StringReader(""));
            Assembly.Load("TestApp").EntryPoint.Invoke(null, new object[] { new string[0] });

            var tickets = server.Tickets.Values.Where(t => t.EntityType == "Masalar" && t.EntityName == "Masa 1").ToList();
            Assert.Equal(2, tickets.Count);
            Assert.All(tickets, t =>
            {
                Assert.True(t.IsClosed);
                Assert.Equal(new[] { ("Çay", 1m) }, t.Orders);
                Assert.Equal(new[] { ("Nakit", "Nakit", 5.5m) }, t.Payments);
            });
            Assert.Contains("Ticket: 2", output.ToString());
        }
    }
}
