/*
 * Runs JSON_helper's calls against a StubServer on a free loopback port, which echoes PUT and POST
 * bodies, builds GET replies from the query string and records every request. The static setup
 * points Rollbar's environment variables at the same server, so reports of failed calls land in
 * its Requests queue. That queue is shared and grows across all tests, so tests search it with
 * Contains or Last rather than by position.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;

using Newtonsoft.Json.Linq;
using telmeria;
using Xunit;

// Every test writes the same log file.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class JSON_helperTests
{
    static readonly string url = "http://127.0.0.1:" + free_port() + "/";
    static readonly StubServer server = new StubServer(url);

    /// <summary>
    /// Runs after the field initializers, so url is already set when the endpoint is built from it.
    /// </summary>
    static JSON_helperTests()
    {
        // Rollbar is configured once per process, at the first report.
        Environment.SetEnvironmentVariable("ROLLBAR_ACCESS_TOKEN", "test-token");
        Environment.SetEnvironmentVariable("ROLLBAR_ENDPOINT", url + "api/1/");
    }

    static int free_port()
    {
        // Port 0 lets the OS pick an unused port; stopping the probe frees it for the listener to
        // bind.
        TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        return port;
    }

    [Fact]
    public void Requests_keep_the_reply()
    {
        JSON_helper helper = new JSON_helper();

        Assert.True(helper.http_put(url + "put", helper.build_string("put_field", "one")));
        Assert.Equal("one", helper.parse_string("put_field"));

        Assert.True(helper.get_json_response(url + "post", helper.build_trigger_string("uuid-1", "door", "open")));
        Assert.Equal("door", helper.parse_string("trigger"));

        // The server turns the query "a=1" into {"a":"1"}, so parse_string("a") gives "1".
        Assert.True(helper.https_get(url + "get", "a=1"));
        Assert.Equal("1", helper.parse_string("a"));
        Assert.True(helper.https_get(url + "get", ""));
        Assert.Contains(server.Requests, r => r.Method == "GET" && r.Path == "/get?a=1");
        Assert.Contains(server.Requests, r => r.Method == "GET" && r.Path == "/get");
    }

    [Fact]
    public void Post_metric_sends_params_as_one_json_string()
    {
        new JSON_helper().post_metric(url.TrimEnd('/'), "uuid-2", "boot", new[] { "a", "1", "b", "2", "odd" });

        // The input has an odd count: the trailing "odd" has no value, and the test expects only
        // the pairs a and b to be sent.
        JObject sent = JObject.Parse(server.Requests.Last(r => r.Path == "/device_api/metric").Body);
        Assert.Equal("uuid-2", (string)sent["device_uuid"]);
        Assert.Equal("boot", (string)sent["event_name"]);
        // event_params is sent as a JSON string rather than a nested object, hence the second
        // parse.
        Assert.Equal(JTokenType.String, sent["event_params"].Type);
        JObject event_params = JObject.Parse((string)sent["event_params"]);
        Assert.Equal(new[] { "a", "b" }, event_params.Properties().Select(p => p.Name));
        Assert.Equal("2", (string)event_params["b"]);
    }

    [Fact]
    public void Failed_call_keeps_the_reply_logs_and_reports()
    {
        JSON_helper helper = new JSON_helper();
        // Seeds the reply so the test can check that a failed PUT leaves it unchanged.
        helper.set_response("{\"a\": \"kept\"}");
        string closed = "http://127.0.0.1:" + free_port() + "/closed";

        Assert.False(helper.http_put(closed, "{}"));
        Assert.Equal("kept", helper.parse_string("a"));
        Assert.Contains("ERROR PUT'ing to: " + closed, File.ReadAllText(debug_outputTests.log_path));

        Predicate<StubRequest> reported = r => r.Path == "/api/1/item/" && r.Body.Contains("JSON Helper PUT Error");
        // The report is sent in the background, so this polls every 100 ms for up to 10 seconds.
        for (int i = 0; i < 100 && !server.Requests.Any(r => reported(r)); i++)
        {
            Thread.Sleep(100);
        }
        Assert.Contains(server.Requests, reported);
    }

    [Fact]
    public void Parse_string_handles_missing_fields_and_bad_json()
    {
        JSON_helper helper = new JSON_helper();
        helper.set_response("{\"a\": {\"b\": \"c\"}}");

        Assert.Equal("c", helper.parse_string("a", "b"));
        // The expectation is null for a missing top-level field but "" for a missing nested one or
        // for unparsable text.
        Assert.Null(helper.parse_string("missing"));
        Assert.Equal("", helper.parse_string("missing", "b"));

        helper.set_response("not json");
        Assert.Equal("", helper.parse_string("a"));
    }

    [Fact]
    public void Build_strings_give_their_fields()
    {
        JSON_helper helper = new JSON_helper();

        // Alert id 0 leaves device_alert_id out; 7 puts it in.
        JObject no_trigger = JObject.Parse(helper.build_request_string("u", 0, "n", "e", "p", "m"));
        Assert.False(no_trigger.ContainsKey("device_alert_id"));
        Assert.Equal("e", (string)no_trigger["customer_email"]);
        Assert.Equal("p", (string)no_trigger["customer_phone_number"]);
        Assert.Equal(7, (int)JObject.Parse(helper.build_request_string("u", 7, "n", "e", "p", "m"))["device_alert_id"]);

        JObject trigger = JObject.Parse(helper.build_trigger_string("u", "t", "d"));
        Assert.Equal("t", (string)trigger["trigger"]);
        Assert.Equal("d", (string)trigger["description"]);

        Assert.Equal("b", (string)JObject.Parse(helper.build_string("a", "b"))["a"]);
    }
}
