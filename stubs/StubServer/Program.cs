// Stand-in server: it takes the place of the device web service that JSON_helper calls and of
// Rollbar's item endpoint, neither of which can be reached here. It records each request
// (method, path with query, body), prints it as one line, and answers from the request alone:
// POST /api/1/item/ gets {"err": 0} with the item's id, GET gets a JSON object made of the query
// string's parameters, and any other PUT or POST gets back the body it sent.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading;
using System.Web;

new StubServer(args.Length > 0 ? args[0] : "http://127.0.0.1:5080/");
Thread.Sleep(Timeout.Infinite);

public record StubRequest(string Method, string Path, string Body);

public class StubServer
{
    readonly HttpListener listener = new HttpListener();

    public readonly ConcurrentQueue<StubRequest> Requests = new ConcurrentQueue<StubRequest>();

    public StubServer(string prefix)
    {
        listener.Prefixes.Add(prefix);
        listener.Start();
        Console.WriteLine("Stand-in server listening on " + prefix);
        new Thread(Serve) { IsBackground = true }.Start();
    }

    void Serve()
    {
        while (true)
        {
            HttpListenerContext context = listener.GetContext();
            HttpListenerRequest request = context.Request;
            string body = new StreamReader(request.InputStream, Encoding.UTF8).ReadToEnd();
            StubRequest record = new StubRequest(request.HttpMethod, request.Url.PathAndQuery, body);
            Requests.Enqueue(record);
            Console.WriteLine(record.Method + " " + record.Path + " " + body.Replace("\r", "").Replace("\n", ""));

            string reply = body;
            if (request.HttpMethod == "POST" && request.Url.AbsolutePath == "/api/1/item/")
            {
                JsonNode uuid = JsonNode.Parse(body)?["data"]?["uuid"]?.DeepClone();
                reply = new JsonObject { ["err"] = 0, ["result"] = new JsonObject { ["id"] = Requests.Count, ["uuid"] = uuid } }.ToJsonString();
            }
            else if (request.HttpMethod == "GET")
            {
                var query = HttpUtility.ParseQueryString(request.Url.Query);
                JsonObject fields = new JsonObject();
                foreach (string key in query.AllKeys)
                {
                    fields[key ?? ""] = query[key];
                }
                reply = fields.ToJsonString();
            }

            byte[] bytes = Encoding.UTF8.GetBytes(reply);
            context.Response.ContentType = "application/json";
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }
    }
}
