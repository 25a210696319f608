// Stand-in for the SambaPOS server's token and GraphQL endpoints, so that TestApp can run where no
// SambaPOS is installed. Only the fields TestApp calls are served; its state lives in memory while it runs.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Newtonsoft.Json.Linq;

namespace SambaPosServer
{
    public class Ticket
    {
        public int Id;
        public string Uid = Guid.NewGuid().ToString();
        public string EntityType;
        public string EntityName;
        public List<(string Product, decimal Quantity)> Orders = new List<(string, decimal)>();
        public List<(string Type, string Description, decimal Amount)> Payments = new List<(string, string, decimal)>();
        public bool IsClosed;
    }

    public class Server
    {
        public readonly Dictionary<int, Ticket> Tickets = new Dictionary<int, Ticket>();   // saved tickets by id
        readonly Dictionary<string, Ticket> terminals = new Dictionary<string, Ticket>(); // ticket on each terminal
        readonly HashSet<string> tokens = new HashSet<string>();
        readonly HttpListener listener = new HttpListener();
        int lastTicketId;

        static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 9000;
            new Server(port).Start();
            Console.WriteLine("SambaPOS stand-in on http://localhost:{0}/", port);
            Thread.Sleep(Timeout.Infinite);
        }

        public Server(int port)
        {
            listener.Prefixes.Add("http://localhost:" + port + "/");
        }

        public void Start()
        {
            listener.Start();
            new Thread(() => { while (true) Handle(listener.GetContext()); }) { IsBackground = true }.Start();
        }

        void Handle(HttpListenerContext context)
        {
            var request = context.Request;
            var response = context.Response;
            string body = new StreamReader(request.InputStream, request.ContentEncoding).ReadToEnd();
            string path = request.Url.AbsolutePath.TrimEnd('/');
            string authorization = request.Headers["Authorization"] ?? "";
            JObject answer = null;
            if (path == "/Token")
            {
                // This stub issues a token for any request without reading the body, unlike the
                // real server's token endpoint, which checks the posted user name and password
                // before granting one.
                var token = Guid.NewGuid().ToString("N");
                tokens.Add(token);
                answer = new JObject { ["access_token"] = token, ["token_type"] = "bearer" };
            }
            else if (path != "/api/graphql")
                response.StatusCode = 404;
            else if (!authorization.StartsWith("Bearer ") || !tokens.Contains(authorization.Substring(7)))
                response.StatusCode = 401;
            else
                answer = Query((string)JObject.Parse(body)["query"]);
            if (answer != null)
            {
                var bytes = Encoding.UTF8.GetBytes(answer.ToString());
                response.ContentType = "application/json; charset=utf-8";
                response.OutputStream.Write(bytes, 0, bytes.Length);
            }
            response.Close();
        }

        // One field, as in `mutation m {name(arg:"x",n:1){id}}` or `query q{alias:name(...)}`;
        // the arguments of a nested object such as entities:{…} are read beside the others.
        JObject Query(string query)
        {
            var field = Regex.Match(query, @"\{\s*(?:(\w+)\s*:\s*)?(\w+)\s*(?:\(((?:""[^""]*""|[^"")])*)\))?");
            var args = new Dictionary<string, string>();
            foreach (Match arg in Regex.Matches(field.Groups[3].Value, @"(\w+)\s*:\s*(""[^""]*""|[-\w.]+)"))
                args[arg.Groups[1].Value] = arg.Groups[2].Value.Trim('"');
            string name = field.Groups[2].Value;
            string alias = field.Groups[1].Success ? field.Groups[1].Value : name;
            try
            {
                return new JObject { ["data"] = new JObject { [alias] = Run(name, args) } };
            }
            catch (Exception e)
            {
                return new JObject { ["errors"] = new JArray(new JObject { ["message"] = e.Message }) };
            }
        }

        JToken Run(string name, Dictionary<string, string> args)
        {
            Ticket ticket;
            switch (name)
            {
                case "registerTerminal":
                    var terminalId = Guid.NewGuid().ToString("N");
                    terminals[terminalId] = null;
                    return terminalId;
                case "postTicketRefreshMessage":
                    return new JObject { ["id"] = int.Parse(args["id"]) };
                case "getTickets":
                    bool isClosed = args["isClosed"] == "true";
                    return new JArray(Tickets.Values
                        .Where(t => t.EntityType == args["entityType"] && t.EntityName == args["name"] && t.IsClosed == isClosed)
                        .Select(t => new JObject { ["id"] = t.Id }));
                case "createTerminalTicket":
                    ticket = terminals[Terminal(args)] = new Ticket { Id = ++lastTicketId };
                    break;
                case "loadTerminalTicket":
                    if (!Tickets.TryGetValue(int.Parse(args["ticketId"]), out ticket))
                        throw new Exception("No ticket " + args["ticketId"]);
                    terminals[Terminal(args)] = ticket;
                    break;
                case "addOrderToTerminalTicket":
                    ticket = TicketOn(args);
                    ticket.Orders.Add((args["productName"], decimal.Parse(args["quantity"], CultureInfo.InvariantCulture)));
                    break;
                case "changeEntityOfTerminalTicket":
                    ticket = TicketOn(args);
                    ticket.EntityType = args["type"];
                    ticket.EntityName = args["name"];
                    break;
                case "payTerminalTicket":
                    ticket = TicketOn(args);
                    ticket.Payments.Add((args["paymentTypeName"], args["description"], decimal.Parse(args["amount"], CultureInfo.InvariantCulture)));
                    break;
                case "closeTerminalTicket":
                    ticket = TicketOn(args);
                    ticket.IsClosed = ticket.Payments.Count > 0;
                    Tickets[ticket.Id] = ticket;
                    terminals[args["terminalId"]] = null;
                    Console.WriteLine("Ticket {0} saved: {1} {2}; orders: {3}; payments: {4}; {5}", ticket.Id, ticket.EntityType, ticket.EntityName,
                        string.Join(", ", ticket.Orders.Select(o => o.Quantity + " " + o.Product)),
                        string.Join(", ", ticket.Payments.Select(p => p.Amount + " " + p.Type)), ticket.IsClosed ? "closed" : "open");
                    break;
                default:
                    throw new Exception("Unknown field " + name);
            }
            return new JObject { ["id"] = ticket.Id, ["uid"] = ticket.Uid };
        }

        string Terminal(Dictionary<string, string> args)
        {
            if (!terminals.ContainsKey(args["terminalId"]))
                throw new Exception("No terminal " + args["terminalId"]);
            return args["terminalId"];
        }

        Ticket TicketOn(Dictionary<string, string> args)
        {
            return terminals[Terminal(args)] ?? throw new Exception("No ticket on terminal " + args["terminalId"]);
        }
    }
}
