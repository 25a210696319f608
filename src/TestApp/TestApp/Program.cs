/*
 * Reads a semicolon-separated settings file and then, once per requested count, drives a server's
 * token endpoint and GraphQL API through a fixed sequence that opens a terminal ticket, adds one
 * product, assigns an entity, closes it, finds the entity's open ticket, loads and pays it, closes
 * it again and posts a refresh message. Each step depends on the earlier ones: the bearer token
 * from the first request authorizes every later call, and the terminal id returned by
 * registerTerminal is inserted into each terminal mutation. All requests are synchronous and mix
 * WebClient and HttpClient, and every iteration repeats the whole sequence, including a new token
 * and terminal registration.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Net;
using System.Collections.Specialized;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Net.Http;
using System.Net.Http.Headers;

namespace testapp
{
    class Program
    {
        /// <summary>
        /// The args array is not read; every setting comes from config.txt, a relative path
        /// resolved against the process's current working directory.
        /// </summary>
        static void Main(string[] args)
        {

            string server = "";
            string userName = "";
            string password = "";
            string clientId = "";
            string ticketType = "";
            string terminal = "";
            string department = "";
            string productName = "";
            string totalPrice = "";
            string paymentType = "";
            string ticketEntity = "";
            string ticketCount = "";
            string entityType = "";

            // The file must hold at least 13 semicolon-separated fields in the order read below,
            // or the indexing throws IndexOutOfRangeException. Field 7 is the entity name and
            // field 8 the product name, unlike the declaration order. A trailing line break after
            // the last field becomes part of entityType unless the file ends with a semicolon.
            string text = System.IO.File.ReadAllText("config.txt");
            string[] lines = text.Split(';');
            server = lines[0];
            userName = lines[1];
            password = lines[2];
            clientId = lines[3];
            ticketType = lines[4];
            terminal = lines[5];
            department = lines[6];
            ticketEntity = lines[7];
            productName = lines[8];
            totalPrice = lines[9];
            paymentType = lines[10];
            ticketCount = lines[11];
            entityType = lines[12];
            

            Console.WriteLine("Ayar Dosyası Okundu");

            // ticketCount is parsed as Int16 on every loop check: non-numeric text throws
            // FormatException, values above 32767 throw OverflowException, and zero or a negative
            // value runs no iterations. For "3" the loop runs with i = 0, 1, 2.
            for (int i = 0; i < Convert.ToInt16(ticketCount); i++) // Adet kadar basarak adet olarak yolladıgınız kadar cikari
             {
                 // Token alma

                 string tokenUrl = server + "/Token";

                 var postData = new NameValueCollection();                    // geçici değerler döndürür
                 postData.Add("grant_type", "password");                          // Password ile erişim izni
                 postData.Add("username", userName);                                     // USER bilgisi
                 postData.Add("password", password);                              // Password bilgisi 
                 postData.Add("client_id", clientId);                                     // Kurum Id'si
                 postData.Add("client_secret", "");                               // BOş bırakılabilir

                 WebClient wc = new WebClient();                                  // Web baglantı oluştur
                 // UploadValues sends the collection as a form-urlencoded POST and returns the raw
                 // response bytes; no Authorization header is on wc yet at this point.
                 var response = wc.UploadValues(tokenUrl, postData);              // POST işlemi uygulat
                



                 // ASCII decoding turns any non-ASCII byte into '?'; only access_token is read
                 // from the parsed result.
                 var html = Encoding.ASCII.GetString(response);                   // Gelen değereleri ASCII olarak Convert et ( uygun yazı biçimlerine )
                 var token = Newtonsoft.Json.Linq.JObject.Parse(html);            // json ( gelen değerinin bulunduğu )

                 // If the response has no access_token, GetValue returns null and the ToString
                 // call below throws.
                 var xAccessToken = token.GetValue("access_token");               // Json da access_token olarak bulunan değeri al ve diğer kodda kullanabilmesi için değişkene at
                 var bearerToken = xAccessToken.ToString();                       // Geçici değişken xAccessToken string olarak bearerToken değişkenine kaydet

                 // The config values are concatenated into GraphQL string literals without
                 // escaping, so a value containing a double quote or backslash changes the query
                 // text. Serializing the dictionary yields the body {"query":"..."}.
                 var values = new Dictionary<string, string>                      // Funciton çalıştırma yöntemi
                 {
                         // Key = Degiskenin adı , Value = Funcitona gönderecegi degeri

                           { "query", "mutation m {registerTerminal(user:\""+userName+"\",ticketType:\""+ ticketType+"\",terminal:\""+terminal+"\",department:\""+ department +"\") }" }

                 };




                 // Headers added to wc stay on the instance, so the UploadString call below
                 // carries both the bearer token and the JSON content type.
                 wc.Headers.Add("Authorization", "Bearer " + bearerToken);                   // Sunucuya gönderiler yetki verilmeden ve gönderimi ancak JSON tipinde yapılmaz
                 wc.Headers[HttpRequestHeader.ContentType] = "application/json";
                 var api = server+"/api/graphql";                                            // Geçici api endpoint'i oluştur daha sonra
                 
               
                                     
                 // The reply is expected to look like {"data":{"registerTerminal":...}}; the next
                 // lines unwrap data and then registerTerminal.
                 string response2 = wc.UploadString(api,JsonConvert.SerializeObject(values)); // Function' için sunucuya gönder ve farklı bir değer olarak bekle
               
                 token = Newtonsoft.Json.Linq.JObject.Parse(response2);                      // Json olarak kabüll et
                 var xdata = token.GetValue("data");                                          // Dataların value'larını tut
               
                 token = Newtonsoft.Json.Linq.JObject.Parse(xdata.ToString());                // json'a çevir
                 xdata = token.GetValue("registerTerminal");                                  // registerTerminal' deki value'ları tutma
                 // registerTerminal returns a scalar, so ToString on that value gives its plain
                 // text without JSON quotes, and that text is the terminal id used by every later
                 // mutation.
                 var terminalId = xdata.ToString();                                           // terminalId ye aktartma
               
                 //1 OPEN
                 var terminalTicketPost = "mutation m {createTerminalTicket(terminalId:\""+terminalId+"\"){id}}";
                 var ticketData = new Dictionary<string, string>
                 {
                     {"query",terminalTicketPost }
                 };

                 // A new HttpClient is built per request; Accept is cleared and Authorization is
                 // added without header validation, so the bearer value is sent as given.
                 var ticketClient = new HttpClient();
                 ticketClient.DefaultRequestHeaders.Accept.Clear();

                 ticketClient.DefaultRequestHeaders.TryAddWithoutValidation("Authorization", "Bearer " + bearerToken);
              
                 // Encoding.Unicode makes the body UTF-16 with content type "application/json;
                 // charset=utf-16", unlike the WebClient calls, which send their strings with the
                 // WebClient's encoding.
                 var ticketContent = new StringContent(JsonConvert.SerializeObject(ticketData), Encoding.Unicode, "application/json");
                 // Result blocks until the reply arrives; the status code is not checked, and the
                 // parse below throws if the body is not JSON. This endpoint ends with a slash,
                 // the WebClient ones do not.
                 var ticketResponse = ticketClient.PostAsync(server+"/api/graphql/", ticketContent).Result;
             
                 var ticketresult = JObject.Parse(ticketResponse.Content.ReadAsStringAsync().Result);

                 //2 ADDORDER
                 terminalTicketPost = "mutation m {addOrderToTerminalTicket(terminalId:\""+terminalId+"\",productName:\""+productName+"\",quantity:1)}";
                 // Quantity is fixed at 1, so each iteration orders exactly one unit of
                 // productName.
                 ticketData = new Dictionary<string, string>
                 {
                     {"query",terminalTicketPost }
                 };

                 ticketClient = new HttpClient();
                 ticketClient.DefaultRequestHeaders.Accept.Clear();

                 ticketClient.DefaultRequestHeaders.TryAddWithoutValidation("Authorization", "Bearer " + bearerToken);

                 ticketContent = new StringContent(JsonConvert.SerializeObject(ticketData), Encoding.Unicode, "application/json");
                 ticketResponse = ticketClient.PostAsync(server + "/api/graphql/", ticketContent).Result;

                 ticketresult = JObject.Parse(ticketResponse.Content.ReadAsStringAsync().Result);

                 //3 CHANGE ENTITY
                 terminalTicketPost = "mutation m {changeEntityOfTerminalTicket(terminalId:\""+terminalId+"\",type:\""+entityType+"\",name:\""+ticketEntity+"\")}";
                 // The entity type and name set here are the same pair that step 5 uses to look
                 // the ticket up.
                 ticketData = new Dictionary<string, string>
                 {
                     {"query",terminalTicketPost }
                 };

                 ticketClient = new HttpClient();
                 ticketClient.DefaultRequestHeaders.Accept.Clear();

                 ticketClient.DefaultRequestHeaders.TryAddWithoutValidation("Authorization", "Bearer " + bearerToken);

                 ticketContent = new StringContent(JsonConvert.SerializeObject(ticketData), Encoding.Unicode, "application/json");
                 ticketResponse = ticketClient.PostAsync(server + "/api/graphql/", ticketContent).Result;

                 ticketresult = JObject.Parse(ticketResponse.Content.ReadAsStringAsync().Result);


                 //4 REFRESH (CLOSE)
                 var wc2 = new WebClient();
                  // The terminal ticket is closed before the lookup, and step 6 loads the found
                  // ticket back into the same terminal by id, so the payment in step 7 acts on the
                  // ticket returned by step 5.
                  var values7 = new Dictionary<string, string>
                  {
                  { "query", "mutation m {closeTerminalTicket(terminalId:\"" + terminalId + "\"){id}}" }
                  };
                  wc2.Headers.Add("Authorization", "Bearer " + bearerToken);
                  wc2.Headers[HttpRequestHeader.ContentType] = "application/json";
                  string response7 = wc2.UploadString(server+"/api/graphql", JsonConvert.SerializeObject(values7));
                //5 GET - GET TICKET
                var values3 = new Dictionary<string, string>
                {
                { "query", "query q{ticket:getTickets(entities:{entityType:\""+ entityType +"\",name:\""+ ticketEntity+"\"},isClosed:false){id}}" }
                };
                 var wc3 = new WebClient();
                 wc3.Headers.Add("Authorization", "Bearer " + bearerToken);
                 wc3.Headers[HttpRequestHeader.ContentType] = "application/json";
                 // The query filters on isClosed:false and aliases getTickets as "ticket", which
                 // is the key read below.
                 string response3 = wc3.UploadString(server + "/api/graphql", JsonConvert.SerializeObject(values3));
                 token = Newtonsoft.Json.Linq.JObject.Parse(response3);
                 var xdata3 = token.GetValue("data");

                 token = Newtonsoft.Json.Linq.JObject.Parse(xdata3.ToString());
                 xdata3 = token.GetValue("ticket");

                 // Only the first open ticket for the entity is used; if that entity has several
                 // open tickets this may not be the one just created, and an empty list throws.
                 var ticketId = xdata3[0]["id"].ToString();

                 //6 LOAD
                 var values4 = new Dictionary<string, string>
                 {
                 { "query", "mutation m {loadTerminalTicket(terminalId:\"" + terminalId +"\",ticketId:\"" + ticketId +"\"){id,uid}}" }
                 };

                 var wc4 = new WebClient();
                   wc4.Headers.Add("Authorization", "Bearer " + bearerToken);
                 wc4.Headers[HttpRequestHeader.ContentType] = "application/json";
                 // The load response is not parsed; the terminal id alone identifies the loaded
                 // ticket for the next step.
                 string response4 = wc4.UploadString(server+"/api/graphql", JsonConvert.SerializeObject(values4));

                 //7 PAY
                 terminalTicketPost = "mutation m {payTerminalTicket(terminalId:\""+terminalId+"\", paymentTypeName:\""+paymentType+"\",  description: \""+paymentType+"\", amount :"+totalPrice+")}";
                 ticketData = new Dictionary<string, string>
                 {
                     {"query",terminalTicketPost }
                 };

                 ticketClient = new HttpClient();
                 ticketClient.DefaultRequestHeaders.Accept.Clear();

                 ticketClient.DefaultRequestHeaders.TryAddWithoutValidation("Authorization", "Bearer " + bearerToken);
                 
                 ticketContent = new StringContent(JsonConvert.SerializeObject(ticketData), Encoding.Unicode, "application/json");
                 ticketResponse = ticketClient.PostAsync(server + "/api/graphql/", ticketContent).Result;

                 ticketresult = JObject.Parse(ticketResponse.Content.ReadAsStringAsync().Result);

                 //8 CLOSE TICKET
                 var wc6 = new WebClient();
                  // This second close runs after payment, on the ticket loaded in step 6.
                  var values6 = new Dictionary<string, string>
                  {
                  { "query", "mutation m {closeTerminalTicket(terminalId:\"" + terminalId + "\"){id}}" }
                  };
                  wc6.Headers.Add("Authorization", "Bearer " + bearerToken);
                  wc6.Headers[HttpRequestHeader.ContentType] = "application/json";
                  string response6 = wc6.UploadString(server + "/api/graphql", JsonConvert.SerializeObject(values6));
                //9 CLEAN MASA
                var wc7 = new WebClient();
                 // The refresh mutation is sent with the literal id 0 and its response is not
                 // examined.
                 var values8 = new Dictionary<string, string>
                 { { "query", "mutation m {postTicketRefreshMessage(id:0){id}}" }
                 };
                 wc7.Headers.Add("Authorization", "Bearer " + bearerToken);
                 wc7.Headers[HttpRequestHeader.ContentType] = "application/json";
                 string response8 = wc7.UploadString(server+"/api/graphql", JsonConvert.SerializeObject(values8));
                 // Prints the one-based count, so the first iteration shows "Ticket: 1".
                 Console.WriteLine("Ticket: {0}",(i+1)); // Adımdaki Adet say
             }
            Console.WriteLine("İşlem Tamamlandı");
            // Waits for Enter so the console window stays open after the last ticket.
            Console.ReadLine();
        }
    }

}
